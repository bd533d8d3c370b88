using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;
/// <summary>Explicitly indexed copies.  Copy i is scaled by scale^i about its source box
/// centre, turned by angle*i about the pivot's Z axis and moved by step*i.</summary>
public static class EchoPlacement{
/// <summary>
/// Index is capped at 127 so scale^index and angle*index stay bounded; index 0 returns the source
/// in place.
/// </summary>
public static IField3d Copy(IField3d source,int index,Vec3 step,Vec3 pivot,double angle,double scale){
ArgumentNullException.ThrowIfNull(source);
if(index<0||index>=128||!step.IsFinite||!pivot.IsFinite||!double.IsFinite(angle)||!double.IsFinite(scale)||scale<=0)throw new ArgumentException("Echo requires a copy index 0–127, finite step/pivot/angle and positive scale.");
// Copy i rotates the box centre about the pivot by theta, then adds step*i; with angle 0.5 and
// index 3, theta is 1.5 radians.
var c=source.Bounds.Min+source.Bounds.Size*.5;var theta=angle*index;
var x=new Vec3(Math.Cos(theta),Math.Sin(theta),0);var y=new Vec3(-Math.Sin(theta),Math.Cos(theta),0);var z=new Vec3(0,0,1);
var rel=c-pivot;var o=pivot+x*rel.X+y*rel.Y+z*rel.Z+step*index;
// The centre c is both the scaling pivot and the point moved to o, so each copy scales about its
// own centre.
return new PlacedField(source,c,o,x,y,z,Math.Pow(scale,index));}
}
