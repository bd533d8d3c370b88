/*
 * Pins the signed distances and bounds of the primitive and path fields, the mesh-based imprint
 * and sheet fields and the seeded blot field, using points whose expected values can be worked out
 * by hand, and checks that each constructor refuses degenerate input.
 */
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Reconstruction;

namespace Ghostfield.Core.Tests;

public class FieldTests
{
    [Fact]
    public void PrimitivesGiveSignedDistanceAndBounds()
    {
        var sphere = new SphereField(new Vec3(1, 2, 3), 2);
        Assert.Equal(-2, sphere.Evaluate(new Vec3(1, 2, 3)), 12);
        Assert.Equal(0, sphere.Evaluate(new Vec3(3, 2, 3)), 12);
        Assert.Equal(2, sphere.Evaluate(new Vec3(5, 2, 3)), 12);
        Assert.Equal(new Bounds3(new Vec3(-1, 0, 1), new Vec3(3, 4, 5)), sphere.Bounds);

        // The size is the full extent, so the half-extents are 1, 2 and 3: the centre is 1 from
        // the nearest face, (3,0,0) is 2 past the x face, and (2,3,4) is 1 past each face, giving
        // √3.
        var box = new BoxField(Vec3.Zero, new Vec3(2, 4, 6));
        Assert.Equal(-1, box.Evaluate(Vec3.Zero), 12);
        Assert.Equal(2, box.Evaluate(new Vec3(3, 0, 0)), 12);
        Assert.Equal(Math.Sqrt(3), box.Evaluate(new Vec3(2, 3, 4)), 12);
        // Rounding by 0.5 shrinks the core to half-extents 0.5, 1.5 and 2.5 and adds 0.5 back, so
        // (2,3,4) lies 1.5√3 − 0.5 away and the face centre (1,0,0) stays on the surface.
        var rounded = new BoxField(Vec3.Zero, new Vec3(2, 4, 6), 0.5);
        Assert.Equal(0, rounded.Evaluate(new Vec3(1, 0, 0)), 12);
        Assert.Equal(1.5 * Math.Sqrt(3) - 0.5, rounded.Evaluate(new Vec3(2, 3, 4)), 12);
        // The local x axis points along world y, so the size 2 spans y and the size 4 spans x:
        // world (2,0,0) sits on a face and the bounds reach (2,1,3).
        var turned = new BoxField(Vec3.Zero, new Vec3(2, 4, 6), new Vec3(0, 1, 0), new Vec3(-1, 0, 0), new Vec3(0, 0, 1));
        Assert.Equal(0, turned.Evaluate(new Vec3(2, 0, 0)), 12);
        Assert.Equal(new Vec3(2, 1, 3), turned.Bounds.Max);

        // Distance is measured to the segment from the origin to (0,0,4): beside it at (2,0,2) and
        // past its end at (0,0,6) both lie 1 outside the radius.
        var capsule = new CapsuleField(Vec3.Zero, new Vec3(0, 0, 4), 1);
        Assert.Equal(-1, capsule.Evaluate(new Vec3(0, 0, 2)), 12);
        Assert.Equal(1, capsule.Evaluate(new Vec3(2, 0, 2)), 12);
        Assert.Equal(1, capsule.Evaluate(new Vec3(0, 0, 6)), 12);
        Assert.Equal(new Bounds3(new Vec3(-1, -1, -1), new Vec3(1, 1, 5)), capsule.Bounds);
    }

