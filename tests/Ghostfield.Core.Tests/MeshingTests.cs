/*
 * Tests the path from sampling to mesh: grid sizing and limits in the sampler, closed outward
 * meshes from both extractors, the report text and colours MeshBuild produces, its turning of
 * errors, cancellation and ambiguous Surface Nets topology into results, and each failure reason
 * of the manifold check.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Reconstruction;
using Ghostfield.Core.Sampling;

namespace Ghostfield.Core.Tests;

public class MeshingTests
{
    static readonly SphereField Sphere = new(Vec3.Zero, 5);

    [Fact]
    public void SamplerSizesGridFromResolutionAndRejectsBadGrids()
    {
        // Resolution 10 over the sphere's span of 10 gives a step of 1, and two extra cells on
        // each side run the grid from −7 to 7, 15 samples per axis, so index (7,7,7) is the centre
        // and (8,9,10) is (1,2,3).
        var grid = FieldSampler.Sample(Sphere, 10);
        Assert.Equal(1, grid.Step, 12);
        Assert.Equal((15, 15, 15), (grid.Nx, grid.Ny, grid.Nz));
        Assert.Equal(new Vec3(-7, -7, -7), grid.Origin);
        Assert.Equal(-5, grid.Values[grid.Index(7, 7, 7)], 12);
        Assert.Equal(new Vec3(1, 2, 3), grid.Point(grid.Index(8, 9, 10)));
        // A value that rounds to zero is stored as a tiny positive one.
        var touching = FieldSampler.SampleAtCellSize(Sphere, Sphere.Bounds.Expand(1), 1);
        Assert.Equal(1e-9, touching.Values[touching.Index(1, 6, 6)], 15);

        Assert.Equal("Resolution must be between 8 and 128 cells.", Assert.Throws<ArgumentException>(() => FieldSampler.Sample(Sphere, 7)).Message);
        // Bounds of ±3 cut through the radius-5 sphere, and a cell of 0.05 over a span of 10 needs
        // 200 cells per axis.
        Assert.StartsWith("Surface reaches sampling boundary", Assert.Throws<ArgumentException>(() => FieldSampler.SampleAtCellSize(Sphere, new Bounds3(new Vec3(-3, -3, -3), new Vec3(3, 3, 3)), 1)).Message);
        Assert.StartsWith("Grid too large", Assert.Throws<ArgumentException>(() => FieldSampler.SampleAtCellSize(Sphere, Sphere.Bounds, 0.05)).Message);
        Assert.Throws<ArgumentException>(() => FieldSampler.SampleAtCellSize(Sphere, Sphere.Bounds, 0));
        Assert.Throws<OperationCanceledException>(() => FieldSampler.Sample(Sphere, 10, new CancellationToken(true)));
    }

    /// <summary>
    /// Shared check for an extracted mesh: closed and manifold, every vertex within step of the
    /// surface, and each face's normal pointing away from the origin, which is an outward test only
    /// for shapes star-shaped about the origin, as the sphere and the box used here are.
    /// </summary>
    static void AssertOutwardOnSurface(TriangleMesh mesh, IField3d field, double step)
    {
        Assert.True(MeshValidation.IsClosedManifold(mesh, out var reason), reason);
        Assert.All(mesh.Vertices, v => Assert.InRange(field.Evaluate(v), -step, step));
        foreach (var (a, b, c) in mesh.Faces)
        {
            var centre = (mesh.Vertices[a] + mesh.Vertices[b] + mesh.Vertices[c]) * (1.0 / 3);
            Assert.True(Vec3.Dot(Vec3.Cross(mesh.Vertices[b] - mesh.Vertices[a], mesh.Vertices[c] - mesh.Vertices[a]), centre) > 0);
        }
    }

    [Fact]
    public void MarchingTetrahedraGivesClosedOutwardMesh()
    {
        var grid = FieldSampler.Sample(Sphere, 12);
        var mesh = MarchingTetrahedra.Extract(grid);
        // The tolerance lets vertices miss the exact surface by a fifth of a step, plus the 1e-9
        // the sampler stores for zero.
        AssertOutwardOnSurface(mesh, Sphere, 1e-9 + grid.Step * 0.2);
        Assert.Throws<OperationCanceledException>(() => MarchingTetrahedra.Extract(grid, new CancellationToken(true)));
    }

    [Fact]
    public void SurfaceNetsGivesClosedOutwardMeshWithFewerVertices()
    {
        // The box is centred at (1,0,0) with half-extents 3, 2 and 2.5, so it still contains the
        // origin that the outward check relies on.
        foreach (IField3d field in new IField3d[] { Sphere, new BoxField(new Vec3(1, 0, 0), new Vec3(6, 4, 5), 0.5) })
        {
            var nets = MeshBuild.Build(field, 20, MesherKind.SurfaceNets, false);
            Assert.Null(nets.Error);
            Assert.StartsWith("Full • SurfaceNets", nets.Report);
            Assert.DoesNotContain("ambiguous", nets.Report);
            var step = FieldSampler.Sample(field, 20).Step;
            AssertOutwardOnSurface(nets.Mesh!, field, step);
            // Surface Nets makes one vertex per sign-changing cell, and that must come to fewer
            // vertices than Marching Tetrahedra gives at the same detail.
            Assert.True(nets.Mesh!.Vertices.Count < MeshBuild.Build(field, 20, MesherKind.MarchingTetrahedra, false).Mesh!.Vertices.Count);
        }
        Assert.Throws<OperationCanceledException>(() => SurfaceNets.Extract(FieldSampler.Sample(Sphere, 8), new CancellationToken(true)));
    }

    [Fact]
    public void MeshBuildReportsColoursAndDraft()
    {
        var painted = new PaintedField(Sphere, new FieldColor(1, 0, 0));
        var result = MeshBuild.Build(painted, 16, MesherKind.MarchingTetrahedra, false);
        var mesh = result.Mesh!;
        Assert.Null(result.Error);
        Assert.False(result.Canceled);
        Assert.Contains($"Vertices: {mesh.Vertices.Count:N0}\nTriangles: {mesh.Faces.Count:N0}", result.Report);
        // Detail 16 over a span of 10 gives 16 cells plus two on each side: 21 samples per axis
        // and 21³ = 9,261 samples.
        Assert.Contains("Grid: 21 × 21 × 21\nSamples: 9,261", result.Report);
        Assert.Equal(mesh.Vertices.Count, mesh.Colors.Count);
        Assert.All(mesh.Colors, c => Assert.Equal(new FieldColor(1, 0, 0), c));
        // An unpainted field yields no colours at all rather than neutral ones.
        Assert.Empty(MeshBuild.Build(Sphere, 16, MesherKind.MarchingTetrahedra, false).Mesh!.Colors);

        var draft = MeshBuild.Build(painted, 100, MesherKind.MarchingTetrahedra, true);
        // Draft caps detail at 24, so the cell is 10 / 24 ≈ 0.416667 and 24 + 4 + 1 = 29 samples
        // per axis; a detail already below the cap is kept.
        Assert.StartsWith("Draft • MarchingTetrahedra\nCell size: 0.416667\nGrid: 29 × 29 × 29", draft.Report);
        Assert.Equal(24, MeshBuild.EffectiveDetail(100, true));
        Assert.Equal(16, MeshBuild.EffectiveDetail(16, true));
        Assert.Equal(100, MeshBuild.EffectiveDetail(100, false));
    }

    [Fact]
    public void MeshBuildTurnsErrorsCancelAndAmbiguityIntoResults()
    {
        var detail = MeshBuild.Build(Sphere, 129, MesherKind.MarchingTetrahedra, false);
        Assert.Equal("Detail must be between 8 and 128.", detail.Error);
        Assert.Null(detail.Mesh);
        Assert.Equal("Mesher must be 0 (Marching Tetrahedra) or 1 (Surface Nets).", MeshBuild.Build(Sphere, 16, (MesherKind)2, false).Error);
        // Run takes a grid factory; bounds shrunk by 1 cut the sphere, and the sampler's exception
        // comes back as the Error text.
        Assert.StartsWith("Surface reaches sampling boundary", MeshBuild.Run(() => FieldSampler.SampleAtCellSize(Sphere, Sphere.Bounds.Expand(-1), 1), MesherKind.MarchingTetrahedra, false).Error);
        var canceled = MeshBuild.Build(Sphere, 16, MesherKind.SurfaceNets, false, new CancellationToken(true));
        Assert.True(canceled.Canceled);
        Assert.Equal("Canceled", canceled.Report);
        Assert.Null(canceled.Mesh);

        // Two inside samples at opposite corners of one cell share a Surface Nets vertex, which
        // pinches; the build falls back to Marching Tetrahedra on the same grid.
        var far = new SphereField(new Vec3(100, 0, 0), 1);
        var grid = FieldSampler.SampleAtCellSize(far, new Bounds3(Vec3.Zero, new Vec3(6, 6, 6)), 1);
        grid.Values[grid.Index(2, 2, 2)] = grid.Values[grid.Index(3, 3, 3)] = -1;
        Assert.False(MeshValidation.IsClosedManifold(SurfaceNets.Extract(grid), out _));
        var fallback = MeshBuild.Run(() => grid, MesherKind.SurfaceNets, false);
        Assert.Null(fallback.Error);
        Assert.Contains("Surface Nets topology was ambiguous (Pinched non-manifold vertex.", fallback.Report);
        Assert.Contains("used Marching Tetrahedra on the same grid.", fallback.Report);
        Assert.True(MeshValidation.IsClosedManifold(fallback.Mesh!, out _));
    }

    /// <summary>
    /// Count selects one or two tetrahedra; each adds three vertices and four faces that all share
    /// vertex 0.
    /// </summary>
    static TriangleMesh Tetrahedra(int count)
    {
        // The second tetrahedron is the first reflected through the origin, touching it only at vertex 0.
        var mesh = new TriangleMesh();
        mesh.Vertices.AddRange(new Vec3[] { Vec3.Zero, new(1, 0, 0), new(0, 1, 0), new(0, 0, 1), new(-1, 0, 0), new(0, -1, 0), new(0, 0, -1) }[..(1 + 3 * count)]);
        for (var o = 0; o < 3 * count; o += 3) mesh.Faces.AddRange([(0, o + 2, o + 1), (0, o + 1, o + 3), (0, o + 3, o + 2), (o + 1, o + 2, o + 3)]);
        return mesh;
    }

    [Fact]
    public void ValidationPassesClosedMeshAndNamesEachFault()
    {
        string Reason(TriangleMesh mesh) { Assert.False(MeshValidation.IsClosedManifold(mesh, out var reason)); return reason; }
        Assert.True(MeshValidation.IsClosedManifold(Tetrahedra(1), out var ok));
        Assert.Equal("", ok);
        var open = Tetrahedra(1); open.Faces.RemoveAt(3);
        Assert.Equal("Open/non-manifold edge or inconsistent winding.", Reason(open));
        // Reversing one face keeps every edge paired but makes neighbours traverse a shared edge
        // in the same direction.
        var flipped = Tetrahedra(1); flipped.Faces[3] = (1, 3, 2);
        Assert.Equal("Open/non-manifold edge or inconsistent winding.", Reason(flipped));
        Assert.StartsWith("Pinched non-manifold vertex.", Reason(Tetrahedra(2)));
        Assert.Equal("Mesh is empty.", Reason(new TriangleMesh()));
        var bad = Tetrahedra(1); bad.Faces[0] = (0, 2, 9);
        Assert.Equal("Invalid triangle indices.", Reason(bad));
        // Vertices 0, (1,1,0) and (0.5,0.5,0) lie on one line, so face (0,1,3) has no area.
        var flat = Tetrahedra(1); flat.Vertices[3] = new Vec3(0.5, 0.5, 0); flat.Vertices[1] = new Vec3(1, 1, 0);
        Assert.Equal("Non-finite or collapsed triangle.", Reason(flat));
        var unused = Tetrahedra(1); unused.Vertices.Add(new Vec3(5, 5, 5));
        Assert.Equal("Unused or non-manifold vertex.", Reason(unused));
    }
}
