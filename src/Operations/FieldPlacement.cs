using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;
/// <summary>
/// The inner placement multiplies by the transposed From axes, undoing the From frame into world
/// axes before the To frame is applied.
/// </summary>
public static class FieldPlacement{
/// <summary>Orient maps the source from the From frame into the To frame.</summary>
public static IField3d Orient(IField3d source,Vec3 fromOrigin,Vec3 fromX,Vec3 fromY,Vec3 fromZ,
   Vec3 toOrigin,Vec3 toX,Vec3 toY,Vec3 toZ,double scale=1)=>
 new PlacedField(new PlacedField(source,fromOrigin,Vec3.Zero,new Vec3(fromX.X,fromY.X,fromZ.X),
   new Vec3(fromX.Y,fromY.Y,fromZ.Y),new Vec3(fromX.Z,fromY.Z,fromZ.Z)),Vec3.Zero,toOrigin,toX,toY,toZ,scale);
}
