/*
 * Reads colour from any field: a field that does not implement IColoredField, or whose HasColor is
 * false, gives false from HasColor and neutral grey from At.
 */
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Appearance;

public static class FieldAppearance
{
    public static bool HasColor(IField3d field)
    {
        return field is IColoredField coloredField && coloredField.HasColor;
    }

    public static FieldColor At(IField3d field, Vec3 point)
    {
        return field is IColoredField coloredField && coloredField.HasColor ? coloredField.ColorAt(point) : FieldColor.Neutral;
    }
}
