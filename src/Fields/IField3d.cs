/*
 * Defines a scalar field that is sampled at 3D points and has bounds.
 */
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Fields;

public interface IField3d
{
    double Evaluate(Vec3 point);
    Bounds3 Bounds { get; }
}
