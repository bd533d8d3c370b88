/*
 * Lets a field report a colour at each point when HasColor is true.
 */
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Appearance;

public interface IColoredField
{
    bool HasColor { get; }
    FieldColor ColorAt(Vec3 point);
}
