/*
 * Writes an 8-bit RGB buffer as a PNG file: signature, header chunk, a single zlib-compressed data
 * chunk and an end chunk. Each row is prefixed with a zero filter byte. Each chunk is length,
 * type, data and a CRC-32 over type and data. CreateNew makes the call fail if the file already
 * exists.
 */
using System.Buffers.Binary;using System.IO.Compression;using System.Text;
namespace Ghostfield.Core.Rendering;
public static class PngWriter
{
    public static void Write(string path,int width,int height,byte[] rgb)
    {
        if(width<=0||height<=0||rgb.Length!=(long)width*height*3)throw new ArgumentException("Invalid image dimensions.");
        using var file=new FileStream(path,FileMode.CreateNew,FileAccess.Write);
        file.Write(new byte[]{137,80,78,71,13,10,26,10});
        var ihdr=new byte[13];BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(0,4),width);BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4,4),height);ihdr[8]=8;ihdr[9]=2;
        Chunk("IHDR",ihdr);
        using(var pixels=new MemoryStream())
        {
            // Disposing the zlib stream flushes it before ToArray, and leaveOpen keeps the memory
            // buffer readable afterward.
            using(var z=new ZLibStream(pixels,CompressionLevel.Fastest,leaveOpen:true))
                for(int y=0;y<height;y++){z.WriteByte(0);z.Write(rgb,y*width*3,width*3);}
            Chunk("IDAT",pixels.ToArray());
        }
        Chunk("IEND",[]);
        void Chunk(string name,byte[] bytes)
        {
            var type=Encoding.ASCII.GetBytes(name);var length=new byte[4];BinaryPrimitives.WriteInt32BigEndian(length,bytes.Length);file.Write(length);file.Write(type);file.Write(bytes);
            uint crc=uint.MaxValue;foreach(byte b in type.Concat(bytes)){crc^=b;for(int i=0;i<8;i++)crc=(crc&1)!=0?(crc>>1)^0xedb88320:crc>>1;}
            BinaryPrimitives.WriteUInt32BigEndian(length,~crc);file.Write(length);
        }
    }
}
