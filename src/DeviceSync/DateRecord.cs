/*
 * Adds one date to the inherited record id and name.
 */
using System;

namespace DeviceSync
{
    internal class DateRecord : NamedRecord
    {
        public DateTime Date;
    }
}
