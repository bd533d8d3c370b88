/*
 * Decides whether a triangle mesh is a closed, consistently wound 2-manifold and reports the first
 * rule that fails. A pass over the faces checks indices and geometry. The same pass counts edge
 * uses and records, for each vertex, the opposite edge of every face around it. A second pass
 * checks that those opposite edges form one single cycle per vertex.
 */
using Ghostfield.Core.Geometry;using System.Threading;
namespace Ghostfield.Core.Reconstruction;
public static class MeshValidation
{
    public static bool IsClosedManifold(TriangleMesh mesh,out string reason,CancellationToken cancellation=default)
    {
        reason="";if(mesh.Faces.Count==0){reason="Mesh is empty.";return false;}
        // The key is the sorted vertex pair. Orientation adds 1 for low-to-high traversal and -1
        // otherwise, so edge 3–7 used once as 3→7 and once as 7→3 ends at count 2, orientation 0.
        var edges=new Dictionary<(int,int),(int Count,int Orientation)>();
        var neighbors=new List<(int,int)>[mesh.Vertices.Count];for(int i=0;i<neighbors.Length;i++)neighbors[i]=[];
        int checks=0;
        // Check cancellation every 1024 faces rather than on every face.
        foreach(var face in mesh.Faces)
        {
            var (a,b,c)=face;if((checks++&1023)==0)cancellation.ThrowIfCancellationRequested();
            if(a<0||b<0||c<0||a>=neighbors.Length||b>=neighbors.Length||c>=neighbors.Length||a==b||b==c||a==c){reason="Invalid triangle indices.";return false;}
            var pa=mesh.Vertices[a];var pb=mesh.Vertices[b];var pc=mesh.Vertices[c];
            // The cross-product length is twice the triangle area; zero means collinear or
            // coincident corners.
            double area2=Vec3.Cross(pb-pa,pc-pa).Length;
            if(!pa.IsFinite||!pb.IsFinite||!pc.IsFinite||!double.IsFinite(area2)||area2==0){reason="Non-finite or collapsed triangle.";return false;}
            void Edge(int u,int v){var key=(Math.Min(u,v),Math.Max(u,v));edges.TryGetValue(key,out (int Count,int Orientation) e);edges[key]=(e.Count+1,e.Orientation+(u<v?1:-1));}
            Edge(a,b);Edge(b,c);Edge(c,a);neighbors[a].Add((b,c));neighbors[b].Add((c,a));neighbors[c].Add((a,b));
        }
        if(edges.Values.Any(e=>e.Count!=2||e.Orientation!=0)){reason="Open/non-manifold edge or inconsistent winding.";return false;}
        for(int v=0;v<neighbors.Length;v++)
        {
            if((v&1023)==0)cancellation.ThrowIfCancellationRequested();
            var link=new Dictionary<int,List<int>>();foreach(var (a,b) in neighbors[v]){if(!link.TryGetValue(a,out var n))link[a]=n=[];if(!link.TryGetValue(b,out var m))link[b]=m=[];n.Add(b);m.Add(a);}
            if(link.Count==0||link.Values.Any(n=>n.Count!=2)){reason="Unused or non-manifold vertex.";return false;}
            // Depth-first walk over the link. Two cones touching at one vertex give two cycles, so
            // fewer link vertices are reached.
            var seen=new HashSet<int>();var stack=new Stack<int>();stack.Push(link.Keys.First());while(stack.TryPop(out int current))if(seen.Add(current))foreach(int n in link[current])stack.Push(n);
            if(seen.Count!=link.Count){reason="Pinched non-manifold vertex. Increase Detail or use Marching Tetrahedra.";return false;}
        }
        return true;
    }
}
