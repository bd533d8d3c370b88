/*
 * Immutable 3D vector of doubles with the arithmetic the fields and meshers rely on: sum,
 * difference, scaling, dot and cross products, length and a finiteness check.
 */
using System;

namespace Ghostfield.Core.Geometry;

public readonly record struct Vec3(double X, double Y, double Z)
{
	public static Vec3 Zero => default;

	public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

	public bool IsFinite => double.IsFinite(X) && double.IsFinite(Y) && double.IsFinite(Z);

	public static Vec3 operator +(Vec3 a, Vec3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

	public static Vec3 operator -(Vec3 a, Vec3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

	public static Vec3 operator *(Vec3 a, double s) => new(a.X * s, a.Y * s, a.Z * s);

	public static double Dot(Vec3 a, Vec3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

	/// <summary>
	/// Right-handed: Cross((1,0,0), (0,1,0)) gives (0,0,1).
	/// </summary>
	public static Vec3 Cross(Vec3 a, Vec3 b) => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
}
