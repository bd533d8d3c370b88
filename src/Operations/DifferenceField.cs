/*
 * Subtracts field B from field A by taking the larger of A's distance and B's negated distance,
 * with an optional rounded blend band. It keeps A's bounds because the result is never below A's
 * distance, so it cannot reach outside A. Materials come from A alone unless CutterColor is set;
 * in that case A and B are mixed by the same comparison that picks the distance.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;
public sealed class DifferenceField:IField3d,IColoredField,IMaterialField{
public IField3d A{get;}
public IField3d B{get;}
public double Blend{get;}
public Bounds3 Bounds=>A.Bounds;
public DifferenceField(IField3d a,IField3d b,double blend=0,bool cutterColor=false){ArgumentNullException.ThrowIfNull(a);ArgumentNullException.ThrowIfNull(b);
if(!double.IsFinite(blend)||blend<0)throw new ArgumentException("Blend must be finite and non-negative.");A=a;B=b;Blend=blend;CutterColor=cutterColor;
HasColor=FieldAppearance.HasColor(a)||(cutterColor&&FieldAppearance.HasColor(b));}
public bool CutterColor{get;}
public bool HasColor{get;}
public FieldColor ColorAt(Vec3 point)=>MaterialAt(point).Color;
public FieldMaterial MaterialAt(Vec3 point){
   if(!CutterColor)return MaterialAppearance.At(A,point);
   var a=A.Evaluate(point);var b=-B.Evaluate(point);
   // With Blend 2 and a-b=1, t is .75. With no blend, t jumps from 0 to 1 where a reaches the
   // negated cutter distance.
   var t=Blend==0?(a>=b?1d:0d):Math.Clamp(.5+.5*(a-b)/Blend,0,1);
   return FieldMaterial.Mix(MaterialAppearance.At(A,point),MaterialAppearance.At(B,point),t);}
public double Evaluate(Vec3 point){var a=A.Evaluate(point);var b=-B.Evaluate(point);
if(Blend==0)return Math.Max(a,b);var h=Math.Max(Blend-Math.Abs(a-b),0)/Blend;return Math.Max(a,b)+Blend*h*h/4;}
}
