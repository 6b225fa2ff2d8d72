/*
 * Reads a dot's type tag, signature and length without consuming them, then builds a DotContainer
 * or a ContentDot from the rewound stream.
 */
using System;
using System.IO;

namespace Syromex.iTunes
{
	public class DotHelper
	{
		public static IDot Parse(BinaryReader reader, Endian endian)
		{
			long position = reader.BaseStream.Position;
			string type = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(4));
			string signature = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(4));

			Int32 length = EndianAwareBinaryReader.ReadInt32(reader, endian);
			// Rewinding lets the chosen constructor read the whole header itself.
			reader.BaseStream.Position = position;

			if (DotContainer.IsDotContainer(type))
			{
				DotContainer container = new DotContainer(reader, endian);
				return container;
			}
			else
			{
				byte[] data = new byte[length];
				reader.Read(data, 0, length);

				ContentDot dot = new ContentDot(reader, endian);
				return dot;
			}
		}
	}
}
