/*
 * Defines a solid sphere as a signed distance field: negative inside, zero on the surface and
 * positive outside.
 */
using Ghostfield.Core.Geometry;
namespace Ghostfield.Core.Fields;
/// <summary>Analytic solid sphere whose signed distance is zero on its radius.</summary>
public sealed class SphereField:IField3d { public Vec3 Center{get;} public double Radius{get;} public Bounds3 Bounds{get;}
 public SphereField(Vec3 center,double radius){if(!center.IsFinite||!double.IsFinite(radius)||radius<=0)throw new ArgumentException("Use a finite center and a positive, finite radius.");Center=center;Radius=radius;Bounds=new Bounds3(center,center).Expand(radius);if(!Bounds.IsValid)throw new ArgumentException("Sphere exceeds numeric precision or range.");}
 /// <summary>
 /// Distance from the center minus the radius; for example, with radius 2, a point 5 units from the
 /// center evaluates to 3.
 /// </summary>
 public double Evaluate(Vec3 point)=>(point-Center).Length-Radius;
}
