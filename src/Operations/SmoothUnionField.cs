/*
 * Joins two distance fields into one surface that fills the crease where they meet, and mixes
 * their materials across the same seam. Evaluate takes a polynomial smooth minimum of both
 * distances. MaterialAt evaluates both sources again to weight their materials, and ColorAt reads
 * the color of that mixed material.
 */
using System;
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;

public sealed class SmoothUnionField : IField3d, IColoredField, IMaterialField
{
	public IField3d A { get; }

	public IField3d B { get; }

	public double Blend { get; }

	public Bounds3 Bounds { get; }

	public SmoothUnionField(IField3d a, IField3d b, double blend, bool mixColors = true, double materialBlend = -1, bool smoothTransition = false)
	{
		ArgumentNullException.ThrowIfNull(a);
		ArgumentNullException.ThrowIfNull(b);
		if (!double.IsFinite(blend) || blend < 0d)
		{
			throw new ArgumentException("Blend must be finite and non-negative.");
		}

		if (!double.IsFinite(materialBlend) || (materialBlend < 0 && materialBlend != -1))
		{
			throw new ArgumentException("Material blend must be -1 (follow shape) or non-negative.");
		}

		MaterialBlend = materialBlend < 0 ? blend : materialBlend;
		SmoothTransition = smoothTransition;
		A = a; B = b; Blend = blend; MixColors = mixColors;
		HasColor = FieldAppearance.HasColor(a) || FieldAppearance.HasColor(b);
		// Evaluate sinks at most Blend/4 below the plain minimum, so the union box is padded by
		// that amount.
		Bounds = Bounds3.Union(a.Bounds, b.Bounds).Expand(blend / 4); if (!Bounds.IsValid) throw new ArgumentException("Field bounds exceed numeric range.");
	}

	public bool MixColors { get; }

	public double MaterialBlend { get; }

	public bool SmoothTransition { get; }

	public bool HasColor { get; }

	public FieldColor ColorAt(Vec3 point) => MaterialAt(point).Color;

	public FieldMaterial MaterialAt(Vec3 point)
	{
		var da = A.Evaluate(point);
		var db = B.Evaluate(point);
		// With no material blend width, or with mixing off, the weight is 1 wherever the point is
		// at least as close to A. Otherwise, for example, MaterialBlend 2, da 0 and db 1 give 0.5
		// + 0.5·1/2 = 0.75.
		var weight = MaterialBlend == 0 || !MixColors 
			? (da <= db ? 1 : 0)
			: Math.Clamp(0.5 + 0.5 * (db - da) / MaterialBlend, 0, 1);
		// Smoothstep eases the ramp and keeps 0 and 1 fixed, so 0.75 becomes 0.84375.
		if (SmoothTransition) weight = weight * weight * (3 - 2 * weight);
		return FieldMaterial.Mix(
			MaterialAppearance.At(A, point),
			MaterialAppearance.At(B, point),
			weight);
	}

	public double Evaluate(Vec3 point)
	{
		var a = A.Evaluate(point);
		var b = B.Evaluate(point);
		if (Blend == 0)
		{
			return Math.Min(a, b);
		}

		// h is 1 where a equals b and falls to 0 once they differ by Blend, so Blend 1 with a = b
		// = 0 returns −0.25.
		var h = Math.Max(Blend - Math.Abs(a - b), 0) / Blend;
		return Math.Min(a, b) - Blend * h * h / 4;
	}
}
