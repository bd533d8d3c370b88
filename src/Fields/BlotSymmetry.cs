/*
 * Lists the symmetry modes, from None through RadialMirror, that blots accept.
 */
namespace Ghostfield.Core.Fields;

public enum BlotSymmetry { None, Mirror, QuadMirror, Radial, RadialMirror }
