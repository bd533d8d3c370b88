/*
 * Builds a red sphere and a blue rounded box joined into one smoothly blended solid, subtracts a
 * capsule through both, meshes the result with Marching Tetrahedra at detail 32 and writes the
 * first material map as a square PNG, returning 1 on a wrong argument count or a failed build.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Operations;
using Ghostfield.Core.Reconstruction;
using Ghostfield.Core.Rendering;

if (args.Length != 1) { Console.Error.WriteLine("Usage: Ghostfield.Example <output.png>"); return 1; }

// A red sphere and a blue rounded box joined smoothly, with a capsule bored through both.
var sphere = new PaintedField(new SphereField(new Vec3(-1.5, 0, 0), 2), new FieldColor(0.85, 0.15, 0.1));
var box = new PaintedField(new BoxField(new Vec3(1.5, 0, 0), new Vec3(3, 3, 3), 0.4), new FieldColor(0.1, 0.3, 0.9));
var hole = new CapsuleField(new Vec3(-5, 0, 0), new Vec3(5, 0, 0), 0.8);
var field = FieldAggregate.Create([sphere, box], [hole], joinBlend: 1);

var result = MeshBuild.Build(field, 32, MesherKind.MarchingTetrahedra, draft: false);
Console.WriteLine(result.Report);
// A null mesh means the build failed; the report printed above carries the reason.
if (result.Mesh is null) return 1;

var atlas = MaterialAtlas.Create(result.Mesh, field);
PngWriter.Write(args[0], atlas.Size, atlas.Size, atlas.Maps[0]);
Console.WriteLine($"Colour map: {args[0]} ({atlas.Size} × {atlas.Size})");
return 0;
