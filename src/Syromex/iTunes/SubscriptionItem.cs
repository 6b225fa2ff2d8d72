/*
 * Wraps one subscription entry as a tree of dots rooted at an "sbsp" container, either adopted
 * from parsed data or built from a feed URL and track PID. Url and TrackPId walk the tree through
 * "itkv" and "ikhs" to the dot holding the value. Any failure along that walk is caught and
 * traced; getters then return an empty string or 0, and setters change nothing.
 */
using System;
using System.Diagnostics;

namespace Syromex.iTunes
{
	public class SubscriptionItem
	{
		private DotContainer m_Container = null;
		private Endian m_Endian = Endian.Little;

		internal SubscriptionItem(IDot dot, Endian endian)
		{
			this.m_Endian = endian;
			// The parsed dot must be a DotContainer, or this cast throws.
			this.m_Container = (DotContainer) dot;
		}

		internal SubscriptionItem(String feedUrl, UInt64 trackPid, Endian endian)
		{
			this.m_Endian = endian;
			// Builds sbsp holding itku and itkv, with ikhs inside itkv; ikhs holds the URL, the
			// PID and fixed-size zero-filled dots.
			this.m_Container = new DotContainer("sbsp", endian);

			ContentDotContainer itku = new ContentDotContainer("itku", 0, 0, endian);
			ContentDotContainer itkv = new ContentDotContainer("itkv", 1, 0, endian);

			this.m_Container.Children.Add(itku);
			this.m_Container.Children.Add(itkv);

			ContentDotContainer ikhs = new ContentDotContainer("ikhs", 1, 0, endian);
			itkv.Children.Add(ikhs);

			// The URL is stored as its UTF-8 bytes, the same encoding the Url getter decodes.
			Byte[] value = System.Text.Encoding.UTF8.GetBytes(feedUrl);
			ContentDot url1 = new ContentDot("hptu", 1, 0, 0, value, endian);

			// 8 bytes
			value = new byte[8];
			// The PID is written into the eight-byte array in the item's byte order, matching how
			// TrackPId reads it back.
			EndianAwareBinaryWriter.Write(value, 0, trackPid, endian);
			ContentDot ipid = new ContentDot("dipi", 1, 0, 0, value, endian);

			ContentDot itkc = new ContentDot("ckti", 1, 0, 0, new byte[40], endian);
			// 4 bytes
			ContentDot itav = new ContentDot("vati", 1, 0, 0, new byte[4], endian);
			// 4 bytes
			ContentDot itck = new ContentDot("kcti", 1, 0, 0, new byte[4], endian);
			// 4 bytes
			ContentDot itlm = new ContentDot("mltk", 1, 0, 0, new byte[4], endian);
			// 4 bytes
			ContentDot itls = new ContentDot("slti", 1, 0, 0, new byte[4], endian);

			byte[] pad = new byte[140];
			pad[3] = 1;
			ContentDot pad1 = new ContentDot("daep", 1, 0, 0, pad, endian);

			ikhs.Children.Add(url1);
			ikhs.Children.Add(ipid);

			ikhs.Children.Add(itkc);
			ikhs.Children.Add(itav);
			ikhs.Children.Add(itck);
			ikhs.Children.Add(itlm);
			ikhs.Children.Add(itls);
			ikhs.Children.Add(pad1);
		}

		public String Url
		{
			get
			{
				try
				{
					ContentDotContainer feed =
						(ContentDotContainer) this.m_Container.Children.Find("itkv");

					ContentDotContainer keys =
						(ContentDotContainer) feed.Children.Find("ikhs");

					ContentDot contentDot =
						(ContentDot) keys.Children.Find("hptu");

					// A missing "hptu" dot falls back to one tagged "puth"; if neither exists, the
					// null dereference below is caught and an empty string is returned.
					if (contentDot == null)
						contentDot = (ContentDot) keys.Children.Find("puth");

					return System.Text.Encoding.UTF8.GetString(contentDot.Data);
				}
				catch (Exception e)
				{
					Trace.WriteLine(
						String.Format("!!!!!!!UpdateFeed: error data,{0}", e.StackTrace));
					return String.Empty;
				}
			}
			set
			{
				try
				{
					ContentDotContainer feed =
						(ContentDotContainer) this.m_Container.Children.Find("itkv");

					ContentDotContainer keys =
						(ContentDotContainer) feed.Children.Find("ikhs");

					ContentDot contentDot =
						(ContentDot) keys.Children.Find("hptu");

					if (contentDot == null)
						contentDot = (ContentDot) keys.Children.Find("puth");

					// Replaces the dot's data array with the new UTF-8 bytes, so the stored URL
					// may change length.
					contentDot.Data = System.Text.Encoding.UTF8.GetBytes(value);
				}
				catch (Exception e)
				{
					Trace.WriteLine(
						String.Format("!!!!!!!UpdateFeedDot: error opration ,{0}", e.StackTrace));
				}
			}
		}

		public UInt64 TrackPId
		{
			get
			{
				try
				{
					ContentDotContainer feed =
						(ContentDotContainer) this.m_Container.Children.Find("itkv");
					ContentDotContainer keys =
						(ContentDotContainer) feed.Children.Find("ikhs");
					ContentDot contentDot =
						(ContentDot) keys.Children.Find("dipi");

					return EndianAwareBinaryReader.ReadUInt64(contentDot.Data, 0, this.m_Endian);
				}
				catch (Exception e)
				{
					Trace.WriteLine(String.Format("!!!!!!!UpdateFeed: error data,{0}", e.StackTrace));
					// An unreadable PID reports 0, so Find(0) on the list can match an item in
					// this state.
					return 0;
				}
			}
			set
			{
				try
				{
					ContentDotContainer feed = (ContentDotContainer) this.m_Container.Children.Find("itkv");
					ContentDotContainer keys = (ContentDotContainer) feed.Children.Find("ikhs");
					ContentDot contentDot = (ContentDot) keys.Children.Find("dipi");

					// Overwrites the existing array in place rather than assigning a new one.
					EndianAwareBinaryWriter.Write(contentDot.Data, 0, value, this.m_Endian);
				}
				catch (System.Exception e)
				{
					Trace.WriteLine(String.Format("!!!!!!!UpdateFeedDot: error opration ,{0}", e.StackTrace));
				}
			}
		}

		public IDot Data
		{
			// The root container; Subscription reads its lengths and writes it directly.
			get { return this.m_Container; }
		}
	}
}
