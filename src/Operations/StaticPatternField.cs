/*
 * Displaces a source field by one of several seeded patterns laid out in a plane frame given by
 * origin plus offset and two orthonormal axes. Coordinates projects a point onto that frame in
 * units of size and rejects values too large to resolve. PatternAt then picks the pattern, reusing
 * StaticField's noise for noise layers and its hash for cell jitter and stripe phase.
 */
using System;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;

/// <summary>Deterministic directional finish pattern; its Gradient pattern uses the same noise as StaticField.</summary>
public sealed class StaticPatternField : AppearanceField
{
	private readonly double amplitude, size, roughness;
	private readonly int seed, octaves;
	private readonly Vec3 origin, x, y, z;

	public StaticPattern Pattern { get; }
	public override Bounds3 Bounds { get; }

	public StaticPatternField(IField3d source, double amplitude, double size, int seed = 0, Vec3 offset = default,
		StaticPattern pattern = StaticPattern.Gradient, Vec3 origin = default,
		Vec3? xAxis = null, Vec3? yAxis = null, int octaves = 4, double roughness = .5) : base(source)
	{
		if (!double.IsFinite(amplitude) || amplitude < 0 || !double.IsFinite(size) || size <= 0) throw new ArgumentException("Amplitude must be non-negative and Feature Size positive; both must be finite.");
		if (!Enum.IsDefined(pattern)) throw new ArgumentException("Choose a valid Static pattern (0–6).");
		if (octaves is < 1 or > 6) throw new ArgumentException("Octaves must be between 1 and 6.");
		if (!double.IsFinite(roughness) || roughness is < 0 or > 1) throw new ArgumentException("Roughness must be between 0 and 1.");
		// z completes a right-handed frame, and it is unit length because the next line requires x
		// and y to be orthonormal.
		this.x = xAxis ?? new Vec3(1, 0, 0); this.y = yAxis ?? new Vec3(0, 1, 0); z = Vec3.Cross(this.x, this.y);
		if (!origin.IsFinite || !offset.IsFinite || !this.x.IsFinite || !this.y.IsFinite || Math.Abs(this.x.Length - 1) > 1e-8 || Math.Abs(this.y.Length - 1) > 1e-8 || Math.Abs(Vec3.Dot(this.x, this.y)) > 1e-8) throw new ArgumentException("Pattern plane must have finite orthonormal axes and origin; Offset must be finite.");
		this.origin = origin + offset;
		this.amplitude = amplitude; this.size = size; this.seed = seed; this.octaves = octaves; this.roughness = roughness; Pattern = pattern;
		Bounds = source.Bounds.Expand(amplitude); if (!Bounds.IsValid) throw new ArgumentException("Static bounds exceed numeric range.");
		// The frame may be rotated, so all eight corners are projected only to run the range check
		// in Coordinates.
		for (var i = 0; i < 8; i++) Coordinates(new Vec3((i & 1) == 0 ? Bounds.Min.X : Bounds.Max.X, (i & 2) == 0 ? Bounds.Min.Y : Bounds.Max.Y, (i & 4) == 0 ? Bounds.Min.Z : Bounds.Max.Z));
	}

