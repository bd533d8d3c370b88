using System.Threading;
using Ghostfield.Core.Fields;
using Ghostfield.Core.Geometry;

namespace Ghostfield.Core.Sampling;

public sealed class SampleGrid
{
    public Vec3 Origin { get; }
    public double Step { get; }
    public int Nx { get; }
    public int Ny { get; }
    public int Nz { get; }
    public double[] Values { get; }
    /// <summary>
    /// Values is laid out x-fastest, then y, then z; the checked product throws on int overflow
    /// instead of allocating a wrong-sized array.
    /// </summary>
    internal SampleGrid(Vec3 origin, double step, int nx, int ny, int nz) { Origin = origin; Step = step; Nx = nx; Ny = ny; Nz = nz; Values = new double[checked(nx * ny * nz)]; }
    public int Index(int x, int y, int z) => x + Nx * (y + Ny * z);
    public Vec3 Point(int x, int y, int z) => Origin + new Vec3(x, y, z) * Step;
    /// <summary>
    /// Inverse of Index: for Nx=4, Ny=3, index 17 gives x=1, y=1, z=1.
    /// </summary>
    public Vec3 Point(int index) => Point(index % Nx, (index / Nx) % Ny, index / (Nx * Ny));
}

public static class FieldSampler
{
    /// <summary>
    /// Preview entry point: treats Resolution as target cell count along the longest axis
    /// (8..128). For an explicit cell size use SampleAtCellSize.
    /// </summary>
    public static SampleGrid Sample(IField3d field, int resolution = 40, CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(field);
        if (resolution is < 8 or > 128) throw new ArgumentException("Resolution must be between 8 and 128 cells.");
        Bounds3 bounds = field.Bounds;
        if (!bounds.IsValid) throw new ArgumentException("A finite, bounded field is required.");
        double longest = Math.Max(bounds.Size.X, Math.Max(bounds.Size.Y, bounds.Size.Z));
        // Cell size comes from the longest axis, e.g. an extent of 10 at resolution 40 gives
        // h=0.25.
        double h = longest / resolution;
        // Preview frames the whole model with padding (>= its bounding box).
        bounds = bounds.Expand(2 * h);
        return SampleAtCellSize(field, bounds, h, cancellation);
    }

    /// <summary>
    /// Production entry point: derives grid dims from an explicit cell size so two
    /// objects sampled with the same step and min corner share corner coordinates.
    /// </summary>
    public static SampleGrid SampleAtCellSize(IField3d field, Bounds3 bounds, double step, CancellationToken cancellation = default)
    {
        ArgumentNullException.ThrowIfNull(field);
        if (!bounds.IsValid || !double.IsFinite(step) || step <= 0)
            throw new ArgumentException("Use finite sampling bounds and a positive, finite cell size.");

        // Cover the whole bounds, then add one more corner so the grid's max corner is
        // guaranteed to be beyond bounds.Max (even when (Size)/step is an exact integer,
        // where Ceiling alone would leave the grid exactly 1 step short and produce an
        // open boundary). Every object sampled with the same step and same min corner
        // then shares perfectly aligned corner coordinates.
        double dx = Math.Ceiling(bounds.Size.X / step) + 1;
        double dy = Math.Ceiling(bounds.Size.Y / step) + 1;
        double dz = Math.Ceiling(bounds.Size.Z / step) + 1;
        double total = dx * dy * dz;
        // The count is computed in double before any int cast, so huge extents are rejected rather
        // than overflowing.
        if (!double.IsFinite(total) || total > 5_000_000)
            throw new ArgumentException("Grid too large (limit: 5,000,000 samples). Increase cell size or reduce padding/model extent.");

        // Checks that the far corner is representable so every sample point is finite.
        if (!(bounds.Min + new Vec3((dx - 1) * step, (dy - 1) * step, (dz - 1) * step)).IsFinite)
            throw new ArgumentException("Sampling grid exceeds numeric range.");
        var grid = new SampleGrid(bounds.Min, step, (int)dx, (int)dy, (int)dz);

        for (int k = 0; k < grid.Nz; k++)
        {
            // Cancellation is checked once per z-slice, not per sample.
            cancellation.ThrowIfCancellationRequested();
            for (int j = 0; j < grid.Ny; j++)
                for (int i = 0; i < grid.Nx; i++)
                {
                    double v = field.Evaluate(grid.Point(i, j, k));
                    if (!double.IsFinite(v)) throw new ArgumentException("Field evaluation produced a non-finite value.");
                    // Clamp near-zero values to positive before writing, so boundary-face
                    // cells whose evaluated value rounds to <= 0 can never be misread
                    // as inside (negative) samples creating fake surface crossings.
                    if (Math.Abs(v) < step * 1e-9) v = step * 1e-9;
                    // Any sample on the outer shell must be outside (positive); otherwise the
                    // extracted surface would be open at the grid edge.
                    bool boundary = i == 0 || j == 0 || k == 0 || i == grid.Nx - 1 || j == grid.Ny - 1 || k == grid.Nz - 1;
                    if (boundary && v <= 0) throw new ArgumentException("Surface reaches sampling boundary; field bounds must be enlarged.");
                    grid.Values[grid.Index(i, j, k)] = v;
                }
        }
        return grid;
    }
}
