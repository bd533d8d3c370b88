/*
 * Turns a sampled scalar grid into a triangle mesh of the zero level set, with negative samples
 * counted as inside. Each grid cell is cut into six tetrahedra. Every tetrahedron with both inside
 * and outside corners emits one or two triangles whose vertices lie on its sign-changing edges.
 * Edge vertices are cached by grid-index pair so neighbouring tetrahedra share them, and each
 * triangle is wound to face from inside toward outside.
 */
using Ghostfield.Core.Appearance;using Ghostfield.Core.Geometry;using Ghostfield.Core.Sampling;using System.Threading;
namespace Ghostfield.Core.Reconstruction;
public sealed class TriangleMesh{public List<Vec3> Vertices{get;}=[];public List<(int A,int B,int C)> Faces{get;}=[];public List<FieldColor> Colors{get;}=[];}
public static class MarchingTetrahedra
{
    public static TriangleMesh Extract(SampleGrid grid, CancellationToken cancellation = default)
    {
        var mesh=new TriangleMesh();
        var edges=new Dictionary<(int,int),int>();
        // Sorting the pair makes (a,b) and (b,a) hit one cache entry. The crossing is linear: with
        // va=-1 and vb=3, q=-1/(-1-3)=0.25, a quarter of the way from a to b. Each caller pairs an
        // inside corner with an outside one, so the signs differ and va-vb is never zero.
        int Vertex(int a,int b){if(a>b){int t=b;b=a;a=t;}if(edges.TryGetValue((a,b),out int existing))return existing;double va=grid.Values[a],vb=grid.Values[b],q=va/(va-vb);var p=grid.Point(a)+(grid.Point(b)-grid.Point(a))*q;int index=mesh.Vertices.Count;mesh.Vertices.Add(p);edges.Add((a,b),index);return index;}
        // Swaps b and c when the triangle's normal points against direction.
        void Face(int a,int b,int c,Vec3 direction){if(Vec3.Dot(Vec3.Cross(mesh.Vertices[b]-mesh.Vertices[a],mesh.Vertices[c]-mesh.Vertices[a]),direction)<0)(b,c)=(c,b);mesh.Faces.Add((a,b,c));}
        // Coordinate-based Kuhn/Freudenthal split. The six tetrahedra are the six
        // orderings of sorted local cube coordinates, and therefore agree exactly on
        // shared cube faces/diagonals.
        int[][] tetrahedra={[0,1,2,6],[0,2,3,6],[0,3,7,6],[0,7,4,6],[0,4,5,6],[0,5,1,6]};
        var cube=new int[8];var inside=new int[4];var outside=new int[4];
        for(int k=0;k<grid.Nz-1;k++)
        {
            cancellation.ThrowIfCancellationRequested();
            for(int j=0;j<grid.Ny-1;j++)for(int i=0;i<grid.Nx-1;i++)
            {
                cube[0]=grid.Index(i,j,k);cube[1]=grid.Index(i+1,j,k);cube[2]=grid.Index(i+1,j+1,k);cube[3]=grid.Index(i,j+1,k);
                cube[4]=grid.Index(i,j,k+1);cube[5]=grid.Index(i+1,j,k+1);cube[6]=grid.Index(i+1,j+1,k+1);cube[7]=grid.Index(i,j+1,k+1);
                foreach(var tet in tetrahedra)
                {
                    int inCount=0,outCount=0;
                    foreach(int v in tet){int index=cube[v];if(grid.Values[index]<0)inside[inCount++]=index;else outside[outCount++]=index;}
                    if(inCount==0||outCount==0)continue;
                    // Direction runs from the mean of the inside corners to the mean of the
                    // outside corners, so it points outward.
                    Vec3 direction=default;for(int n=0;n<outCount;n++)direction+=grid.Point(outside[n])*(1.0/outCount);for(int n=0;n<inCount;n++)direction-=grid.Point(inside[n])*(1.0/inCount);
                    // 1+3 is always one triangle; 2+2 is a quad split into two
                    // triangles along the same diagonal.
                    if(inCount==1)Face(Vertex(inside[0],outside[0]),Vertex(inside[0],outside[1]),Vertex(inside[0],outside[2]),direction);
                    else if(outCount==1)Face(Vertex(outside[0],inside[0]),Vertex(outside[0],inside[1]),Vertex(outside[0],inside[2]),direction);
                    else
                    {
                        int a=Vertex(inside[0],outside[0]),b=Vertex(inside[0],outside[1]),c=Vertex(inside[1],outside[1]),d=Vertex(inside[1],outside[0]);
                        Face(a,b,c,direction);Face(a,c,d,direction);
                    }
                }
            }
        }
        return mesh;
    }
}
