/*
 * Chooses between marching tetrahedra and surface nets for building meshes.
 */
namespace Ghostfield.Core.Reconstruction;

public enum MesherKind { MarchingTetrahedra, SurfaceNets }
