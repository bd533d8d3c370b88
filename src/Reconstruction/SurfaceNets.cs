using Ghostfield.Core.Geometry;using Ghostfield.Core.Sampling;using System.Threading;
namespace Ghostfield.Core.Reconstruction;
public static class SurfaceNets
{
    public static TriangleMesh Extract(SampleGrid grid, CancellationToken cancellation = default)
    {
        var mesh=new TriangleMesh();
        // One vertex per sign-changing cell, keyed by the sample index of the cell's lowest corner.
        var cells=new Dictionary<int,int>();
        var corner=new int[8];
        for(int k=0;k<grid.Nz-1;k++)
        {
            cancellation.ThrowIfCancellationRequested();
            for(int j=0;j<grid.Ny-1;j++)for(int i=0;i<grid.Nx-1;i++)
            {
                // Corner c sits at offset (c&1, c>>1&1, c>>2&1). Zero counts as outside, matching
                // the sampler's clamp of near-zero values to positive.
                int inCount=0;for(int c=0;c<8;c++){corner[c]=grid.Index(i+(c&1),j+(c>>1&1),k+(c>>2&1));if(grid.Values[corner[c]]<0)inCount++;}
                if(inCount==0||inCount==8)continue;
                // The vertex is the mean of the linear zero crossings on the cell's twelve edges,
                // each edge joining a corner to the one that differs in a single offset bit.
                Vec3 sum=default;int crossings=0;
                for(int c=0;c<8;c++)for(int bit=1;bit<8;bit<<=1)
                {
                    if((c&bit)!=0)continue;int a=corner[c],b=corner[c|bit];double va=grid.Values[a],vb=grid.Values[b];
                    if(va<0==vb<0)continue;sum+=grid.Point(a)+(grid.Point(b)-grid.Point(a))*(va/(va-vb));crossings++;
                }
                cells.Add(corner[0],mesh.Vertices.Count);mesh.Vertices.Add(sum*(1.0/crossings));
            }
        }
        // Each sign-changing grid edge joins the four cells around it into a quad. u and v follow
        // the edge axis in cyclic order, so the cells at offsets -u-v, -v, 0, -u turn anticlockwise
        // about the axis and the quad faces along it; it is flipped when the far sample is inside.
        int[] step={1,grid.Nx,grid.Nx*grid.Ny},size={grid.Nx,grid.Ny,grid.Nz},at=new int[3];
        for(int k=0;k<grid.Nz;k++)
        {
            cancellation.ThrowIfCancellationRequested();
            for(int j=0;j<grid.Ny;j++)for(int i=0;i<grid.Nx;i++)
            {
                at[0]=i;at[1]=j;at[2]=k;int s=grid.Index(i,j,k);
                for(int axis=0;axis<3;axis++)
                {
                    int u=(axis+1)%3,v=(axis+2)%3;
                    if(at[axis]>=size[axis]-1||at[u]<1||at[v]<1||at[u]>=size[u]-1||at[v]>=size[v]-1)continue;
                    bool lowInside=grid.Values[s]<0;if(lowInside==grid.Values[s+step[axis]]<0)continue;
                    int a=cells[s-step[u]-step[v]],b=cells[s-step[v]],c=cells[s],d=cells[s-step[u]];
                    if(lowInside){mesh.Faces.Add((a,b,c));mesh.Faces.Add((a,c,d));}else{mesh.Faces.Add((a,c,b));mesh.Faces.Add((a,d,c));}
                }
            }
        }
        return mesh;
    }
}
