/*
 * Wraps a field with one fixed colour and leaves its values and bounds to the source; the colour
 * is checked once, at construction.
 */
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Appearance;

public sealed class PaintedField : IField3d, IColoredField, IMaterialField
{
    public IField3d Source { get; }
    public FieldColor Color { get; }
    public bool HasColor => true;
    public Bounds3 Bounds => Source.Bounds;

    public PaintedField(IField3d source, FieldColor color)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (!color.IsValid) throw new ArgumentException("Color channels must be finite and between zero and one.");
        Source = source;
        Color = color;
    }

    public double Evaluate(Vec3 point) => Source.Evaluate(point);
    public FieldColor ColorAt(Vec3 point) => Color;
    public FieldMaterial MaterialAt(Vec3 point)
    {
        // Keeps the source's roughness, metallic and opacity, or the defaults if the source has no
        // material, and replaces only the colour.
        return MaterialAppearance.At(Source, point) with { Color = Color };
    }
}
