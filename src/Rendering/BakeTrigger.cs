/*
 * Returns true once per press, and only after a prior unpressed call has armed it.
 */
namespace Ghostfield.Core.Rendering;

public sealed class BakeTrigger
{
    private bool armed;
    public bool Consume(bool pressed)
    {
        if (!pressed) { armed = true; return false; }
        if (!armed) return false;
        armed = false;
        return true;
    }
}
