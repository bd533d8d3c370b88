/*
 * Tests for texture-atlas baking, PNG writing, field normals and bake triggering, all checked
 * through their public results. The atlas test checks how triangles are laid out in tiles and what
 * the four maps contain. The PNG test reads the written file back chunk by chunk and checks each
 * CRC. The normal and trigger tests probe edge cases with small fixed inputs.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using Ghostfield.Core.Appearance;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;
using Ghostfield.Core.Reconstruction;
using Ghostfield.Core.Rendering;

namespace Ghostfield.Core.Tests;

public class RenderingTests
{
    /// <summary>
    /// Red sphere of radius 2 whose three material numbers are expected to appear as channel bytes
    /// 64, 255 and 128 (0.25*255 rounds to 64, 0.5*255 rounds to 128).
    /// </summary>
    static readonly IField3d Metal = new MaterialField(new SphereField(Vec3.Zero, 2), new FieldMaterial(new FieldColor(1, 0, 0), 0.25, 1, 0.5));

    [Fact]
    public void AtlasLaysOutTilesAndFillsFourMaps()
    {
        var mesh = MeshBuild.Build(Metal, 8, MesherKind.MarchingTetrahedra, false).Mesh!;
        var atlas = MaterialAtlas.Create(mesh, Metal, tileSize: 10);
        // Tiles form a square grid with perRow columns, so the atlas side is perRow times the tile
        // size.
        var perRow = (int)Math.Ceiling(Math.Sqrt(mesh.Faces.Count));
        Assert.Equal(perRow * 10, atlas.Size);
        Assert.Equal(3 * mesh.Faces.Count, atlas.Vertices.Count);
        var size = (double)atlas.Size;
        // Within each 10-pixel tile, the corners sit at pixel offsets 2.5 and 7.5, and V is
        // flipped as 1 - y/size. Face perRow+1 is in row 1, column 1, so its C corner lands at
        // (10+2.5, 10+7.5).
        Assert.Equal((mesh.Faces[0].A, 2.5 / size, 1 - 2.5 / size), atlas.Vertices[0]);
        Assert.Equal((mesh.Faces[0].B, 7.5 / size, 1 - 2.5 / size), atlas.Vertices[1]);
        Assert.Equal((mesh.Faces[perRow + 1].C, 12.5 / size, 1 - 17.5 / size), atlas.Vertices[3 * (perRow + 1) + 2]);
        Assert.Equal(4, atlas.Maps.Length);
        // Byte offset of the top-left pixel in the last tile: its tile row times 10 pixel rows
        // times Size pixels, plus its column times 10, times 3 bytes per pixel.
        int last = ((mesh.Faces.Count - 1) / perRow * 10 * atlas.Size + (mesh.Faces.Count - 1) % perRow * 10) * 3;
        foreach (var offset in new[] { 0, last })
        {
            Assert.Equal([255, 0, 0], atlas.Maps[0][offset..(offset + 3)]);
            Assert.Equal([64, 64, 64], atlas.Maps[1][offset..(offset + 3)]);
            Assert.Equal([255, 255, 255], atlas.Maps[2][offset..(offset + 3)]);
            Assert.Equal([128, 128, 128], atlas.Maps[3][offset..(offset + 3)]);
        }
        // A painted field without material keeps the default channels.
        var painted = MaterialAtlas.Create(mesh, new PaintedField(new SphereField(Vec3.Zero, 2), new FieldColor(0, 1, 0)));
        // The first pixel of each of the four maps, concatenated; the last three maps hold the
        // defaults 128, 0 and 255.
        Assert.Equal([0, 255, 0, 128, 128, 128, 0, 0, 0, 255, 255, 255], painted.Maps.SelectMany(m => m[..3]));

        Assert.Throws<ArgumentException>(() => MaterialAtlas.Create(mesh, Metal, tileSize: 7));
        Assert.Equal("No triangles to texture.", Assert.Throws<ArgumentException>(() => MaterialAtlas.Create(new TriangleMesh(), Metal)).Message);
        var huge = new TriangleMesh(); huge.Faces.AddRange(Enumerable.Repeat((0, 1, 2), 16385));
        // With 16385 faces, perRow = ceil(sqrt(16385)) = 129, and 129*32 = 4128 pixels, which is
        // over the limit.
        Assert.StartsWith("Texture atlas exceeds 4096 pixels.", Assert.Throws<ArgumentException>(() => MaterialAtlas.Create(huge, Metal, tileSize: 32)).Message);
        // An already-cancelled token must abort before any work is returned.
        Assert.Throws<OperationCanceledException>(() => MaterialAtlas.Create(mesh, Metal, new CancellationToken(true)));
    }

    static uint Crc(ReadOnlySpan<byte> data)
    {
        var crc = uint.MaxValue;
        // Bitwise reflected CRC-32 with the polynomial PNG uses; 0u - (crc & 1) is an all-ones
        // mask when the low bit is set, so the polynomial is XORed in only then.
        foreach (var b in data) { crc ^= b; for (var i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1))); }
        return ~crc;
    }

    [Fact]
    public void PngWriterWritesValidPngOfAtlasAndKeepsExistingFile()
    {
        var mesh = MeshBuild.Build(Metal, 8, MesherKind.MarchingTetrahedra, false).Mesh!;
        var atlas = MaterialAtlas.Create(mesh, Metal);
        var path = Path.Combine(Path.GetTempPath(), $"ghostfield-{Guid.NewGuid():N}.png");
        try
        {
            PngWriter.Write(path, atlas.Size, atlas.Size, atlas.Maps[0]);
            var png = File.ReadAllBytes(path);
            // The fixed eight-byte PNG signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
            var chunks = new List<(string Type, byte[] Data)>();
            for (var at = 8; at < png.Length;)
            {
                var length = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(at));
                // A chunk's CRC covers its four type bytes plus its data, and is stored right
                // after the data.
                Assert.Equal(Crc(png.AsSpan(at + 4, length + 4)), BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(at + 8 + length)));
                chunks.Add((System.Text.Encoding.ASCII.GetString(png, at + 4, 4), png[(at + 8)..(at + 8 + length)]));
                // Skip 4 length bytes, 4 type bytes and 4 CRC bytes plus the data.
                at += length + 12;
            }
            Assert.Equal(["IHDR", "IDAT", "IEND"], chunks.Select(c => c.Type));
            var header = chunks[0].Data;
            Assert.Equal(atlas.Size, BinaryPrimitives.ReadInt32BigEndian(header));
            Assert.Equal(atlas.Size, BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(4)));
            // Bit depth 8, colour type 2 (RGB), then default compression, filter and no interlace.
            Assert.Equal(new byte[] { 8, 2, 0, 0, 0 }, header[8..]);
            using var inflated = new MemoryStream();
            using (var z = new ZLibStream(new MemoryStream(chunks[1].Data), CompressionMode.Decompress)) z.CopyTo(inflated);
            var rows = inflated.ToArray();
            // Each scanline is one filter-type byte followed by 3 bytes per pixel.
            var stride = atlas.Size * 3 + 1;
            Assert.Equal(stride * atlas.Size, rows.Length);
            Assert.All(Enumerable.Range(0, atlas.Size), y => Assert.Equal(0, rows[y * stride]));
            Assert.Equal(atlas.Maps[0], Enumerable.Range(0, atlas.Size).SelectMany(y => rows[(y * stride + 1)..((y + 1) * stride)]));
            Assert.Empty(chunks[2].Data);

            // Writing over an existing file must fail and leave its bytes untouched.
            Assert.Throws<IOException>(() => PngWriter.Write(path, 1, 1, [1, 2, 3]));
            Assert.Equal(png, File.ReadAllBytes(path));
            // A 2x2 RGB image needs 12 bytes, so 11 is rejected before any file is created.
            Assert.Throws<ArgumentException>(() => PngWriter.Write(path + ".x", 2, 2, new byte[11]));
            Assert.False(File.Exists(path + ".x"));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void NormalsAreUnitGradientsWithDefaultWhenFlat()
    {
        var sphere = new SphereField(new Vec3(1, 0, 0), 2);
        // The point (1,2,2) lies at offset (0,2,2) from the centre, so the unit outward normal is
        // (0, sqrt 0.5, sqrt 0.5).
        var n = FieldNormals.At(sphere, new Vec3(1, 2, 2), 1e-4);
        Assert.Equal(1, n.Length, 9);
        Assert.Equal(0, (n - new Vec3(0, Math.Sqrt(0.5), Math.Sqrt(0.5))).Length, 6);
        // At the sphere's centre, the symmetric samples cancel, so the flat gradient yields the
        // default vector.
        Assert.Equal(default, FieldNormals.At(sphere, new Vec3(1, 0, 0), 0.1));
        Assert.Throws<ArgumentException>(() => FieldNormals.At(sphere, Vec3.Zero, 0));
    }

    [Fact]
    public void BakeTriggerFiresOncePerPressAfterRelease()
    {
        var trigger = new BakeTrigger();
        // A press already held at the start does not fire; a release must be seen first.
        Assert.False(trigger.Consume(true));
        Assert.False(trigger.Consume(false));
        Assert.True(trigger.Consume(true));
        Assert.False(trigger.Consume(true));
        Assert.False(trigger.Consume(false));
        Assert.False(trigger.Consume(false));
        Assert.True(trigger.Consume(true));
    }
}