    [Fact]
    public void PrimitivesRejectInvalidShapes()
    {
        Assert.Throws<ArgumentException>(() => new SphereField(Vec3.Zero, 0));
        Assert.Throws<ArgumentException>(() => new SphereField(new Vec3(double.NaN, 0, 0), 1));
        // A rounding of 1.01 exceeds the smallest half-extent of 1, a zero size flattens a side,
        // and axes (1,0,0) and (1,1,0) are not perpendicular.
        Assert.Throws<ArgumentException>(() => new BoxField(Vec3.Zero, new Vec3(2, 4, 6), 1.01));
        Assert.Throws<ArgumentException>(() => new BoxField(Vec3.Zero, new Vec3(2, 0, 6)));
        Assert.Throws<ArgumentException>(() => new BoxField(Vec3.Zero, new Vec3(1, 1, 1), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 0, 1)));
        Assert.Throws<ArgumentException>(() => new CapsuleField(Vec3.Zero, Vec3.Zero, -1));
    }

    [Fact]
    public void PipeMeasuresNearestSegmentAndClosing()
    {
        Vec3[] path = [Vec3.Zero, new(4, 0, 0), new(4, 4, 0)];
        // Open, the path is an L and (2,2,0) is 2 from both legs, so 1 outside; closing adds the
        // diagonal back to the origin, which passes through (2,2,0).
        var open = new PipeField(path, 1);
        Assert.Equal(0, open.Evaluate(new Vec3(2, 1, 0)), 12);
        Assert.Equal(1, open.Evaluate(new Vec3(2, 2, 0)), 12);
        Assert.False(open.Closed);
        var closed = new PipeField(path, 1, closed: true);
        Assert.Equal(3, closed.SegmentCount);
        Assert.Equal(-1, closed.Evaluate(new Vec3(2, 2, 0)), 12);
        // Repeating the first point as the last closes the path by itself and adds no zero-length
        // closing segment, so there are still three.
        var loop = new PipeField([.. path, Vec3.Zero], 1, closed: true);
        Assert.True(new PipeField([.. path, Vec3.Zero], 1).Closed);
        Assert.Equal(3, loop.SegmentCount);
    }

    [Fact]
    public void PipeEnforcesSegmentLimitAndInputs()
    {
        Vec3[] Points(int n) => Enumerable.Range(0, n).Select(i => new Vec3(i, i % 2, 0)).ToArray();
        // Points alternate y between 0 and 1 so no neighbours coincide; 513 points make exactly
        // 512 segments, while one more point, or closing the 513, makes 513.
        Assert.Equal(512, new PipeField(Points(513), 0.1).SegmentCount);
        Assert.Contains("at most 512 segments", Assert.Throws<ArgumentException>(() => new PipeField(Points(514), 0.1)).Message);
        Assert.Contains("at most 512 segments", Assert.Throws<ArgumentException>(() => new PipeField(Points(513), 0.1, closed: true)).Message);
        Assert.Throws<ArgumentException>(() => new PipeField([Vec3.Zero], 1));
        Assert.Throws<ArgumentException>(() => new PipeField([Vec3.Zero, Vec3.Zero], 1));
        Assert.Throws<ArgumentException>(() => new PipeField(Points(3), 0));
    }

    [Fact]
    public void VariablePipeInterpolatesRadiusAlongArcLength()
    {
        // Total length 10: arc length 5 lies three units up the second, longer segment.
        var pipe = new VariablePipeField([Vec3.Zero, new(2, 0, 0), new(2, 8, 0)], [1, 3]);
        // A point on the path reads minus the local radius, interpolated from 1 at the start to 3
        // at the end.
        Assert.Equal(-2, pipe.Evaluate(new Vec3(2, 3, 0)), 9);
        Assert.Equal(-1, pipe.Evaluate(Vec3.Zero), 9);
        Assert.Equal(-3, pipe.Evaluate(new Vec3(2, 8, 0)), 9);
        // Three radii without positions sit at 0, 0.5 and 1.
        var even = new VariablePipeField([Vec3.Zero, new(10, 0, 0)], [1, 3, 1]);
        Assert.Equal(-3, even.Evaluate(new Vec3(5, 0, 0)), 9);
        Assert.Equal(2, even.SegmentCount);
        // Stations 0, 0.25 and 1 put radius 3 at arc length 2.5, so x = 1.25 sits halfway from
        // radius 1 to 3.
        Assert.Equal(-2, new VariablePipeField([Vec3.Zero, new(10, 0, 0)], [1, 3, 3], [0, 0.25, 1]).Evaluate(new Vec3(1.25, 0, 0)), 9);
    }

    [Fact]
    public void VariablePipeRejectsBadStationsAndProfiles()
    {
        Vec3[] line = [Vec3.Zero, new(10, 0, 0)], square = [Vec3.Zero, new(4, 0, 0), new(4, 4, 0), new(0, 4, 0)];
        Assert.Contains("start at 0 and end at 1", Assert.Throws<ArgumentException>(() => new VariablePipeField(line, [1, 2], [0.1, 1])).Message);
        Assert.Contains("strictly increasing", Assert.Throws<ArgumentException>(() => new VariablePipeField(line, [1, 2, 3, 4], [0, 0.5, 0.5, 1])).Message);
        Assert.Contains("match Radii", Assert.Throws<ArgumentException>(() => new VariablePipeField(line, [1, 2], [0, 0.5, 1])).Message);
        Assert.Contains("matching first and last radii", Assert.Throws<ArgumentException>(() => new VariablePipeField(square, [1, 2], closed: true)).Message);
        Assert.True(new VariablePipeField(square, [1, 2, 1], closed: true).Closed);
        Assert.Throws<ArgumentException>(() => new VariablePipeField(line, [0]));
    }

    [Fact]
    public void ImprintIsNegativeInsideClosedMeshAndRefusesOpenOne()
    {
        // The imprint of a meshed radius-2 sphere approximates its distance: about −2 at the
        // centre, about 1.118 − 2 at (0.5,1,0), about 2 at (4,0,0), and exactly 0 on a mesh
        // vertex; dropping one face opens the mesh, which is refused.
        var mesh = MeshBuild.Build(new SphereField(Vec3.Zero, 2), 16, MesherKind.MarchingTetrahedra, false).Mesh!;
        var imprint = new ImprintField(mesh);
        Assert.InRange(imprint.Evaluate(Vec3.Zero), -2.05, -1.9);
        Assert.InRange(imprint.Evaluate(new Vec3(0.5, 1, 0)), -1, -0.7);
        Assert.InRange(imprint.Evaluate(new Vec3(4, 0, 0)), 1.95, 2.05);
        Assert.Equal(0, imprint.Evaluate(mesh.Vertices[0]));
        mesh.Faces.RemoveAt(0);
        Assert.StartsWith("Possess needs a closed manifold mesh", Assert.Throws<ArgumentException>(() => new ImprintField(mesh)).Message);
    }

    [Fact]
    public void SheetSpansHalfThicknessEitherSideOfOpenSurface()
    {
        var square = new TriangleMesh();
        square.Vertices.AddRange([new(-1, -1, 0), new(1, -1, 0), new(1, 1, 0), new(-1, 1, 0)]);
        square.Faces.AddRange([(0, 1, 2), (0, 2, 3)]);
        // A thickness of 0.5 puts 0.25 on each side of the z = 0 square: the centre reads −0.25, a
        // point 0.25 below is on the surface, and (2.25,0,0) is 1.25 from the edge at x = 1, less
        // 0.25.
        var sheet = new SheetField(square, 0.5);
        Assert.Equal(-0.25, sheet.Evaluate(Vec3.Zero), 12);
        Assert.Equal(0, sheet.Evaluate(new Vec3(0.3, 0.2, -0.25)), 12);
        Assert.Equal(0.75, sheet.Evaluate(new Vec3(0, 0, 1)), 12);
        Assert.Equal(1, sheet.Evaluate(new Vec3(2.25, 0, 0)), 12);
        Assert.Equal(new Bounds3(new Vec3(-1.25, -1.25, -0.25), new Vec3(1.25, 1.25, 0.25)), sheet.Bounds);
        Assert.Throws<ArgumentException>(() => new SheetField(square, 0));
    }

    [Fact]
    public void BlotIsDeterministicAndKeepsItsSymmetry()
    {
        var points = Enumerable.Range(0, 40).Select(i => new Vec3(Math.Sin(i) * 9, Math.Cos(i * 1.3) * 12, (i % 5 - 2) * 0.6)).ToArray();
        var mirror = new RorschachField(seed: 7);
        Assert.Equal(points.Select(mirror.Evaluate), points.Select(new RorschachField(seed: 7).Evaluate));
        Assert.NotEqual(points.Select(mirror.Evaluate), points.Select(new RorschachField(seed: 8).Evaluate));
        var quad = new RorschachField(seed: 7, symmetry: BlotSymmetry.QuadMirror);
        var radial = new RorschachField(seed: 7, symmetry: BlotSymmetry.Radial, sectors: 5);
        var angle = Math.Tau / 5;
        foreach (var p in points)
        {
            // Mirror symmetry reflects x, quad symmetry reflects x and y, and radial symmetry with
            // five sectors is unchanged by a turn of 2π/5 about z; the looser tolerance there
            // absorbs the rounding of sin and cos.
            Assert.Equal(mirror.Evaluate(p), mirror.Evaluate(new Vec3(-p.X, p.Y, p.Z)), 12);
            Assert.Equal(quad.Evaluate(p), quad.Evaluate(new Vec3(-p.X, -p.Y, p.Z)), 12);
            Assert.Equal(quad.Evaluate(p), quad.Evaluate(new Vec3(p.X, -p.Y, p.Z)), 12);
            Assert.Equal(radial.Evaluate(p), radial.Evaluate(new Vec3(p.X * Math.Cos(angle) - p.Y * Math.Sin(angle), p.X * Math.Sin(angle) + p.Y * Math.Cos(angle), p.Z)), 9);
        }
        Assert.True(mirror.Evaluate(Vec3.Zero) < 0);
        // A slice of the z = 0 plane at spacing 0.25, x from −12 to 12 and y from −14 to 14.
        var grid = Enumerable.Range(-48, 97).SelectMany(x => Enumerable.Range(-56, 113).Select(y => new Vec3(x * 0.25, y * 0.25, 0))).ToArray();
        double[] InsideX(int seed, BlotSymmetry symmetry) { var blot = new RorschachField(seed, 1, symmetry: symmetry, fray: 0); return grid.Where(p => blot.Evaluate(p) < 0).Select(p => p.X).ToArray(); }
        // With mirroring every one of eight seeds reaches past x = 3; without symmetry the eight
        // seeds together still reach past 3 on both sides.
        Assert.All(Enumerable.Range(0, 8), seed => Assert.Contains(InsideX(seed, BlotSymmetry.Mirror), x => x > 3));
        var none = Enumerable.Range(0, 8).SelectMany(seed => InsideX(seed, BlotSymmetry.None)).ToArray();
        Assert.Contains(none, x => x < -3);
        Assert.Contains(none, x => x > 3);
    }

    [Fact]
    public void BlotReliefRaisesTheTopOnly()
    {
        var flat = new RorschachField(seed: 3);
        // Relief of 2 with balance 1 lifts only the top face: the upper bound grows from 1.5 to
        // 3.5 while the lower stays at −1.5.
        var raised = new RorschachField(seed: 3, reliefAmount: 2, reliefBalance: 1);
        Assert.Equal(1.5 + 2, raised.Bounds.Max.Z, 12);
        Assert.Equal(-1.5, raised.Bounds.Min.Z, 12);
        Assert.Equal(0, flat.ReliefAt(Vec3.Zero));
        var height = raised.ReliefAt(Vec3.Zero);
        Assert.InRange(height, 0.1, 2);
        // Halfway up the relief above the flat top at 1.5 is outside the flat blot but inside the
        // raised one, and near the bottom the two agree.
        Assert.True(flat.Evaluate(new Vec3(0, 0, 1.5 + height / 2)) > 0);
        Assert.True(raised.Evaluate(new Vec3(0, 0, 1.5 + height / 2)) < 0);
        Assert.Equal(flat.Evaluate(new Vec3(0, 0, -1.4)), raised.Evaluate(new Vec3(0, 0, -1.4)), 12);
        Assert.Throws<ArgumentException>(() => new RorschachField(charges: 0));
        Assert.Throws<ArgumentException>(() => new RorschachField(sectors: 1));
        Assert.Throws<ArgumentException>(() => new RorschachField(reliefBalance: 2));
    }
}
