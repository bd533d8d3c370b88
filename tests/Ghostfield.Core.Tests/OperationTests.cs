/*
 * Checks the combining and deforming operations at points whose expected distance or colour
 * follows by hand from two unit spheres at x = ±1, red on the left and blue on the right, or from
 * a single sphere or box: blends with colour mixing, aggregation, offsets and shells, smoothing,
 * noise patterns, warping, placement between frames and indexed copies.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Operations;

namespace Ghostfield.Core.Tests;

public class OperationTests
{
    static readonly FieldColor Red = new(1, 0, 0), Blue = new(0, 0, 1);
    static readonly IField3d Left = new PaintedField(new SphereField(new Vec3(-1, 0, 0), 1), Red);
    static readonly IField3d Right = new PaintedField(new SphereField(new Vec3(1, 0, 0), 1), Blue);

    [Fact]
    public void BlendsShapeValuesAndMixMaterials()
    {
        // At the origin both spheres read 0 and a blend of width 1 pulls the union 0.25 below; at
        // (−2,0,0) the right sphere is 2 away, beyond the blend, so the plain minimum 0 stands.
        var union = new SmoothUnionField(Left, Right, 1);
        Assert.Equal(-0.25, union.Evaluate(Vec3.Zero), 12);
        Assert.Equal(0, union.Evaluate(new Vec3(-2, 0, 0)), 12);
        Assert.Equal(Red, union.ColorAt(new Vec3(-1, 0, 0)));
        // At (0,5,0) both spheres are equally far, so the colours mix half and half.
        Assert.Equal(new FieldColor(0.5, 0, 0.5), union.ColorAt(new Vec3(0, 5, 0)));
        // With a material width of 2, (−0.5,0,0) reads −0.5 for the left sphere and 0.5 for the
        // right, giving weights 0.75 and 0.25.
        Assert.Equal(new FieldColor(0.75, 0, 0.25), new SmoothUnionField(Left, Right, 1, materialBlend: 2).ColorAt(new Vec3(-0.5, 0, 0)));
        Assert.Equal(Red, new SmoothUnionField(Left, Right, 1, mixColors: false).ColorAt(new Vec3(0, 5, 0)));
        // A smooth transition reshapes that 0.75 as 3t² − 2t³ = 0.84375.
        Assert.Equal(0.84375, new SmoothUnionField(Left, Right, 1, materialBlend: 2, smoothTransition: true).ColorAt(new Vec3(-0.5, 0, 0)).R, 12);
        Assert.Equal(new Bounds3(new Vec3(-2.25, -1.25, -1.25), new Vec3(2.25, 1.25, 1.25)), union.Bounds);

        var big = new SphereField(Vec3.Zero, 2);
        var cut = new DifferenceField(big, Right, 0);
        // The values match max(big, −right): at (−1,0,0) the big sphere's −1 wins, at (1,0,0) the
        // negated cutter's 1 wins, and a blend of 2 where both read 0 lifts the value by 0.5.
        Assert.Equal(-1, cut.Evaluate(new Vec3(-1, 0, 0)), 12);
        Assert.Equal(1, cut.Evaluate(new Vec3(1, 0, 0)), 12);
        Assert.Equal(0.5, new DifferenceField(big, Right, 2).Evaluate(new Vec3(2, 0, 0)), 12);
        Assert.False(cut.HasColor);
        var colouredCut = new DifferenceField(big, Right, 0, cutterColor: true);
        Assert.True(colouredCut.HasColor);
        Assert.Equal(Blue, colouredCut.ColorAt(new Vec3(1, 0, 0)));
        Assert.Equal(FieldColor.Neutral, colouredCut.ColorAt(new Vec3(-1.9, 0, 0)));

        var lens = new IntersectionField(Left, Right);
        // Where both spheres read 0 the plain intersection is 0, and a blend of 4 lifts it by 1.
        Assert.Equal(0, lens.Evaluate(Vec3.Zero), 12);
        Assert.Equal(1, new IntersectionField(Left, Right, 4).Evaluate(Vec3.Zero), 12);
        // At (−0.5,0,0) the right sphere's 0.5 is the larger value and bounds the lens, so its
        // blue shows; a material blend of 1 mixes evenly at the origin.
        Assert.Equal(Blue, lens.ColorAt(new Vec3(-0.5, 0, 0)));
        Assert.Equal(new FieldColor(0.5, 0, 0.5), new IntersectionField(Left, Right, 1).ColorAt(Vec3.Zero));
        Assert.Throws<ArgumentException>(() => new IntersectionField(Left, Right, materialBlend: -2));
        Assert.Throws<ArgumentException>(() => new SmoothUnionField(Left, Right, -1));
    }

    [Fact]
    public void AggregateReturnsSingleFieldAndCutsSubtracted()
    {
        // A single added field with nothing subtracted comes back unwrapped.
        Assert.Same(Left, FieldAggregate.Create([Left]));
        var joined = FieldAggregate.Create([Left, Right], joinBlend: 1);
        Assert.Equal(-0.25, joined.Evaluate(Vec3.Zero), 12);
        var cut = FieldAggregate.Create([new SphereField(Vec3.Zero, 2)], [Left, Right]);
        // Each unit sphere's centre reads 1 after the cut, while (0,1.5,0) is 0.5 inside the big
        // sphere and about 0.8 outside both cutters.
        Assert.Equal(1, cut.Evaluate(new Vec3(-1, 0, 0)), 12);
        Assert.Equal(1, cut.Evaluate(new Vec3(1, 0, 0)), 12);
        Assert.Equal(-0.5, cut.Evaluate(new Vec3(0, 1.5, 0)), 12);
    }

    [Fact]
    public void AggregateRejectsBadInputsWithNumberedMessages()
    {
        Assert.Equal("Add needs at least one field.", Assert.Throws<ArgumentException>(() => FieldAggregate.Create([])).Message);
        Assert.Equal("Add supports at most 128 fields per branch.", Assert.Throws<ArgumentException>(() => FieldAggregate.Create(Enumerable.Repeat(Left, 129))).Message);
        // Subtract positions are counted from 1, so the null second entry is field 2.
        Assert.StartsWith("Subtract field 2 is invalid.", Assert.Throws<ArgumentException>(() => FieldAggregate.Create([Left], [Right, null!])).Message);
        Assert.Throws<ArgumentException>(() => FieldAggregate.Create([Left], joinBlend: -1));
        Assert.Throws<ArgumentException>(() => FieldAggregate.Create([Left], materialBlend: -0.5));
    }

    [Fact]
    public void OffsetMovesSurfaceAndShellSplitsIntoOutputs()
    {
        var sphere = new SphereField(Vec3.Zero, 2);
        // Growing by 1 moves the radius-2 surface to 3 and the bounds out by 1; shrinking keeps
        // the old bounds, which still enclose the smaller sphere.
        var grown = new OffsetField(sphere, 1);
        Assert.Equal(0, grown.Evaluate(new Vec3(3, 0, 0)), 12);
        Assert.Equal(sphere.Bounds.Expand(1), grown.Bounds);
        Assert.Equal(sphere.Bounds, new OffsetField(sphere, -1).Bounds);
        Assert.Equal(0, new OffsetField(sphere, -1).Evaluate(new Vec3(0, 1, 0)), 12);

        // The shell lies inward, a band from radius 1.5 to 2: 1.75 is its middle at −0.25, the
        // centre is 1.5 from it and (0,0,2.5) is 0.5 outside.
        var shell = new ShellField(sphere, 0.5);
        Assert.Equal(-0.25, shell.Evaluate(new Vec3(1.75, 0, 0)), 12);
        Assert.Equal(1.5, shell.Evaluate(Vec3.Zero), 12);
        Assert.Equal(0.5, shell.Evaluate(new Vec3(0, 0, 2.5)), 12);
        // Unsplit, the shell is its own only output; split, it gives the outer sphere and an inner
        // surface at radius 1.5.
        Assert.Equal([shell], shell.OutputFields(false));
        var outputs = shell.OutputFields(true);
        Assert.Same(sphere, outputs[0]);
        Assert.Equal(0, outputs[1].Evaluate(new Vec3(1.5, 0, 0)), 12);
        Assert.Throws<ArgumentException>(() => new ShellField(sphere, 0));
    }

    [Fact]
    public void SootheAveragesWithNormalisedWeights()
    {
        // Deep inside a large box the distance is linear, so a symmetric normalised average keeps it.
        var box = new BoxField(Vec3.Zero, new Vec3(100, 100, 100));
        Assert.Equal(-10, new SootheField(box, 1).Evaluate(new Vec3(40, 3, -2)), 9);
        var sphere = new SphereField(Vec3.Zero, 5);
        // Quality 1 samples the centre and six axis neighbours at distance 1; each neighbour reads
        // −4 and weighs e⁻² against the centre's 1, so the average is −5 + rim / (1 + rim) with
        // rim = 6e⁻².
        var draft = new SootheField(sphere, 1, quality: 1);
        Assert.Equal(7, draft.SampleCount);
        var rim = 6 * Math.Exp(-2);
        Assert.Equal(rim / (1 + rim) - 5, draft.Evaluate(Vec3.Zero), 12);
        // A strength of 0.5 moves the value only half that way, and a radius of 0 turns smoothing
        // off with no samples and unchanged bounds.
        Assert.Equal(0.5 * rim / (1 + rim) - 5, new SootheField(sphere, 1, 0.5, 1).Evaluate(Vec3.Zero), 12);
        Assert.Equal(33, new SootheField(sphere, 1).SampleCount);
        Assert.Equal(sphere.Bounds.Expand(1), draft.Bounds);
        var idle = new SootheField(sphere, 0);
        Assert.Equal(0, idle.SampleCount);
        Assert.Equal(sphere.Bounds, idle.Bounds);
        Assert.Equal(-5, idle.Evaluate(Vec3.Zero));
        Assert.Throws<ArgumentException>(() => new SootheField(sphere, 1, quality: 4));
        Assert.Throws<ArgumentException>(() => new SootheField(sphere, 1, 1.5));
    }

    [Fact]
    public void StaticNoiseIsSeededAndBoundedByAmplitude()
    {
        var sphere = new SphereField(Vec3.Zero, 3);
        var noisy = new StaticField(sphere, 0.4, 1.3, seed: 5);
        var points = Enumerable.Range(0, 200).Select(i => new Vec3(Math.Sin(i) * 3, Math.Cos(i * 0.7) * 3, i * 0.03 - 3)).ToArray();
        Assert.Equal(points.Select(noisy.Evaluate), points.Select(new StaticField(sphere, 0.4, 1.3, seed: 5).Evaluate));
        Assert.NotEqual(points.Select(noisy.Evaluate), points.Select(new StaticField(sphere, 0.4, 1.3, seed: 6).Evaluate));
        // Noise moves the base distance by at most the amplitude, which is why the bounds grow by
        // 0.4, and it must move some point by more than 0.05.
        Assert.All(points, p => Assert.InRange(noisy.Evaluate(p) - sphere.Evaluate(p), -0.4, 0.4));
        Assert.Contains(points, p => Math.Abs(noisy.Evaluate(p) - sphere.Evaluate(p)) > 0.05);
        // Gradient noise vanishes on its lattice, which the offset shifts.
        Assert.Equal(0, new StaticField(sphere, 1, 2, 5, new Vec3(0.5, 0, 0)).NoiseAt(new Vec3(4.5, -2, 6)), 12);
        Assert.Equal(sphere.Bounds.Expand(0.4), noisy.Bounds);
        Assert.Throws<ArgumentException>(() => new StaticField(sphere, 1, 1e-12));
    }

    [Fact]
    public void EachStaticPatternGivesItsOwnBoundedValues()
    {
        var box = new BoxField(Vec3.Zero, new Vec3(8, 8, 8));
        var points = Enumerable.Range(0, 300).Select(i => new Vec3(Math.Sin(i * 1.7) * 4, Math.Cos(i * 0.9) * 4, Math.Sin(i * 0.31) * 4)).ToArray();
        var seen = new List<double[]>();
        foreach (var (pattern, low, high) in new[] { (StaticPattern.Gradient, -1.0, 1.0), (StaticPattern.Fractal, -1, 1), (StaticPattern.Ridged, -1, 1), (StaticPattern.Bumps, -1, 0), (StaticPattern.Toolmarks, 0, 1), (StaticPattern.Planished, 0, 1), (StaticPattern.Crosshatch, 0, 1) })
        {
            // Every pattern must stay in its range, vary by more than 0.1 over the points and
            // differ from each earlier pattern, and the field adds amplitude times the pattern to
            // the base distance.
            var field = new StaticPatternField(box, 0.2, 0.7, seed: 3, pattern: pattern);
            var values = points.Select(field.PatternAt).ToArray();
            Assert.All(values, v => Assert.InRange(v, low, high));
            Assert.True(values.Max() - values.Min() > 0.1, pattern.ToString());
            Assert.DoesNotContain(seen, other => other.SequenceEqual(values));
            seen.Add(values);
            Assert.Equal(box.Evaluate(points[0]) + 0.2 * values[0], field.Evaluate(points[0]), 12);
        }
        // The pattern axes must be orthonormal: (1,1,0) is not of unit length, and (0.6,0.8,0) is
        // but is not perpendicular to (1,0,0).
        Assert.Contains("orthonormal", Assert.Throws<ArgumentException>(() => new StaticPatternField(box, 1, 1, xAxis: new Vec3(1, 1, 0))).Message);
        Assert.Contains("orthonormal", Assert.Throws<ArgumentException>(() => new StaticPatternField(box, 1, 1, xAxis: new Vec3(1, 0, 0), yAxis: new Vec3(0.6, 0.8, 0))).Message);
        Assert.Throws<ArgumentException>(() => new StaticPatternField(box, 1, 1, pattern: (StaticPattern)7));
        Assert.Throws<ArgumentException>(() => new StaticPatternField(box, 1, 1, octaves: 7));
        // A turned pattern plane turns the marks with it.
        var turned = new StaticPatternField(box, 1, 1, pattern: StaticPattern.Toolmarks, xAxis: new Vec3(0, 1, 0), yAxis: new Vec3(-1, 0, 0));
        var straight = new StaticPatternField(box, 1, 1, pattern: StaticPattern.Toolmarks);
        Assert.Equal(straight.PatternAt(new Vec3(0.3, 0, 0)), turned.PatternAt(new Vec3(0, 0.3, 0)), 12);
    }

    [Fact]
    public void DriftWarpsLookupAndWidensBounds()
    {
        var sphere = new SphereField(Vec3.Zero, 2);
        // Here the lookup shifts by up to 0.5: (1,0,0) reads the sphere at (1,0,0.5) and (0,1,0)
        // at (0.5,1,0), and the bounds grow by the same 0.5.
        var drift = new DriftField(sphere, 0.5, 4, 0);
        Assert.Equal(sphere.Evaluate(new Vec3(1, 0, 0.5)), drift.Evaluate(new Vec3(1, 0, 0)), 12);
        Assert.Equal(sphere.Evaluate(new Vec3(0.5, 1, 0)), drift.Evaluate(new Vec3(0, 1, 0)), 12);
        Assert.Equal(sphere.Bounds.Expand(0.5), drift.Bounds);
        Assert.Throws<ArgumentException>(() => new DriftField(sphere, 0.5, 0, 0));
    }

    [Fact]
    public void PlacementMapsBetweenFramesAndScalesDistance()
    {
        var sphere = new SphereField(new Vec3(3, 0, 0), 1);
        // From a frame at (1,0,0) with world axes to one at (0,5,0) whose x axis is world y,
        // scaled by 2: the centre's offset (2,0,0) becomes 4 along world y, giving (0,9,0), and
        // the radius becomes 2.
        var placed = FieldPlacement.Orient(sphere, new Vec3(1, 0, 0), new(1, 0, 0), new(0, 1, 0), new(0, 0, 1), new Vec3(0, 5, 0), new(0, 1, 0), new(-1, 0, 0), new(0, 0, 1), 2);
        // Distances scale too: (0,12,0), 3 from the centre, is 1 outside, and (−2,9,0) is on the
        // surface.
        Assert.Equal(-2, placed.Evaluate(new Vec3(0, 9, 0)), 12);
        Assert.Equal(1, placed.Evaluate(new Vec3(0, 12, 0)), 12);
        Assert.Equal(0, placed.Evaluate(new Vec3(-2, 9, 0)), 12);
        Assert.Equal(new Bounds3(new Vec3(-2, 7, -2), new Vec3(2, 11, 2)), placed.Bounds);
        // The source frame's z axis is world −x, so the centre (3,0,0) has local coordinates
        // (0,0,−3) and lands there under identity target axes.
        var tilted = FieldPlacement.Orient(sphere, Vec3.Zero, new(0, 0, 1), new(0, 1, 0), new(-1, 0, 0), Vec3.Zero, new(1, 0, 0), new(0, 1, 0), new(0, 0, 1));
        Assert.Equal(-1, tilted.Evaluate(new Vec3(0, 0, -3)), 12);
        Assert.Throws<ArgumentException>(() => new PlacedField(sphere, Vec3.Zero, Vec3.Zero, new(1, 0, 0), new(1, 0, 0), new(0, 0, 1)));
        Assert.Throws<ArgumentException>(() => new PlacedField(sphere, Vec3.Zero, Vec3.Zero, new(1, 0, 0), new(0, 1, 0), new(0, 0, 1), 0));
    }

    [Fact]
    public void EchoCopyIsMovedTurnedAndScaledByIndex()
    {
        var source = new SphereField(new Vec3(2, 0, 0), 0.5);
        // Copy 1 turns the sphere a quarter turn, lifts it one step of (0,0,1) and doubles its
        // radius: the centre moves from (2,0,0) to (0,2,1), radius 1.
        var first = EchoPlacement.Copy(source, 1, new Vec3(0, 0, 1), Vec3.Zero, Math.PI / 2, 2);
        Assert.Equal(-1, first.Evaluate(new Vec3(0, 2, 1)), 12);
        Assert.Equal(0, first.Evaluate(new Vec3(1, 2, 1)), 12);
        // Copy 3 turns three quarter turns about the pivot (1,0,0), taking the offset (1,0,0) to
        // (0,−1,0), and lifts three steps, so the centre lands at (1,−1,3).
        var third = EchoPlacement.Copy(source, 3, new Vec3(0, 0, 1), new Vec3(1, 0, 0), Math.PI / 2, 1);
        Assert.Equal(-0.5, third.Evaluate(new Vec3(1, -1, 3)), 12);
        // Copy 0 is the source unchanged whatever the step, turn and scale; index 128 and a scale
        // of 0 are refused.
        var still = EchoPlacement.Copy(source, 0, new Vec3(5, 5, 5), Vec3.Zero, 1, 3);
        Assert.Equal(-0.5, still.Evaluate(new Vec3(2, 0, 0)), 12);
        Assert.Equal(source.Bounds.Min.X, still.Bounds.Min.X, 12);
        Assert.Throws<ArgumentException>(() => EchoPlacement.Copy(source, 128, Vec3.Zero, Vec3.Zero, 0, 1));
        Assert.Throws<ArgumentException>(() => EchoPlacement.Copy(source, 1, Vec3.Zero, Vec3.Zero, 0, 0));
    }
}
