/*
 * Gives the distance to a tube of constant radius around a polyline: the smallest distance to any
 * segment minus the radius. The constructor reads a bounded number of points, builds segments and
 * skips zero-length ones. It optionally adds a closing segment and checks the count against
 * MaximumSegments. Bounds are the point box grown by the radius.
 */
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Fields;

public sealed class PipeField : IField3d
{
    /// <summary>Keeps one evaluation bounded independently of the grid size.</summary>
    public const int MaximumSegments = 512;
    private readonly (Vec3 A, Vec3 D, double LengthSquared)[] segments;
    public double Radius { get; }
    public int SegmentCount => segments.Length;
    public bool Closed { get; }
    public Bounds3 Bounds { get; }
    public PipeField(IEnumerable<Vec3> points, double radius, bool closed = false)
    {
        ArgumentNullException.ThrowIfNull(points);
        if (!double.IsFinite(radius) || radius <= 0) throw new ArgumentException("Pipe radius must be positive and finite.");
        // 512 segments need 513 points, so taking one extra point detects a longer sequence
        // without enumerating all of it.
        var list = points.Take(MaximumSegments + 2).ToArray();
        if (list.Length > MaximumSegments + 1) throw new ArgumentException(
            $"Pipe supports at most {MaximumSegments} segments. Simplify the curve.");
        if (list.Length < 2 || list.Any(p => !p.IsFinite)) throw new ArgumentException("Pipe requires at least two finite points.");
        var pieces = new List<(Vec3 A, Vec3 D, double LengthSquared)>();
        var min = list[0]; var max = list[0];
        foreach (var p in list) { min = new(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z)); max = new(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z)); }
        // A repeated point gives a zero-length piece that is skipped. Distinct points whose
        // squared length underflows to zero throw instead.
        void Add(Vec3 a, Vec3 b) { var d = b - a; var l2 = Vec3.Dot(d, d); if (!double.IsFinite(l2)) throw new ArgumentException("Pipe segment exceeds numeric range."); if (l2 > 0) pieces.Add((a, d, l2)); else if (a != b) throw new ArgumentException("Pipe segment is below numeric precision."); }
        for (var i = 1; i < list.Length; i++) Add(list[i - 1], list[i]);
        // An open path with 513 points plus this closing segment makes 513 pieces, which the next
        // check rejects.
        if (closed && list[^1] != list[0]) Add(list[^1], list[0]);
        if (pieces.Count == 0) throw new ArgumentException("Pipe path has no non-zero segments.");
        if (pieces.Count > MaximumSegments) throw new ArgumentException(
            $"Pipe supports at most {MaximumSegments} segments. Simplify the curve.");
        segments = pieces.ToArray();
        // Closed is also true when the first and last points coincide without the flag.
        Radius = radius; Closed = closed || list[0] == list[^1];
        Bounds = new Bounds3(min, max).Expand(radius);
        if (!Bounds.IsValid) throw new ArgumentException("Pipe exceeds numeric precision or range.");
    }
    public double Evaluate(Vec3 point)
    {
        var best = double.PositiveInfinity;
        foreach (var s in segments)
        {
            var r = point - s.A;
            // LengthSquared is never zero because zero-length pieces were dropped. Clamping keeps
            // the nearest point within its segment.
            var u = Math.Clamp(Vec3.Dot(r, s.D) / s.LengthSquared, 0, 1);
            var d = r - s.D * u;
            best = Math.Min(best, Vec3.Dot(d, d));
        }
        // Minima are compared as squared distances; the square root is taken only once.
        return Math.Sqrt(best) - Radius;
    }
}
