/*
 * Bakes field materials into a square texture atlas for a mesh. Each face gets its own tile in
 * row-major order and three UV entries in Vertices, so faces share no UVs. Every tile pixel
 * samples the material at a point on its triangle and fills four RGB maps: color, then roughness,
 * metallic and opacity as grey.
 */
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Reconstruction;
using System.Threading;
namespace Ghostfield.Core.Rendering;
public sealed class MaterialAtlas
{
    public int Size{get;private init;} public List<(int,double,double)> Vertices{get;}=[]; public byte[][] Maps{get;private init;}=Array.Empty<byte[]>();
    public static MaterialAtlas Create(TriangleMesh mesh, IField3d field, CancellationToken token = default, int tileSize = 8)
    {
        if(tileSize<8||tileSize>32)throw new ArgumentException("Texture quality must be 8–32 pixels per triangle tile.");
        if(mesh.Faces.Count==0)throw new ArgumentException("No triangles to texture.");
        // Tiles per row is the square root of the face count rounded up. For example, 10 faces
        // give 4 per row, so tileSize 8 makes a 32-pixel atlas.
        int perRow=(int)Math.Ceiling(Math.Sqrt(mesh.Faces.Count)),size=checked(perRow*tileSize);
        if(size>4096)throw new ArgumentException("Texture atlas exceeds 4096 pixels. Lower Texture Quality or Mesh Detail.");
        var atlas=new MaterialAtlas{Size=size,Maps=Enumerable.Range(0,4).Select(_=>new byte[checked(size*size*3)]).ToArray()};
        void Write(int map,double r,double g,double b,int offset){atlas.Maps[map][offset]=(byte)Math.Round(r*255);atlas.Maps[map][offset+1]=(byte)Math.Round(g*255);atlas.Maps[map][offset+2]=(byte)Math.Round(b*255);}
        for(int f=0;f<mesh.Faces.Count;f++){
            token.ThrowIfCancellationRequested();
            var (a,b,c)=mesh.Faces[f];int x0=f%perRow*tileSize,y0=f/perRow*tileSize;
            double edge=tileSize-5;
            // V is one minus the pixel-row fraction, so pixel row 0 maps to v=1.
            atlas.Vertices.Add((a,(x0+2.5)/size,1-(y0+2.5)/size));
            atlas.Vertices.Add((b,(x0+tileSize-2.5)/size,1-(y0+2.5)/size));
            atlas.Vertices.Add((c,(x0+2.5)/size,1-(y0+tileSize-2.5)/size));
            for(int y=0;y<tileSize;y++)for(int x=0;x<tileSize;x++){
                // Pixel x=2 gives 0 and x=tileSize-3 gives 1, which matches the UV corners at
                // those pixels' centres (2.5 and tileSize-2.5). The outer two pixels on each side
                // clamp to edge values; with tileSize 8, edge is 3.
                double bary1=Math.Clamp((x-2)/edge,0,1),bary2=Math.Clamp((y-2)/edge,0,1);
                // Pixels past the diagonal are scaled back onto the triangle's far edge.
                if(bary1+bary2>1){double s=bary1+bary2;bary1/=s;bary2/=s;}
                var point=mesh.Vertices[a]*(1-bary1-bary2)+mesh.Vertices[b]*bary1+mesh.Vertices[c]*bary2;
                var material=MaterialAppearance.At(field,point);
                if(!material.IsValid)throw new ArgumentException("Invalid material sample.");
                int offset=((y0+y)*size+x0+x)*3;
                Write(0,material.Color.R,material.Color.G,material.Color.B,offset);Write(1,material.Roughness,material.Roughness,material.Roughness,offset);Write(2,material.Metallic,material.Metallic,material.Metallic,offset);Write(3,material.Opacity,material.Opacity,material.Opacity,offset);
            }
        }
        return atlas;
    }
}
