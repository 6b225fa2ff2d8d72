using System;

namespace Syromex.iTunes
{
	/// <summary>
	/// Base class that makes working with HOHM nodes easily.
	/// </summary>
	public class Hohm
	{
		protected NodeContainer _data;
		protected Endian _endian;

		/// <summary>
		/// Construct an instance by reading a HOHM node.
		/// </summary>
		public Hohm(INode node, Endian endian)
		{
			this._endian = endian;
			// Reading an existing node converts it to a container with the "hohm" signature before
			// any header field is read.
			this._data = iTunesLibrary.ConvertNodeContainer(node, "hohm");
		}

		/// <summary>
		/// Construct a new HOHM node in memory without data yet.
		/// </summary>
		public Hohm(HohmKind type, Int32 Unkown1, Int32 Unkown2, Endian endian)
		{
			this._endian = endian;

			// Create container
			byte[] buffer = new byte[12];

			// The 12-byte header holds kind, order and an unnamed field at offsets 0, 4 and 8,
			// each written in the file's byte order.
			EndianAwareBinaryWriter.WriteInt(buffer, 0, (int)type, endian);
			EndianAwareBinaryWriter.WriteInt(buffer, 4, Unkown1, endian);
			EndianAwareBinaryWriter.WriteInt(buffer, 8, Unkown2, endian);
			this._data = new NodeContainer("hohm", buffer);
		}

		/// <summary>
		/// Gets Kind of the Property.
		/// </summary>
		public HohmKind Kind
		{
			get
			{
				return (HohmKind)EndianAwareBinaryReader.ReadInt32(this._data.Header, 0, this._endian);
			}
		}

		/// <summary>
		/// Gets/Sets order of the Property.
		/// </summary>
		public Int32 Order
		{
			get
			{
				return EndianAwareBinaryReader.ReadInt32(this._data.Header, 4, this._endian);
			}
			set
			{
				// Order is written straight into the shared header buffer, so the change is
				// visible through Data without rebuilding the node.
				EndianAwareBinaryWriter.WriteInt(this._data.Header, 4, value, this._endian);
			}
		}

		/// <summary>
		/// Gets second unkown int of hohm node.
		/// </summary>
		public Int32 Unkown2
		{
			get
			{
				return EndianAwareBinaryReader.ReadInt32(this._data.Header, 8, this._endian);
			}
		}

		/// <summary>
		/// Gets node.
		/// </summary>
		public INode Data
		{
			get
			{
				return this._data;
			}
		}
	}
}
