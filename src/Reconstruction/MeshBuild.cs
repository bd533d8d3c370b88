/*
 * Builds a validated mesh from a field. It samples a grid, extracts a surface with the chosen
 * mesher, checks that the surface is a closed manifold, optionally attaches per-vertex colors, and
 * returns a result with a text report. Argument errors and cancellation anywhere inside Run,
 * including during sampling, become result values instead of exceptions. A failing Surface Nets
 * mesh falls back to Marching Tetrahedra on the same grid, while a failing Marching Tetrahedra
 * mesh yields no mesh.
 */
using Ghostfield.Core.Appearance;using Ghostfield.Core.Fields;using Ghostfield.Core.Sampling;using System.Diagnostics;using System.Text;using System.Threading;
namespace Ghostfield.Core.Reconstruction;
public sealed record MeshBuildResult(TriangleMesh? Mesh,string Report,string? Error=null,bool Canceled=false);
public static class MeshBuild
{
    /// <summary>
    /// Sampling is passed as a delegate so that the detail check and the sampling itself run inside
    /// Run's try block.
    /// </summary>
    public static MeshBuildResult Build(IField3d field,int detail,MesherKind mesher,bool draft,CancellationToken cancellation=default)=>
        Run(()=>FieldSampler.Sample(field,EffectiveDetail(detail,draft),cancellation),mesher,draft,cancellation,field);
    /// <summary>Maps Detail to the sampling resolution; draft builds are capped.</summary>
    public static int EffectiveDetail(int detail,bool draft)
    {
        if(detail<8||detail>128)throw new ArgumentException("Detail must be between 8 and 128.");
        // For example, detail 40 becomes 24 in a draft, while 16 stays 16.
        if(!draft)return detail;
        // Draft builds use at most 24 cells along the longest axis.
        return Math.Min(detail,24);
    }
    public static MeshBuildResult Run(Func<SampleGrid> sample,MesherKind mesher,bool draft,CancellationToken cancellation=default,IField3d? appearance=null)
    {
        var time=Stopwatch.StartNew();
        try
        {
            cancellation.ThrowIfCancellationRequested();
            if(!Enum.IsDefined(mesher))throw new ArgumentException("Mesher must be 0 (Marching Tetrahedra) or 1 (Surface Nets).");
            var grid=sample();
            TriangleMesh mesh=mesher==MesherKind.SurfaceNets?SurfaceNets.Extract(grid,cancellation):MarchingTetrahedra.Extract(grid,cancellation);cancellation.ThrowIfCancellationRequested();
            string extra="";
            // A mesh with no faces skips validation and is returned with zero vertex and triangle
            // counts.
            if(mesh.Faces.Count>0&&!MeshValidation.IsClosedManifold(mesh,out string validation,cancellation))
            {
                // Never return a mesh that fails validation. If the Surface Nets output
                // fails, retry with Marching Tetrahedra on the same samples.
                if(mesher!=MesherKind.SurfaceNets)return new MeshBuildResult(null,validation,validation);
                extra="\nSurface Nets topology was ambiguous ("+validation+"); used Marching Tetrahedra on the same grid.";
                // Reuses the sampled grid, so the fallback costs extraction and validation but not
                // resampling.
                mesh=MarchingTetrahedra.Extract(grid,cancellation);
                if(!MeshValidation.IsClosedManifold(mesh,out validation,cancellation))return new MeshBuildResult(null,validation,validation);
            }
            if(appearance!=null&&FieldAppearance.HasColor(appearance))
            {
                // Sample colors only for the vertices of the validated mesh, so colors
                // stay index-aligned with vertices.
                for(int i=0;i<mesh.Vertices.Count;i++)
                {
                    // Fires at vertex 0, 1024, 2048 and so on.
                    if((i&1023)==0)cancellation.ThrowIfCancellationRequested();
                    var color=FieldAppearance.At(appearance,mesh.Vertices[i]);
                    // An invalid color throws, and the catch below turns that into an error result
                    // with no mesh.
                    if(!color.IsValid)throw new ArgumentException("Field produced an invalid color.");
                    mesh.Colors.Add(color);
                }
            }
            return new MeshBuildResult(mesh,(draft?"Draft":"Full")+$" • {mesher}\nCell size: {grid.Step:G6}\nGrid: {grid.Nx} × {grid.Ny} × {grid.Nz}\nSamples: {grid.Values.Length:N0}\nVertices: {mesh.Vertices.Count:N0}\nTriangles: {mesh.Faces.Count:N0}\nSampling + extraction + validation: {time.ElapsedMilliseconds} ms"+extra);
        }
        catch(OperationCanceledException){return new MeshBuildResult(null,"Canceled",null,true);}catch(ArgumentException e){return new MeshBuildResult(null,e.Message,e.Message);}
    }
}
