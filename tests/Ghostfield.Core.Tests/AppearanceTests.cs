/*
 * Checks how colour and material travel through a field tree: the defaults on unpainted fields,
 * paint laid over a material, survival through blends, placement and offsets, local overrides by
 * haunt and fade fields, and refusal of out-of-range values.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Operations;

namespace Ghostfield.Core.Tests;

public class AppearanceTests
{
    static readonly FieldColor Red = new(1, 0, 0), Blue = new(0, 0, 1);

    [Fact]
    public void PaintAndMaterialSurviveBlendsAndDefaultsApply()
    {
        var sphere = new SphereField(Vec3.Zero, 2);
        Assert.False(FieldAppearance.HasColor(sphere));
        Assert.Equal(FieldColor.Neutral, FieldAppearance.At(sphere, Vec3.Zero));
        Assert.Equal(new FieldMaterial(FieldColor.Neutral, 0.5, 0, 1), MaterialAppearance.At(sphere, Vec3.Zero));

        var metal = new MaterialField(sphere, new FieldMaterial(Blue, 0.2, 1, 0.6));
        var painted = new PaintedField(metal, Red);
        // Paint on top replaces only the colour and keeps the other three material values, and
        // neither wrapper changes the distance or the bounds.
        Assert.Equal(new FieldMaterial(Red, 0.2, 1, 0.6), MaterialAppearance.At(painted, Vec3.Zero));
        Assert.Equal(-2, painted.Evaluate(Vec3.Zero));
        Assert.Equal(sphere.Bounds, painted.Bounds);

        var joined = new SmoothUnionField(painted, new BoxField(new Vec3(6, 0, 0), new Vec3(2, 2, 2)), 1);
        // The placement moves the whole union up by 10, so the painted sphere's centre lands at
        // (0,10,0) and the unpainted box's centre at (6,10,0).
        var moved = new OffsetField(new PlacedField(joined, Vec3.Zero, new Vec3(0, 10, 0), new(1, 0, 0), new(0, 1, 0), new(0, 0, 1)), 0.1);
        Assert.True(FieldAppearance.HasColor(moved));
        Assert.Equal(Red, FieldAppearance.At(moved, new Vec3(0, 10, 0)));
        Assert.Equal(FieldColor.Neutral, FieldAppearance.At(moved, new Vec3(6, 10, 0)));
        Assert.Equal(0.2, MaterialAppearance.At(moved, new Vec3(0, 10, 0)).Roughness);

        Assert.Throws<ArgumentException>(() => new PaintedField(sphere, new FieldColor(1.2, 0, 0)));
        Assert.Throws<ArgumentException>(() => new MaterialField(sphere, new FieldMaterial(Red, Opacity: -0.1)));
    }

    [Fact]
    public void HauntAndFadeOverrideColourLocally()
    {
        var body = new PaintedField(new SphereField(Vec3.Zero, 3), Red);
        var ghost = new PaintedField(new SphereField(new Vec3(3, 0, 0), 1), Blue);
        var haunt = new HauntField(body, ghost, 0, 1);
        Assert.Equal(Blue, haunt.ColorAt(new Vec3(3, 0, 0)));
        Assert.Equal(Red, haunt.ColorAt(new Vec3(-3, 0, 0)));
        Assert.Equal(body.Evaluate(new Vec3(3, 0, 0)), haunt.Evaluate(new Vec3(3, 0, 0)));
        // Widening the edge to 2 makes (2,0,0), on the ghost's surface, an even mix; a strength of
        // 0.5 gives the same mix at the ghost's centre, and strengths above 1 are refused.
        Assert.Equal(new FieldColor(0.5, 0, 0.5), new HauntField(body, ghost, 2, 1).ColorAt(new Vec3(2, 0, 0)));
        Assert.Equal(new FieldColor(0.5, 0, 0.5), new HauntField(body, ghost, 0, 0.5).ColorAt(new Vec3(3, 0, 0)));
        Assert.True(new HauntField(new SphereField(Vec3.Zero, 3), ghost, 0, 1).HasColor);
        Assert.Throws<ArgumentException>(() => new HauntField(body, ghost, 0, 1.5));

        var fade = new FadeField(body, ghost, Vec3.Zero, new Vec3(10, 0, 0), false);
        Assert.Equal(Red, fade.ColorAt(new Vec3(-1, 0, 0)));
        // The fade runs from the origin to (10,0,0) and ignores the sideways y, so x = 2.5 is a
        // quarter of the way along: 0.75 red and 0.25 blue.
        Assert.Equal(new FieldColor(0.75, 0, 0.25), fade.ColorAt(new Vec3(2.5, 4, 0)));
        Assert.Equal(Blue, fade.ColorAt(new Vec3(12, 0, 0)));
        // The smooth fade reshapes that quarter as 3t² − 2t³ = 0.15625.
        Assert.Equal(0.15625, new FadeField(body, ghost, Vec3.Zero, new Vec3(10, 0, 0), true).ColorAt(new Vec3(2.5, 0, 0)).B, 12);
        Assert.Throws<ArgumentException>(() => new FadeField(body, ghost, Vec3.Zero, Vec3.Zero, false));
    }
}
