/*
 * Subclass of MediaItem that only adds a constructor wrapping an existing record.
 */
using ZALRELIN.Device;
using ZALRELIN.Conversion;

namespace App.Contacts
{
	class MediaItemView : MediaItem
	{
		public MediaItemView(MediaFolder folder, MediaRecord record) : base(folder, record)
		{

		}
	}
}
