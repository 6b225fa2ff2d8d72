/*
 * Declares items that carry two TistDictionary property groups, and mobile items that add a Guid,
 * Transfer from another item and typed equality.
 */
using System;

namespace ZALRELIN.Device
{
	public interface IBaseDictionaryItem : IDictionarySerializable, ICloneable
	{
        TistDictionary PropertyGroup { get; set; }
        TistDictionary SyncPropertyGroup { get; set; }
	}

	public interface IMobileItem : IBaseDictionaryItem
 {
     string Guid { get; }
     void Transfer(IMobileItem item);
     bool Equals(IMobileItem other);
 }
}
