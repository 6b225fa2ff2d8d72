/*
 * Adds date properties labeled either by a name string or by a numeric label id.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContactDatePropertyList : INamedPropertyList<IContactDateProperty>
    {
        IContactDateProperty Add(string name, DateTime time);
        IContactDateProperty Add(int labelId, DateTime time);
    }
}
