using System.Collections.Generic;
using smobiledevice = ZALRELIN.Device;

namespace Contacts
{
	internal partial class ContactItem
	{
		internal partial class PropertyListBase<TItem, TInterface>
		{
			/// <summary>
			/// A list holding copies of the given properties, as a cloned contact needs them.
			/// </summary>
			public PropertyListBase(IEnumerable<TInterface> items)
			{
				foreach (TInterface item in items)
				{
					ListAdd((TItem)item.Clone());
				}
			}

			/// <summary>
			/// The first property with the given id, or null.
			/// </summary>
			internal TItem internalFind(int id)
			{
				foreach (TItem item in ToArray())
				{
					if (item.Id == id)
					{
						return item;
					}
				}
				return null;
			}
		}
	}
}
