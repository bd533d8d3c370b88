/*
 * Warps a source field by offsetting each sample point with a sine wave of another coordinate: X
 * shifts with Y, Y with Z, and Z with X. Distance and material are then read from the source at
 * the shifted point.
 */
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Appearance;

namespace Ghostfield.Core.Operations;
public sealed class DriftField:AppearanceField{
 readonly double amplitude,frequency,phase;
 public DriftField(IField3d source,double amplitude,double wavelength,double phase):base(source){
  if(!double.IsFinite(amplitude)||amplitude<0||!double.IsFinite(wavelength)||wavelength<=0||!double.IsFinite(phase))throw new ArgumentException("Use nonnegative amplitude, positive wavelength and finite phase.");
  this.amplitude=amplitude;frequency=2*Math.PI/wavelength;this.phase=phase;if(!double.IsFinite(frequency)||!Bounds.IsValid)throw new ArgumentException("Drift exceeds numeric range.");
 }
 /// <summary>
 /// Each offset component is at most amplitude in size, so expanding by amplitude covers every
 /// shifted point.
 /// </summary>
 public override Bounds3 Bounds=>Source.Bounds.Expand(amplitude);
 Vec3 Map(Vec3 p)=>p+new Vec3(Math.Sin(p.Y*frequency+phase),Math.Sin(p.Z*frequency+phase),Math.Sin(p.X*frequency+phase))*amplitude;
 public override double Evaluate(Vec3 p)=>Source.Evaluate(Map(p));
 public override FieldMaterial MaterialAt(Vec3 p)=>MaterialAppearance.At(Source,Map(p));
}
