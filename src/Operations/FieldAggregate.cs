/*
 * Builds one field from an Add list and an optional Subtract list. Add inputs are folded into a
 * chain of smooth unions, and Subtract inputs into a union with zero blend. The cutter is then
 * differenced from the combined shape. Both lists are read and checked before any node is built.
 */
using Ghostfield.Core.Fields;

namespace Ghostfield.Core.Operations;
/// <summary>Safe Add/Subtract aggregator.  A single field is returned unchanged; multiple Add
/// fields are unioned; non-empty Subtract is unioned and differenced from Add.</summary>
public static class FieldAggregate{
public const int MaximumInputs=128;
public static IField3d Create(IEnumerable<IField3d> add,IEnumerable<IField3d>? subtract=null,double joinBlend=2,double cutBlend=0,bool mixAppearance=true,bool cutterAppearance=false,double materialBlend=-1,bool smoothTransition=false){
if(!double.IsFinite(joinBlend)||joinBlend<0||!double.IsFinite(cutBlend)||cutBlend<0)throw new ArgumentException("Join Blend and Cut Blend must be finite and non-negative.");
if(!double.IsFinite(materialBlend)||(materialBlend<0&&materialBlend!=-1))throw new ArgumentException("Material blend must be -1 or non-negative.");
var a=Read(add,"Add");var s=subtract is null?Array.Empty<IField3d>():Read(subtract,"Subtract");
if(a.Length==0)throw new ArgumentException("Add needs at least one field.");
var geometry=a[0];
// This is a left fold: three inputs give Union(Union(a0,a1),a2), and every union shares joinBlend
// and the material settings.
for(int i=1;i<a.Length;i++)geometry=new SmoothUnionField(geometry,a[i],joinBlend,mixAppearance,materialBlend,smoothTransition);
if(s.Length==0)return geometry;
IField3d cutter=s[0];for(int i=1;i<s.Length;i++)cutter=new SmoothUnionField(cutter,s[i],0,mixAppearance,-1,false);
return new DifferenceField(geometry,cutter,cutBlend,cutterAppearance);
}
static IField3d[] Read(IEnumerable<IField3d> fields,string name){
// Taking one more than the limit detects an oversized input without enumerating all of it.
ArgumentNullException.ThrowIfNull(fields);var result=fields.Take(MaximumInputs+1).ToArray();
if(result.Length>MaximumInputs)throw new ArgumentException($"{name} supports at most {MaximumInputs} fields per branch.");
for(int i=0;i<result.Length;i++)if(result[i]is null||!result[i].Bounds.IsValid)throw new ArgumentException($"{name} field {i+1} is invalid. Remove nulls or repair the upstream component.");
return result;}
}