	/// <summary>
	/// Fractal and Ridged double q once per later octave, so their limit shrinks by 2^(octaves−1),
	/// which is 8 for 4 octaves.
	/// </summary>
	private Vec3 Coordinates(Vec3 p) { var d = p - origin; var q = new Vec3(Vec3.Dot(d, x) / size, Vec3.Dot(d, y) / size, Vec3.Dot(d, z) / size); var limit = 1e12 / (Pattern is StaticPattern.Fractal or StaticPattern.Ridged ? 1 << (octaves - 1) : 1); if (!q.IsFinite || Math.Abs(q.X) > limit || Math.Abs(q.Y) > limit || Math.Abs(q.Z) > limit) throw new ArgumentException("Pattern coordinates exceed usable precision. Increase Feature Size or move the pattern Plane closer to the form."); return q; }
	public override double Evaluate(Vec3 p) => amplitude == 0 ? Source.Evaluate(p) : Source.Evaluate(p) + amplitude * PatternAt(p);
	public double PatternAt(Vec3 p)
	{
		var q = Coordinates(p);
		switch (Pattern)
		{
			case StaticPattern.Gradient: return StaticField.SampleNoise(q, seed);
			case StaticPattern.Fractal:
			case StaticPattern.Ridged:
				double sum = 0, norm = 0, weight = 1;
				// Each octave gets its own seed and half the feature size. With roughness 0.5 and
				// 4 octaves the weights are 1, 0.5, 0.25 and 0.125, and dividing by their sum of
				// 1.875 keeps the result within ±1. Ridged folds each sample to 2|n|−1.
				for (var i = 0; i < octaves; i++) { var n = StaticField.SampleNoise(q, unchecked(seed + i * 1013)); sum += weight * (Pattern == StaticPattern.Ridged ? 2 * Math.Abs(n) - 1 : n); norm += weight; weight *= roughness; q *= 2; }
				return sum / norm;
			case StaticPattern.Bumps: return Marks(q, false);
			case StaticPattern.Planished: return Marks(q, true);
			default:
				// The remaining patterns draw narrow stripes along q.X, one per unit, with a phase
				// fixed by the seed and a slight low-frequency noise wobble.
				var phase = Random(0, 0, 0, 0);
				var warp = 0.08 * StaticField.SampleNoise(new Vec3(q.X * 0.25, q.Y * 0.25, 0), seed);
				// Raising the 0-to-1 cosine to the 8th power narrows each stripe.
				var v = Math.Pow(0.5 + 0.5 * Math.Cos(2 * Math.PI * (q.X + phase + warp)), 8);
				// Crosshatch adds a second set of stripes along q.Y, bent by the opposite wobble.
				if (Pattern == StaticPattern.Crosshatch) v = Math.Max(v, Math.Pow(0.5 + 0.5 * Math.Cos(2 * Math.PI * (q.Y + phase - warp)), 8));
				return v;
		}
	}
	/// <summary>
	/// Scales the 32-bit hash into [0, 1], and channel gives each cell independent values from one
	/// seed.
	/// </summary>
	private double Random(long a, long b, long c, int channel) => StaticField.Hash(a, b, c, unchecked(seed + channel * 7919)) / 4_294_967_295.0;
	private double Marks(Vec3 q, bool planar)
	{
		// Bumps works in 3D cells, while Planished fixes z at 0 so the marks form a 2D grid in the
		// plane.
		var x = (long)Math.Floor(q.X); var y = (long)Math.Floor(q.Y); var z = planar ? 0L : (long)Math.Floor(q.Z); double best = 0;
		// Only neighbouring cells can reach the point, because a centre two cells away is at least
		// 1.25 off, which exceeds the largest radius of 0.70.
		for (var j = -1; j <= 1; j++) for (var k = -1; k <= 1; k++) for (var l = planar ? 0 : -1; l <= (planar ? 0 : 1); l++)
		{
			long px = x + j, py = y + k, pz = z + l; var dx = q.X - (px + .25 + .5 * Random(px, py, pz, 1)); var dy = q.Y - (py + .25 + .5 * Random(px, py, pz, 2)); var dz = planar ? 0 : q.Z - (pz + .25 + .5 * Random(px, py, pz, 3));
			// Each cell holds a bump of radius 0.48–0.70 with a squared falloff, scaled by a
			// height of 0.5–1, and where bumps overlap the highest one wins.
			var radius = .48 + .22 * Random(px, py, pz, 4); var d2 = Math.Max(0, 1 - (dx * dx + dy * dy + dz * dz) / (radius * radius));
			best = Math.Max(best, d2 * d2 * (.5 + .5 * Random(px, py, pz, 5)));
		}
		// Bumps returns a negative value and Planished a positive one, so they displace the field
		// in opposite directions.
		return planar ? best : -best;
	}
}
