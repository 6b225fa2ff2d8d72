/*
 * VideoRecord holds the plain fields of one video and converts them to and from the device's
 * VideoNode packet form. Reading a node turns milliseconds into seconds, parses the resolution
 * text and converts Unix timestamps. Writing a node does the reverse, and the item's sync state
 * decides which fields are filled.
 */
using System;
using System.IO;
using System.Drawing;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms 
{
    internal partial class VideoItem 
    {
        public class VideoRecord : DataRecord
        {
            public int Id;
            public string Name;

            public string FileName;
            public string Extension;
            public string Path;
            public long Size;

            public DateTime AddedTime;
            public DateTime ModifiedTime;

            //param
            public double Duration;
            public Size Resolution;

            public StoreMedium Storage;
            public MediaType Kind = MediaType.Video;

            public MediaCategoryType Category = MediaCategoryType.Movie;

            public string MimeType;

            public VideoRecord() { }
            /// <summary>
            /// Any exception during conversion is logged and swallowed, so the record keeps
            /// whatever fields were set before the failure and the defaults for the rest.
            /// </summary>
            public VideoRecord(VideoNode node)
            {
				try
				{
					this.Id = node.id;
					this.Name = node.name;
					this.Path = node.path;
					this.FileName = System.IO.Path.GetFileName(node.path);
					// The extension is stored without its dot: a path ending "clip.mp4" gives
					// "mp4", and a path with no extension gives an empty string.
					this.Extension = System.IO.Path.GetExtension(node.path).TrimStart('.');

					this.Size = node.size;     

					if (node.folder != null)
					{
						// A node whose folder id is 3 is classed as camera video. Every other
						// folder, or no folder at all, leaves the default Movie category.
						if (node.folder.id == 3)
						{
							this.Category = MediaCategoryType.CameraVideo;
						}
					}

                    // The node's duration is in milliseconds, so 90500 becomes 90.5 seconds.
                    this.Duration = (double)node.duration / 1000.0;
				    this.Resolution = DataConverter.ParseSize(node.resolution);

                    // Storage is set to SD card whatever the node says.
                    this.Storage = StoreMedium.SDCard;

					this.AddedTime = DataConverter.FromUnixTimestamp(node.addtime);
					this.ModifiedTime = DataConverter.FromUnixTimestamp(node.lastmodified);

                    this.MimeType = node.mimetype;
				}
				catch (Exception ex)
				{
					Loger.WriteLine("Photo.DataRecord(JsonPhoto photo)", ex);
				}
            }

            /// <summary>
            /// Id is always sent. Added items also carry path, size, duration, resolution and both
            /// timestamps. Added or Modified items carry the name. Any other state, such as
            /// Deleted, sends only the id.
            /// </summary>
            public VideoNode ToVideoNode(DataItemState state)
			{
                VideoNode value = new VideoNode();
                value.id = Id;
				if (state == DataItemState.Added)
				{
                    value.path = this.Path;
					value.size = this.Size;

                    // Seconds go back to milliseconds, dropping any fraction: 90.5 becomes 90500.
                    value.duration = (long)(this.Duration * 1000.0);
					value.resolution = DataConverter.FormatSize(this.Resolution);

					value.addtime = DataConverter.ToUnixMilliseconds(this.AddedTime);
					value.lastmodified = DataConverter.ToUnixMilliseconds(this.ModifiedTime);
				}

                if (state == DataItemState.Added || state == DataItemState.Modified)
                {
                    value.name = this.Name;
                }

                return value;
			}
        }
    }
}
