/*
 * Two appearance-only wrappers leave the source distance untouched and override material.
 * HauntField blends in the influence field's material near and inside the influence surface.
 * FadeField blends in a target's material along the line from Start to End. Both always report
 * colour.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Operations;
/// <summary>Influence-local colour override.  The base SDF is unchanged.</summary>
public sealed class HauntField:AppearanceField{
 readonly IField3d influence;readonly double feather,strength;public override bool HasColor=>true;
 public HauntField(IField3d source,IField3d influence,double feather,double strength):base(source){
  this.influence=influence??throw new ArgumentNullException(nameof(influence));
  if(!double.IsFinite(feather)||feather<0||!double.IsFinite(strength)||strength<0||strength>1)throw new ArgumentException("Feather must be nonnegative and strength 0–1.");
  this.feather=feather;this.strength=strength;
 }
 public override double Evaluate(Vec3 p)=>Source.Evaluate(p);
 /// <summary>
 /// t is 0.5 on the influence surface, 1 at d=-feather/2 and 0 at d=feather/2, then smoothstepped
 /// and scaled by strength. With feather 2, d=-0.5 and strength 0.5, t goes .75, then .84375, then
 /// .421875.
 /// </summary>
 public override FieldMaterial MaterialAt(Vec3 p){var d=influence.Evaluate(p);var t=feather==0?(d<=0?1:0):Math.Clamp(.5-d/feather,0,1);t=t*t*(3-2*t)*strength;return FieldMaterial.Mix(MaterialAppearance.At(influence,p),base.MaterialAt(p),t);}
}
/// <summary>Appearance fade between the target and the source along a Start→End axis.
/// The base SDF is unchanged.</summary>
public sealed class FadeField:AppearanceField{
 readonly IField3d target;readonly Vec3 start,delta;readonly double lengthSquared;readonly bool smooth;public override bool HasColor=>true;
 public FadeField(IField3d source,IField3d target,Vec3 start,Vec3 end,bool smooth):base(source){
  this.target=target??throw new ArgumentNullException(nameof(target));this.start=start;delta=end-start;lengthSquared=Vec3.Dot(delta,delta);
  this.smooth=smooth;if(!start.IsFinite||!end.IsFinite||!double.IsFinite(lengthSquared)||lengthSquared<=0)throw new ArgumentException("Fade needs distinct finite Start and End points.");
 }
 public override double Evaluate(Vec3 p)=>Source.Evaluate(p);
 /// <summary>
 /// t is the clamped projection of p onto the Start→End axis. With Start (0,0,0), End (10,0,0) and
 /// p (2.5,5,0), t is 0.25, or 0.15625 when smooth.
 /// </summary>
 public override FieldMaterial MaterialAt(Vec3 p){var t=Math.Clamp(Vec3.Dot(p-start,delta)/lengthSquared,0,1);if(smooth)t=t*t*(3-2*t);return FieldMaterial.Mix(MaterialAppearance.At(target,p),base.MaterialAt(p),t);}
}
