/*
 * Attaches a surface material to a field: a colour plus roughness, metallic and opacity, each
 * finite and between 0 and 1. MaterialAppearance.At uses a field's own material when it has one
 * and otherwise builds one from the field's colour. MaterialField wraps a source field, passes its
 * values and bounds through unchanged, and reports one fixed material and colour at every point.
 */
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Appearance;

public readonly record struct FieldMaterial(FieldColor Color, double Roughness = 0.5, double Metallic = 0.0, double Opacity = 1.0)
{
    public bool IsValid => Color.IsValid && Unit(Roughness) && Unit(Metallic) && Unit(Opacity);
    private static bool Unit(double x) => double.IsFinite(x) && x >= 0 && x <= 1;
    public static FieldMaterial Mix(FieldMaterial a, FieldMaterial b, double w) => new(FieldColor.Mix(a.Color,b.Color,w), a.Roughness*w+b.Roughness*(1-w), a.Metallic*w+b.Metallic*(1-w), a.Opacity*w+b.Opacity*(1-w));
}

public interface IMaterialField { FieldMaterial MaterialAt(Vec3 point); }

public static class MaterialAppearance
{
    /// <summary>
    /// The fallback uses the field's colour, or neutral grey if it has none, with roughness 0.5,
    /// metallic 0 and opacity 1, which match the record's defaults.
    /// </summary>
    public static FieldMaterial At(IField3d field, Vec3 point) => field is IMaterialField material ? material.MaterialAt(point) : new(FieldAppearance.At(field,point), 0.5, 0, 1);
}

public sealed class MaterialField : IField3d, IColoredField, IMaterialField
{
    public IField3d Source { get; }
    public FieldMaterial Material { get; }
    public Bounds3 Bounds => Source.Bounds;
    public bool HasColor => true;
    public MaterialField(IField3d source, FieldMaterial material)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (!material.IsValid) throw new ArgumentException("Material channels must be finite and between 0 and 1.");
        Source = source; Material = material;
    }
    public double Evaluate(Vec3 point) => Source.Evaluate(point);
    public FieldColor ColorAt(Vec3 point) => Material.Color;
    public FieldMaterial MaterialAt(Vec3 point) => Material;
}
