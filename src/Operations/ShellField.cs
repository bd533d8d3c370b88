/*
 * AppearanceField is the shared base for wrappers around one source, and by default passes bounds,
 * colour and material straight through. ShellField uses it to keep only a wall of the given
 * thickness just inside the source surface. It can also hand back the outer and inner surfaces as
 * a separate pair.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;
public abstract class AppearanceField:IField3d,IColoredField,IMaterialField{
protected readonly IField3d Source;

protected AppearanceField(IField3d source)=>Source=source??throw new ArgumentNullException(nameof(source));
public abstract double Evaluate(Vec3 p);
public virtual Bounds3 Bounds=>Source.Bounds;
public virtual bool HasColor=>FieldAppearance.HasColor(Source);
public virtual FieldMaterial MaterialAt(Vec3 p)=>MaterialAppearance.At(Source,p);
public FieldColor ColorAt(Vec3 p)=>MaterialAt(p).Color;
}
/// <summary>Hollow wall between the source surface and an inner offset surface.</summary>
public sealed class ShellField:AppearanceField{
public double Thickness{get;}
public IField3d Outer=>Source;

public IField3d Inner{get;}
public IReadOnlyList<IField3d> OutputFields(bool separate)=>separate?new[]{Outer,Inner}:new[]{this};
public ShellField(IField3d source,double thickness):base(source){
 if(!double.IsFinite(thickness)||thickness<=0)throw new ArgumentException("Thickness must be positive and finite.");
 Thickness=thickness;
 Inner=new InnerField(source,thickness);
}
/// <summary>
/// With thickness 1, outer -0.4 gives -0.4, which is in the wall, and outer -1.5 gives 0.5, which
/// is in the hollow.
/// </summary>
public override double Evaluate(Vec3 p){var outer=Source.Evaluate(p);return Math.Max(outer,-outer-Thickness);}
sealed class InnerField:AppearanceField{readonly double thickness;
 public InnerField(IField3d source,double thickness):base(source)=>this.thickness=thickness;
 /// <summary>
 /// Adding thickness moves the surface inward to where the outer distance equals -thickness.
 /// </summary>
 public override double Evaluate(Vec3 p)=>Source.Evaluate(p)+thickness;}
}
