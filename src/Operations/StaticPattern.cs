/*
 * Names the static patterns, from Gradient through Crosshatch, that operations can select.
 */
namespace Ghostfield.Core.Operations;

public enum StaticPattern { Gradient, Fractal, Ridged, Bumps, Toolmarks, Planished, Crosshatch }
