/*
 * Enumerates three distinct power-of-two values, declared out of numeric order and without a Flags
 * attribute.
 */
namespace A
{
    public enum HXJ
    {
        AB = 8,
        I = 2,
        Z = 4
    }
}
