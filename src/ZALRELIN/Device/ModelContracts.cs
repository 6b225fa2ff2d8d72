using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A piece of music on the device.
    /// </summary>
    public interface IAudio : IPlayableMedia
    {
    }

    /// <summary>
    /// A calendar of the device; it is saved on its own.
    /// </summary>
    public interface ICalendar : ICalendarData, IMobileItemSync
    {
    }

    /// <summary>
    /// One property of a contact (a number, an address, a date ...).
    /// </summary>
    public interface IContactProperty : ICloneable, IIntIdKeyDataItem, IDataItem
    {
    }

    /// <summary>
    /// Phone numbers, e-mail addresses, web sites.
    /// </summary>
    public interface IContactNormalPropertyList : IContactNormalPropertyList<IContactNormalProperty>
    {
    }

    public interface IContactIMPropertyList : IContactNormalPropertyList<IContactIMProperty>
    {
    }

    public interface IContactAddressPropertyList : INamedPropertyList<IAddressProperty>
    {
    }

    /// <summary>
    /// The base of IStorageItem; no member of it is called anywhere.
    /// </summary>
    public interface IPropertyCustomModify
    {
    }
}
