/*
 * Flags enum in which BB (7) combines I, Z and AB, and CB (6) combines Z and AB.
 */
namespace A
{
    using System;

    [Flags]
    public enum MXJ
    {
        AB = 4,
        BB = 7,
        CB = 6,
        I = 1,
        Z = 2
    }
}
