/*
 * Holds an RGB colour that counts as valid only when every channel is finite and between 0 and 1.
 */
namespace Ghostfield.Core.Appearance;

public readonly record struct FieldColor(double R, double G, double B)
{
    public bool IsValid => double.IsFinite(R) && double.IsFinite(G) && double.IsFinite(B) && R >= 0 && R <= 1 && G >= 0 && G <= 1 && B >= 0 && B <= 1;
    public static FieldColor Neutral => new(0.7, 0.7, 0.7);
    /// <summary>
    /// Blends the channels linearly, so weight 1 gives a and 0 gives b; for example, R values 1 and
    /// 0 at weight 0.25 give 0.25.
    /// </summary>
    public static FieldColor Mix(FieldColor a, FieldColor b, double weightA) => new(a.R * weightA + b.R * (1 - weightA), a.G * weightA + b.G * (1 - weightA), a.B * weightA + b.B * (1 - weightA));
}
