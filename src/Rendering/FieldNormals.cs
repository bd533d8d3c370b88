/*
 * Estimates a unit normal from the field's gradient by central differences, evaluating six points
 * at ±step on each axis. A non-finite or near-zero gradient returns the default vector.
 */
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
namespace Ghostfield.Core.Rendering;
public static class FieldNormals
{
    public static Vec3 At(IField3d field, Vec3 p, double step)
    {
        if (!double.IsFinite(step) || step <= 0) throw new ArgumentException("Normal step must be positive and finite.");
        var dx=new Vec3(step,0,0); var dy=new Vec3(0,step,0); var dz=new Vec3(0,0,step);
        var g=new Vec3(field.Evaluate(p+dx)-field.Evaluate(p-dx),field.Evaluate(p+dy)-field.Evaluate(p-dy),field.Evaluate(p+dz)-field.Evaluate(p-dz));
        double l=g.Length; return g.IsFinite&&double.IsFinite(l)&&l>1e-20?g*(1/l):default;
    }
}
