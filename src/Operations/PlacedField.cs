/*
 * Places a source field in world space. The constructor checks the frame and boxes the eight
 * transformed source corners. Evaluate and MaterialAt pull each world point back into source space
 * with the inverse mapping.
 */
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Appearance;

namespace Ghostfield.Core.Operations;
/// <summary>Source is scaled about pivot, rotated into the destination frame, then translated
/// to origin.</summary>
public sealed class PlacedField:AppearanceField{
 readonly Vec3 origin,x,y,z,pivot;readonly double scale;
 public override Bounds3 Bounds{get;}
 public PlacedField(IField3d source,Vec3 pivot,Vec3 origin,Vec3 x,Vec3 y,Vec3 z,double scale=1):base(source){
  // Axes must be unit length and mutually perpendicular within 1e-8, so Map can invert the
  // rotation with dot products instead of a general matrix inverse.
  if(!pivot.IsFinite||!origin.IsFinite||!double.IsFinite(scale)||scale<=0||!x.IsFinite||!y.IsFinite||!z.IsFinite||Math.Abs(x.Length-1)>1e-8||Math.Abs(y.Length-1)>1e-8||Math.Abs(z.Length-1)>1e-8||Math.Abs(Vec3.Dot(x,y))>1e-8||Math.Abs(Vec3.Dot(x,z))>1e-8||Math.Abs(Vec3.Dot(y,z))>1e-8)throw new ArgumentException("Placement needs an orthonormal frame and positive scale.");
  this.pivot=pivot;this.origin=origin;this.x=x;this.y=y;this.z=z;this.scale=scale;
  var corners=new List<Vec3>();var b=source.Bounds;
  foreach(var ex in new[]{b.Min.X,b.Max.X})foreach(var ey in new[]{b.Min.Y,b.Max.Y})foreach(var ez in new[]{b.Min.Z,b.Max.Z}){
   var sp=(new Vec3(ex,ey,ez)-pivot)*scale;corners.Add(origin+x*sp.X+y*sp.Y+z*sp.Z);
  }
  Bounds=new Bounds3(new Vec3(corners.Min(p=>p.X),corners.Min(p=>p.Y),corners.Min(p=>p.Z)),new Vec3(corners.Max(p=>p.X),corners.Max(p=>p.Y),corners.Max(p=>p.Z)));
  if(!Bounds.IsValid)throw new ArgumentException("Placement bounds exceed numeric range.");
 }
 Vec3 Map(Vec3 p){var r=(p-origin)*(1/scale);return pivot+new Vec3(Vec3.Dot(r,x),Vec3.Dot(r,y),Vec3.Dot(r,z));}
 /// <summary>
 /// Multiplying by scale restores world units. With scale 2, a unit sphere at the pivot and a point
 /// 4 along x, the source distance is 1 and the result is 2.
 /// </summary>
 public override double Evaluate(Vec3 p)=>Source.Evaluate(Map(p))*scale;
 public override FieldMaterial MaterialAt(Vec3 p)=>MaterialAppearance.At(Source,Map(p));
}
