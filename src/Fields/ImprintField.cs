/*
 * Gives the distance to a triangle mesh, built once from a validated copy of the mesh into a
 * bounding-box tree. Evaluate finds the squared nearest distance through Nearest, pruning subtrees
 * by box distance. In signed mode it decides inside or outside by casting three skewed rays
 * through Intersections and voting on hit parity. The internal unsigned mode skips the
 * closed-manifold check and returns plain distance.
 */
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Reconstruction;

namespace Ghostfield.Core.Fields;

public sealed class ImprintField : IField3d
{
    /// <summary>Skewed so exact edge/vertex alignment has negligible probability of ambiguity.</summary>
    private static readonly Vec3[] RayDirections = [new(1, .371, .529), new(.213, 1, .617), new(.419, .283, 1)];
    private readonly Vec3[] vertices;
    private readonly (int A, int B, int C)[] faces;
    private readonly Node root;
    private readonly double epsilon;
    private readonly bool signed;
    public Bounds3 Bounds { get; }
    public int TriangleCount => faces.Length;
    public ImprintField(TriangleMesh mesh) : this(mesh, true) { }
    internal ImprintField(TriangleMesh mesh, bool signed)
    {
        ArgumentNullException.ThrowIfNull(mesh);
        this.signed = signed;
        // The triangle cap is checked before the manifold test.
        if (mesh.Faces.Count > 200000) throw new ArgumentException("Possess supports up to 200,000 triangles; simplify the source mesh.");
        // Parity ray casting gives a sign only for a closed manifold surface, so signed mode
        // requires one.
        if (signed && !MeshValidation.IsClosedManifold(mesh, out var meshError)) throw new ArgumentException("Possess needs a closed manifold mesh: " + meshError);
        if (mesh.Faces.Count == 0) throw new ArgumentException("Surface mesh needs at least one triangle.");
        foreach (var face in mesh.Faces)
        {
            if (face.A < 0 || face.B < 0 || face.C < 0 || face.A >= mesh.Vertices.Count || face.B >= mesh.Vertices.Count || face.C >= mesh.Vertices.Count) throw new ArgumentException("Invalid surface triangle indices.");
            var p = mesh.Vertices[face.A]; var q = mesh.Vertices[face.B]; var r = mesh.Vertices[face.C]; var area = Vec3.Cross(q - p, r - p).Length;
            // The cross-product length is twice the triangle area; zero rejects collapsed
            // triangles before they reach the tree.
            if (!p.IsFinite || !q.IsFinite || !r.IsFinite || !double.IsFinite(area) || area <= 0) throw new ArgumentException("Surface triangles must be finite and non-degenerate.");
        }
        vertices = mesh.Vertices.ToArray();
        faces = mesh.Faces.ToArray();
        root = Build(Enumerable.Range(0, faces.Length).ToArray());
        Bounds = root.Box;
        // Only signed fields need finite bounds; an unsigned field keeps whatever box Build
        // produced.
        if (signed && !Bounds.IsValid) throw new ArgumentException("Possess needs a finite volume.");
        // Epsilon scales with the largest extent; a mesh 10 units across gets 1e-9. It serves as
        // the surface snap, the hit merge gap and the minimum ray distance.
        epsilon = Math.Max(Bounds.Size.X, Math.Max(Bounds.Size.Y, Bounds.Size.Z)) * 1e-10;
    }
    /// <summary>
    /// Splits at eight faces or fewer into leaves. Otherwise it sorts ids in place by centroid on
    /// the box's longest axis and halves them; 9 faces split into 4 and 5.
    /// </summary>
    private Node Build(int[] ids)
    {
        var points = ids.SelectMany(i => new[] { vertices[faces[i].A], vertices[faces[i].B], vertices[faces[i].C] }).ToArray();
        var box = new Bounds3(new(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)), new(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
        if (ids.Length <= 8) return new(box, ids);
        // On ties, X wins over Y and Y over Z.
        var size = box.Size; var axis = size.X >= size.Y && size.X >= size.Z ? 0 : size.Y >= size.Z ? 1 : 2;
        double Centroid(int i) { var f = faces[i]; return Coord((vertices[f.A] + vertices[f.B] + vertices[f.C]) * (1.0 / 3), axis); }
        Array.Sort(ids, (a, b) => Centroid(a).CompareTo(Centroid(b)));
        var middle = ids.Length / 2;
        return new(box, null, Build(ids[..middle]), Build(ids[middle..]));
    }
    private static double Coord(Vec3 p, int axis) => axis == 0 ? p.X : axis == 1 ? p.Y : p.Z;
    public double Evaluate(Vec3 p)
    {
        var best = double.PositiveInfinity;
        Nearest(root, p, ref best);
        var distance = Math.Sqrt(best);
        if (!signed) return distance;
        // Points within epsilon of the surface return 0, so no ray starts on a triangle.
        if (distance <= epsilon) return 0;
        // Outside the mesh bounds the point cannot be inside, so ray casting is skipped.
        if (p.X < Bounds.Min.X || p.X > Bounds.Max.X || p.Y < Bounds.Min.Y || p.Y > Bounds.Max.Y || p.Z < Bounds.Min.Z || p.Z > Bounds.Max.Z) return distance;
        var positive = 0;
        foreach (var direction in RayDirections)
        {
            var hits = new List<double>();
            Intersections(root, p, direction, hits);
            hits.Sort();
            var unique = 0; var last = double.NegativeInfinity;
            // After sorting, hits closer than epsilon merge into one, so a ray crossing a shared
            // edge counts once rather than twice.
            foreach (var hit in hits) if (hit - last > epsilon) { unique++; last = hit; }
            if (unique % 2 == 1) positive++;
        }
        // At least two of three rays with an odd crossing count mark the point inside, so one ray
        // grazing an edge or vertex cannot flip the sign.
        return positive >= 2 ? -distance : distance;
    }
    /// <summary>
    /// Each axis term is the gap below Min, above Max, or zero inside; the result is squared to
    /// compare directly with best.
    /// </summary>
    private static double BoxDistance(Bounds3 b, Vec3 p)
    {
        var dx = Math.Max(b.Min.X - p.X, Math.Max(0, p.X - b.Max.X)); var dy = Math.Max(b.Min.Y - p.Y, Math.Max(0, p.Y - b.Max.Y)); var dz = Math.Max(b.Min.Z - p.Z, Math.Max(0, p.Z - b.Max.Z));
        return dx * dx + dy * dy + dz * dz;
    }
    private void Nearest(Node n, Vec3 p, ref double best)
    {
        // best is a squared distance, so a box already farther than it cannot hold a closer
        // triangle.
        if (BoxDistance(n.Box, p) > best) return;
        if (n.Faces is { } ids)
        {
            foreach (var index in ids)
            {
                var f = faces[index];
                var d = p - Closest(p, vertices[f.A], vertices[f.B], vertices[f.C]);
                best = Math.Min(best, Vec3.Dot(d, d));
            }
            return;
        }
        var first = n.Left!; var second = n.Right!;
        // Visiting the nearer child first shrinks best early, making the farther child more likely
        // to be pruned.
        if (BoxDistance(first.Box, p) > BoxDistance(second.Box, p)) (first, second) = (second, first);
        Nearest(first, p, ref best); Nearest(second, p, ref best);
    }
    private void Intersections(Node n, Vec3 p, Vec3 d, List<double> hits)
    {
        // Slab test starting at t=0 so only the forward ray counts; the ray directions have no
        // zero component, so no division by zero occurs.
        double min = 0, max = double.PositiveInfinity;
        for (var axis = 0; axis < 3; axis++)
        {
            var a = (Coord(n.Box.Min, axis) - Coord(p, axis)) / Coord(d, axis); var b = (Coord(n.Box.Max, axis) - Coord(p, axis)) / Coord(d, axis);
            min = Math.Max(min, Math.Min(a, b)); max = Math.Min(max, Math.Max(a, b));
        }
        if (min > max) return;
        if (n.Faces is not { } ids) { Intersections(n.Left!, p, d, hits); Intersections(n.Right!, p, d, hits); return; }
        foreach (var index in ids)
        {
            var f = faces[index];
            var a = vertices[f.A]; var e1 = vertices[f.B] - a; var e2 = vertices[f.C] - a;
            var h = Vec3.Cross(d, e2); var det = Vec3.Dot(e1, h);
            // A determinant near zero relative to the edge lengths means the ray runs parallel to
            // the triangle, so it is skipped.
            if (Math.Abs(det) < 1e-14 * e1.Length * e2.Length) continue;
            var t0 = p - a; var u = Vec3.Dot(t0, h) / det; var q = Vec3.Cross(t0, e1); var v = Vec3.Dot(d, q) / det;
            // The small negative tolerance on the barycentric coordinates keeps hits exactly on an
            // edge; any resulting duplicates merge in Evaluate.
            if (u < -1e-12 || v < -1e-12 || u + v > 1 + 1e-12) continue;
            var t = Vec3.Dot(e2, q) / det;
            if (t > epsilon) hits.Add(t);
        }
    }
    /// <summary>
    /// Tests in turn the regions of vertex a, vertex b, edge ab, vertex c, edge ac and edge bc. If
    /// none holds, the point projects inside, and the barycentric weights vb and vc place the
    /// result on the face.
    /// </summary>
    private static Vec3 Closest(Vec3 p, Vec3 a, Vec3 b, Vec3 c)
    {
        var ab = b - a; var ac = c - a; var ap = p - a;
        var d1 = Vec3.Dot(ab, ap); var d2 = Vec3.Dot(ac, ap);
        if (d1 <= 0 && d2 <= 0) return a;
        var bp = p - b; var d3 = Vec3.Dot(ab, bp); var d4 = Vec3.Dot(ac, bp);
        if (d3 >= 0 && d4 <= d3) return b;
        var vc = d1 * d4 - d3 * d2; if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
        var cp = p - c; var d5 = Vec3.Dot(ab, cp); var d6 = Vec3.Dot(ac, cp);
        if (d6 >= 0 && d5 <= d6) return c;
        var vb = d5 * d2 - d1 * d6; if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
        var va = d3 * d6 - d5 * d4;
        if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + (d5 - d6)));
        var inv = 1 / (va + vb + vc); return a + ab * (vb * inv) + ac * (vc * inv);
    }
    /// <summary>
    /// A leaf has Faces and no children; an inner node has null Faces and both children.
    /// </summary>
    private sealed record Node(Bounds3 Box, int[]? Faces, Node? Left = null, Node? Right = null);
}
