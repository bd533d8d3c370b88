using Ghostfield.Core.Geometry;using Ghostfield.Core.Reconstruction;
namespace Ghostfield.Core.Fields;
/// <summary>Double-sided signed sheet generated from an imported triangle surface.</summary>
public sealed class SheetField:IField3d{private readonly ImprintField surface;
/// <summary>
/// Thickness is the full width; the surface is offset by half of it on each side.
/// </summary>
public double Thickness{get;}public int TriangleCount=>surface.TriangleCount;public Bounds3 Bounds{get;}
 /// <summary>Creates an empty template or a sheet from at most 200,000 triangles.</summary>
 public SheetField(TriangleMesh? mesh,double thickness){if(!double.IsFinite(thickness)||thickness<=0)throw new ArgumentException("Sheet thickness must be positive and finite.");if(mesh!=null&&mesh.Faces.Count>200_000)throw new ArgumentException("Sheet supports up to 200,000 triangles; simplify the source mesh.");surface=new ImprintField(mesh,false);Thickness=thickness;Bounds=surface.Bounds.Expand(thickness/2);if(!Bounds.IsValid)throw new ArgumentException("Sheet thickness or bounds exceed usable numeric range.");}
 /// <summary>
 /// Subtracting half the thickness turns the unsigned surface distance into a solid shell of the
 /// requested full width.
 /// </summary>
 public double Evaluate(Vec3 p)=>surface.Evaluate(p)-Thickness/2;
}
