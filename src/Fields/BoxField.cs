/*
 * Computes a signed distance to a box that may be rotated by an orthonormal frame and may have
 * rounded edges: negative inside, zero on the surface, positive outside. The constructor validates
 * the inputs and precomputes the half-size and a world-aligned bounding box. Evaluate then
 * projects the point onto the box axes and applies the rounded-box distance formula.
 */
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Fields;

public sealed class BoxField : IField3d
{
    private readonly Vec3 center;
    private readonly Vec3 half;
    private readonly Vec3 x;
    private readonly Vec3 y;
    private readonly Vec3 z;
    private readonly double rounding;
    public Bounds3 Bounds { get; }
    public BoxField(Vec3 center, Vec3 size, double rounding = 0) : this(center, size, new(1, 0, 0), new(0, 1, 0), new(0, 0, 1), rounding) { }
    public BoxField(Vec3 center, Vec3 size, Vec3 x, Vec3 y, Vec3 z, double rounding = 0)
    {
        if (!center.IsFinite || !size.IsFinite || size.X <= 0 || size.Y <= 0 || size.Z <= 0 || !double.IsFinite(rounding) || rounding < 0 || rounding > Math.Min(size.X, Math.Min(size.Y, size.Z)) / 2) throw new ArgumentException("Box sizes must be positive; rounding must be between zero and half the smallest size.");
        if (!x.IsFinite || !y.IsFinite || !z.IsFinite || Math.Abs(x.Length - 1) > 1e-8 || Math.Abs(y.Length - 1) > 1e-8 || Math.Abs(z.Length - 1) > 1e-8 || Math.Abs(Vec3.Dot(x, y)) > 1e-8 || Math.Abs(Vec3.Dot(x, z)) > 1e-8 || Math.Abs(Vec3.Dot(y, z)) > 1e-8) throw new ArgumentException("Box axes must form an orthonormal frame.");
        this.center = center;
        half = size * 0.5;
        (this.x, this.y, this.z, this.rounding) = (x, y, z, rounding);
        // Each world-axis extent sums the absolute axis components scaled by the half-sizes. For
        // example, a cube with half 1 and axes x=(0.7071,0.7071,0), y=(-0.7071,0.7071,0) gives
        // extent.X = 0.7071 + 0.7071 + 0 = 1.414.
        var extent = new Vec3(Math.Abs(x.X) * half.X + Math.Abs(y.X) * half.Y + Math.Abs(z.X) * half.Z, Math.Abs(x.Y) * half.X + Math.Abs(y.Y) * half.Y + Math.Abs(z.Y) * half.Z, Math.Abs(x.Z) * half.X + Math.Abs(y.Z) * half.Y + Math.Abs(z.Z) * half.Z);
        Bounds = new(center - extent, center + extent);
        if (!Bounds.IsValid) throw new ArgumentException("Box exceeds numeric precision or range.");
    }
    public double Evaluate(Vec3 point)
    {
        var p = point - center;
        // Adding rounding shrinks the inner box on every axis, and the final subtraction restores
        // it, so edges and corners become curves of that radius.
        var d = new Vec3(Math.Abs(Vec3.Dot(p, x)) - half.X + rounding, Math.Abs(Vec3.Dot(p, y)) - half.Y + rounding, Math.Abs(Vec3.Dot(p, z)) - half.Z + rounding);
        // The first term is the outside distance from positive components only; the second is the
        // largest component when all are negative. At the centre of an unrounded 2-unit cube,
        // d=(-1,-1,-1), giving 0 + (-1) - 0 = -1.
        return new Vec3(Math.Max(d.X, 0), Math.Max(d.Y, 0), Math.Max(d.Z, 0)).Length + Math.Min(Math.Max(d.X, Math.Max(d.Y, d.Z)), 0) - rounding;
    }
}
