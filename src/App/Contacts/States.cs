/*
 * Enumerations for sync stages, error codes, an on/off toggle, media metadata keys and connection
 * states, each with explicit integer values so that stored numbers map back to the same member.
 */
using System;

namespace App.Contacts
{
    /// <summary>
    /// Stages run from 0 to 8 with Completed and Failed last, so numeric order follows declaration
    /// order.
    /// </summary>
    internal enum SyncStage
    {
        None = 0,
        Queued = 1,
        Started = 2,
        Transferring = 3,
        Verifying = 4,
        Writing = 5,
        Finalizing = 6,
        Completed = 7,
        Failed = 8,
    }

    /// <summary>
    /// Unknown is -1, outside the sequential range 0 to 25 that the other members use.
    /// </summary>
    internal enum ErrorCode
    {
        Unknown = -1,
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code4 = 4,
        Code5 = 5,
        Code6 = 6,
        Code7 = 7,
        Code8 = 8,
        Code9 = 9,
        Code10 = 10,
        Code11 = 11,
        Code12 = 12,
        Code13 = 13,
        Code14 = 14,
        Code15 = 15,
        Code16 = 16,
        Code17 = 17,
        Code18 = 18,
        Code19 = 19,
        Code20 = 20,
        Code21 = 21,
        Code22 = 22,
        Code23 = 23,
        Code24 = 24,
        Code25 = 25,
    }

    internal enum ToggleState
    {
        Disabled = 0,
        Enabled = 1,
    }

    internal enum MediaFormat
    {
        Orientation = 274,
        DateTime = 306,
        DateTimeOriginal = 36867,
        Latitude = 2,
        Longitude = 4,
        LatitudeRef = 1,
        LongitudeRef = 3,
    }

    internal enum ConnectionState
    {
        Idle = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
        Disconnected = 4,
        Failed = 5,
    }
}
