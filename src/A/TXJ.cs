/*
 * Combines CYJ, YXJ, ZYJ and UXJ, and adds a boolean property and a string property.
 */
namespace A
{
    public interface TXJ : CYJ, YXJ, ZYJ, UXJ, XXJ, ZXJ
    {
        bool NB { get; }
        string I { get; }
    }
}
