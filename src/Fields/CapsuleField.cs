/*
 * Gives the signed distance to a capsule: the segment from a to b thickened by radius. The
 * constructor stores the segment and its squared length, and Evaluate measures the distance to the
 * nearest segment point.
 */
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Fields;

public sealed class CapsuleField : IField3d
{
    private readonly Vec3 a;
    private readonly Vec3 direction;
    private readonly double lengthSquared;
    private readonly double radius;
    public Bounds3 Bounds { get; }
    public CapsuleField(Vec3 a, Vec3 b, double radius)
    {
        if (!a.IsFinite || !b.IsFinite || !double.IsFinite(radius) || radius <= 0) throw new ArgumentException("Capsule ends must be finite and radius positive.");
        this.a = a;
        direction = b - a;
        lengthSquared = Vec3.Dot(direction, direction);
        this.radius = radius;
        // The box around both endpoints, grown by radius on every side, encloses the whole
        // capsule.
        Bounds = new Bounds3(new(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)), new(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z))).Expand(radius);
        if (!Bounds.IsValid || !double.IsFinite(lengthSquared)) throw new ArgumentException("Capsule exceeds numeric precision or range.");
    }
    /// <summary>
    /// Clamping t to [0,1] picks the nearest segment point. When a equals b, lengthSquared is zero
    /// and t is forced to 0, so the field becomes a sphere.
    /// </summary>
    public double Evaluate(Vec3 point)
    { var t = lengthSquared == 0 ? 0 : Math.Clamp(Vec3.Dot(point - a, direction) / lengthSquared, 0, 1); return (point - a - direction * t).Length - radius; }
}
