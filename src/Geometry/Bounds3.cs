/*
 * Axis-aligned box with the size check, padding and union that the field operations use for their
 * bounds.
 */
using System;

namespace Ghostfield.Core.Geometry;

public readonly record struct Bounds3(Vec3 Min, Vec3 Max)
{
	public Vec3 Size => Max - Min;

	/// <summary>
	/// Size is checked as well, so corners that are finite but whose difference overflows to
	/// infinity are rejected, as are flat or inverted boxes.
	/// </summary>
	public bool IsValid => Min.IsFinite && Max.IsFinite && Size.IsFinite && Size.X > 0 && Size.Y > 0 && Size.Z > 0;

	public Bounds3 Expand(double amount) => new(Min - new Vec3(amount, amount, amount), Max + new Vec3(amount, amount, amount));

	public static Bounds3 Union(Bounds3 a, Bounds3 b) => new(
		new Vec3(Math.Min(a.Min.X, b.Min.X), Math.Min(a.Min.Y, b.Min.Y), Math.Min(a.Min.Z, b.Min.Z)),
		new Vec3(Math.Max(a.Max.X, b.Max.X), Math.Max(a.Max.Y, b.Max.Y), Math.Max(a.Max.Z, b.Max.Z)));
}
