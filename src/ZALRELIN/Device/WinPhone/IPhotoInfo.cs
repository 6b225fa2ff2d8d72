/*
 * Describes a photo read-only: numeric id, title, path, size, creation time.
 */
using System;
using ContactSync;

namespace ZALRELIN.Device.WinPhone
{
	public interface IPhotoInfo
	{
		int Id { get; }
		string Title { get; }
		string Path { get; }
		long Size { get; }
		DateTime CreateTime { get; }
	}
}
