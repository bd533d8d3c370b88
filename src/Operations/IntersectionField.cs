/*
 * Intersects two fields with a smooth maximum of their distances and keeps A's bounds. Materials
 * are picked from whichever field dominates the distance, optionally ramped. OffsetField, in the
 * same file, moves a field's surface outward by Distance, or inward when Distance is negative.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;
/// <summary>Constructive intersection.  Blend is non-negative in world units and adds
/// Blend/4 at A=B.</summary>
public sealed class IntersectionField:IField3d,IColoredField,IMaterialField{
public IField3d A{get;}
public IField3d B{get;}
public double Blend{get;}

public double MaterialBlend{get;}
public bool MixMaterials{get;}
public bool SmoothTransition{get;}
public Bounds3 Bounds=>A.Bounds;
public bool HasColor=>FieldAppearance.HasColor(A)||FieldAppearance.HasColor(B);
public IntersectionField(IField3d a,IField3d b,double blend=0,bool mixMaterials=true,double materialBlend=-1,bool smoothTransition=false){
 ArgumentNullException.ThrowIfNull(a);ArgumentNullException.ThrowIfNull(b);
 if(!double.IsFinite(blend)||blend<0)throw new ArgumentException("Blend must be finite and non-negative.");
 if(!double.IsFinite(materialBlend)||(materialBlend<0&&materialBlend!=-1))throw new ArgumentException("Material blend must be -1 (follow shape) or non-negative.");
 // A negative material blend, where only -1 passes the check, makes the material ramp follow the
 // shape blend.
 A=a;B=b;Blend=blend;MixMaterials=mixMaterials;MaterialBlend=materialBlend<0?blend:materialBlend;SmoothTransition=smoothTransition;
}
public double Evaluate(Vec3 p)
{
 double a=A.Evaluate(p),b=B.Evaluate(p);
 if(Blend==0)return Math.Max(a,b);
 double h=Math.Max(Blend-Math.Abs(a-b),0)/Blend;
 return Math.Max(a,b)+Blend*h*h/4;
}

public FieldMaterial MaterialAt(Vec3 p){
 var a=A.Evaluate(p);var b=B.Evaluate(p);
 // With mixing off or a zero ramp, t is 1 where a>=b. Otherwise MaterialBlend 4 and a-b=-2 give
 // t=.25, which smoothstep turns into .15625.
 double t=MaterialBlend==0||!MixMaterials?(a>=b?1:0):Math.Clamp(.5+.5*(a-b)/MaterialBlend,0,1);
 if(SmoothTransition)t=t*t*(3-2*t);
 return FieldMaterial.Mix(MaterialAppearance.At(A,p),MaterialAppearance.At(B,p),t);
}
public FieldColor ColorAt(Vec3 p)=>MaterialAt(p).Color;
}
public sealed class OffsetField:AppearanceField{
public double Distance{get;}
public override Bounds3 Bounds{get;}
public OffsetField(IField3d source,double distance):base(source){
 if(!double.IsFinite(distance))throw new ArgumentException("Distance must be finite.");
 Distance=distance;
 // Bounds grow only for positive offsets. A negative offset keeps the source bounds, since the
 // shrunken shape lies inside the source's own region.
 Bounds=source.Bounds.Expand(Math.Max(0,distance));
 if(!Bounds.IsValid)throw new ArgumentException("Offset bounds exceed numeric range.");
}
public override double Evaluate(Vec3 p)=>Source.Evaluate(p)-Distance;
}
