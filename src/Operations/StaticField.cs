/*
 * Displaces a source field by seeded lattice gradient noise scaled by Amplitude. The noise is
 * sampled in coordinates shifted by Offset and divided by FeatureSize. The constructor pads the
 * bounds and rejects noise coordinates too large to resolve. NoiseAt maps a point and calls
 * SampleNoise, which hashes the eight surrounding lattice corners with Hash. StaticPatternField
 * also uses SampleNoise and Hash.
 */
using System;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;

/// <summary>Deterministic gradient-noise displacement of a source field.</summary>
public sealed class StaticField : AppearanceField
{
	public double Amplitude { get; }
	public double FeatureSize { get; }
	public int Seed { get; }
	public Vec3 Offset { get; }

	public override Bounds3 Bounds { get; }

	public StaticField(IField3d source, double amplitude, double featureSize, int seed = 0, Vec3 offset = default) : base(source)
	{
		if (!double.IsFinite(amplitude) || amplitude < 0) throw new ArgumentException("Amplitude must be finite and non-negative.");
		if (!double.IsFinite(featureSize) || featureSize <= 0) throw new ArgumentException("Feature Size must be positive and finite.");
		if (!offset.IsFinite) throw new ArgumentException("Offset must be finite.");
		Amplitude = amplitude; FeatureSize = featureSize; Seed = seed; Offset = offset;
		// Each noise sample lies within ±1, so the displacement moves the surface at most
		// Amplitude.
		Bounds = source.Bounds.Expand(amplitude);
		if (!Bounds.IsValid) throw new ArgumentException("Static bounds exceed numeric range.");
		// The mapping shifts and scales each axis separately, so the two corners bound every
		// coordinate inside the box.
		ValidateCoordinates(Coordinates(Bounds.Min));
		ValidateCoordinates(Coordinates(Bounds.Max));
	}

	private Vec3 Coordinates(Vec3 p) => new((p.X - Offset.X) / FeatureSize, (p.Y - Offset.Y) / FeatureSize, (p.Z - Offset.Z) / FeatureSize);

	/// <summary>
	/// Beyond this magnitude a double keeps little precision for the fraction within a cell.
	/// </summary>
	private static void ValidateCoordinates(Vec3 p) { if (!p.IsFinite || Math.Abs(p.X) > 1e12 || Math.Abs(p.Y) > 1e12 || Math.Abs(p.Z) > 1e12) throw new ArgumentException("Noise coordinates exceed usable precision. Increase Feature Size or move Offset closer to the form."); }

	public override double Evaluate(Vec3 p) => Amplitude == 0 ? Source.Evaluate(p) : Source.Evaluate(p) + Amplitude * NoiseAt(p);

	public double NoiseAt(Vec3 p)
	{
		var q = Coordinates(p); ValidateCoordinates(q);
		return SampleNoise(q, Seed);
	}

	internal static double SampleNoise(Vec3 q, int seed)
	{
		ValidateCoordinates(q);
		var ix = (long)Math.Floor(q.X); var iy = (long)Math.Floor(q.Y); var iz = (long)Math.Floor(q.Z);
		var fx = q.X - ix; var fy = q.Y - iy; var fz = q.Z - iz;
		var u = Fade(fx); var v = Fade(fy); var w = Fade(fz);
		var value = 0d;
		for (var cz = 0; cz < 2; cz++)
		for (var cy = 0; cy < 2; cy++)
		for (var cx = 0; cx < 2; cx++)
		{
			var x = fx - cx; var y = fy - cy; var z = fz - cz;
			// The corner hash picks one of 12 gradients, each a signed sum of two of the corner
			// offsets.
			var h = Hash(ix + cx, iy + cy, iz + cz, seed) % 12;
			var gradient = h switch { 0 => x + y, 1 => -x + y, 2 => x - y, 3 => -x - y,
				4 => x + z, 5 => -x + z, 6 => x - z, 7 => -x - z,
				8 => y + z, 9 => -y + z, 10 => y - z, _ => -y - z };
			// The fade weights of the eight corners sum to 1 and each gradient term is at most 1
			// in size, so the result stays within ±1.
			value += 0.5 * gradient * (cx == 0 ? 1 - u : u) * (cy == 0 ? 1 - v : v) * (cz == 0 ? 1 - w : w);
		}
		return value;
	}

	/// <summary>
	/// This quintic has zero slope and zero curvature at 0 and 1, so neighbouring cells join
	/// smoothly.
	/// </summary>
	private static double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);
	internal static uint Hash(long x, long y, long z, int seed)
	{
		unchecked
		{
			// unchecked lets the products wrap modulo 2^64, and negative cells become large
			// ulongs. The shift-multiply rounds spread every input bit before the top half is
			// folded into 32 bits.
			var h = ((ulong)x * 0x9E3779B97F4A7C15uL) ^ ((ulong)y * 0xC2B2AE3D27D4EB4FuL) ^ ((ulong)z * 0x165667B19E3779F9uL) ^ (uint)seed;
			h = (h ^ (h >> 30)) * 0xBF58476D1CE4E5B9uL;
			h = (h ^ (h >> 27)) * 0x94D049BB133111EBuL;
			h ^= h >> 31;
			return (uint)(h ^ (h >> 32));
		}
	}
}
