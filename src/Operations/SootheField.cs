/*
 * Smooths a source field by averaging it over a fixed ball of offsets with Gaussian weights, then
 * mixes that average with the raw value by Strength. The constructor builds and normalizes the
 * offsets once, and Evaluate reuses them for every point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;

public sealed class SootheField : AppearanceField
{
	private readonly (Vec3 Offset, double Weight)[] samples;

	public double Radius { get; }

	public double Strength { get; }

	public int Quality { get; }

	public int SampleCount => samples.Length;

	public override Bounds3 Bounds { get; }

	public SootheField(IField3d source, double radius, double strength = 1, int quality = 2) : base(source)
	{
		if (!double.IsFinite(radius) || radius < 0) throw new ArgumentException("Radius must be finite and non-negative.");
		if (!double.IsFinite(strength) || strength < 0 || strength > 1) throw new ArgumentException("Strength must be between 0 and 1.");
		if (quality < 1 || quality > 3) throw new ArgumentException("Quality must be 1 (Draft), 2 (Standard), or 3 (Fine).");
		Radius = radius; Strength = strength; Quality = quality;
		// A zero radius or zero strength leaves no samples, so Evaluate passes the source value
		// straight through.
		var inactive = radius == 0 || strength == 0;
		Bounds = inactive ? source.Bounds : source.Bounds.Expand(radius);
		// Samples taken from points on the padded box reach one more radius outward, so that wider
		// box must stay finite too.
		if (!Bounds.IsValid || !Bounds.Expand(inactive ? 0 : radius).IsValid) throw new ArgumentException("Soothe sampling coordinates exceed numeric range.");
		if (inactive) { samples = []; return; }
		var raw = new List<(Vec3, double)>(); var total = 0d;
		for (var x = -quality; x <= quality; x++)
		for (var y = -quality; y <= quality; y++)
		for (var z = -quality; z <= quality; z++)
		{
			var d = x * x + y * y + z * z;
			// Keeps only lattice points inside a ball of radius quality: 7 points at quality 1 and
			// 33 at quality 2.
			if (d <= quality * quality)
			{
				// The weight falls from 1 at the centre to e^-2 at the rim.
				var w = Math.Exp(-2d * d / (quality * quality));
				raw.Add((new Vec3((double)x / quality, (double)y / quality, (double)z / quality) * radius, w)); total += w;
			}
		}
		// Dividing by the total makes the weights sum to 1, so a constant field comes out
		// unchanged.
		samples = raw.Select(s => (s.Item1, s.Item2 / total)).ToArray();
	}

	public override double Evaluate(Vec3 point)
	{
		if (samples.Length == 0) return Source.Evaluate(point);
		var smoothed = 0d;
		foreach (var (offset, weight) in samples) smoothed += weight * Source.Evaluate(point + offset);
		return Strength == 1 ? smoothed : (1 - Strength) * Source.Evaluate(point) + Strength * smoothed;
	}
}
