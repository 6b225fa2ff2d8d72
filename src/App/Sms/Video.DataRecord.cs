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
        /// <summary>
        /// Flat record of one video; the digit-suffixed fields are named as they stand.
        /// </summary>
        public class VideoRecord : DataRecord
        {
            public int Id;
            public string Name;

            public string FileName4;
            public string Extension4;
            public string Path4;
            public long Size4;

            public DateTime AddedTime4;
            public DateTime ModifiedTime3;

            //param
            public double Duration2;
            public Size Resolution2;

            public StoreMedium Storage;
            public MediaType Kind = MediaType.Video;

            public MediaCategoryType Category2 = MediaCategoryType.Movie;

            public string MimeType3;

            public VideoRecord() { }
            /// <summary>
            /// Any failure while reading the node is logged and leaves the remaining fields at
            /// their defaults rather than throwing.
            /// </summary>
            public VideoRecord(VideoNode node)
            {
				try
				{
					this.Id = node.id;
					this.Name = node.name;
					this.Path4 = node.path;
					this.FileName4 = System.IO.Path.GetFileName(node.path);
					this.Extension4 = System.IO.Path.GetExtension(node.path).TrimStart('.');

					this.Size4 = node.size;     

					if (node.folder != null)
					{
						// Folder id 3 marks the record as CameraImage; every other folder keeps
						// Normal.
						if (node.folder.id == 3)
						{
							this.Category2 = MediaCategoryType.CameraVideo;
						}
					}

                    // Node duration is in milliseconds; it is stored as seconds.
                    this.Duration2 = (double)node.duration / 1000.0;
				    this.Resolution2 = DataConverter.ParseSize(node.resolution);

                    // Every record built from a node is marked Removable, whatever the node says.
                    this.Storage = StoreMedium.SDCard;

					this.AddedTime4 = DataConverter.FromUnixTimestamp(node.addtime);
					this.ModifiedTime3 = DataConverter.FromUnixTimestamp(node.lastmodified);

                    this.MimeType3 = node.mimetype;
				}
				catch (Exception ex)
				{
					Loger.WriteLine("Photo.DataRecord(JsonPhoto photo)", ex);
				}
            }

            public VideoNode ToVideoNode(DataItemState state)
			{
                VideoNode value = new VideoNode();
                value.id = Id;
				if (state == DataItemState.Added)
				{
                    value.path = this.Path4;
					value.size = this.Size4;

                    // Seconds are turned back into whole milliseconds, dropping fractions: 1.2345
                    // seconds sends 1234.
                    value.duration = (long)(this.Duration2 * 1000.0);
					value.resolution = DataConverter.FormatSize(this.Resolution2);

					value.addtime = DataConverter.ToUnixMilliseconds(this.AddedTime4);
					value.lastmodified = DataConverter.ToUnixMilliseconds(this.ModifiedTime3);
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
