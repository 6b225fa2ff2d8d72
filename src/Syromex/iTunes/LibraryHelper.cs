/*
 * Reads and writes dates stored as 32-bit second counts from the start of 1904 at a byte offset,
 * in local or UTC terms, and adds XML elements that record either a value or a hex dump of unknown
 * bytes along with its offset and length. A stored 0 and DateTime.MinValue stand for the same
 * missing date in both directions.
 */
using System;
using System.Xml;

namespace Syromex.iTunes
{
    public static class LibraryHelper
    {
        /// <summary>
        /// 根据字节数据获取日期
        /// </summary>
        /// <param name="data">字节数据</param>
        /// <param name="offset">偏移</param>
        /// <param name="endian">字节序</param>
        /// <returns>日期</returns>
        public static DateTime ReadDateTimeAsLocal(
            byte[] data, 
            int offset, 
            Endian endian)
        {
            // Reads the count as unsigned 32-bit in the given byte order; 0 comes back as
            // DateTime.MinValue, and any other count is added as seconds to the 1904 base, which
            // is marked local.
            return Util.DateTimeFrom1904(
                EndianAwareBinaryReader.ReadUInt32(data, offset, endian), 
                DateTimeKind.Local);
        }

        /// <summary>
        /// 将日期写入数据中
        /// </summary>
        /// <param name="data">字节数据</param>
        /// <param name="offset">偏移</param>
        /// <param name="value">日期</param>
        /// <param name="endian">字节序</param>
        public static void WriteDateTimeAsLocal(
            byte[] data,
            int offset,
            DateTime value,
            Endian endian)
        {
            // The value is turned to local time first because DateTimeTo1904 subtracts clock
            // readings without regard to Kind; MinValue is written as 0 so it reads back as
            // MinValue.
            EndianAwareBinaryWriter.Write(
                data, 
                offset,
                value == DateTime.MinValue ? 0 : (uint)Util.DateTimeTo1904(value.ToLocalTime()),
                endian);
        }

        /// <summary>
        /// 根据字节数据获取日期
        /// </summary>
        /// <param name="data">字节数据</param>
        /// <param name="offset">偏移</param>
        /// <param name="endian">字节序</param>
        /// <returns>日期</returns>
        public static DateTime ReadDateTimeAsUtc(
            byte[] data,
            int offset,
            Endian endian)
        {
            // Same steps as the local reader, but the result is marked UTC.
            return Util.DateTimeFrom1904(
                EndianAwareBinaryReader.ReadUInt32(data, offset, endian),
                DateTimeKind.Utc);
        }

        /// <summary>
        /// 将日期写入数据中
        /// </summary>
        /// <param name="data">字节数据</param>
        /// <param name="offset">偏移</param>
        /// <param name="value">日期</param>
        /// <param name="endian">字节序</param>
        public static void WriteDateTimeAsUtc(
            byte[] data,
            int offset,
            DateTime value,
            Endian endian)
        {
            // Converted to UTC before the seconds are counted, so the stored count is UTC seconds
            // since 1904.
            EndianAwareBinaryWriter.Write(
                data,
                offset,
                value == DateTime.MinValue ? 0 : (uint)Util.DateTimeTo1904(value.ToUniversalTime()),
                endian);
        }

        public static void SaveXml(iTunesLibrary library)
        {
        }

        /// <summary>
        /// 增加一个数据项子节点
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="offset">偏移量</param>
        /// <param name="length">数据长度</param>
        /// <param name="key">标签</param>
        /// <param name="value">数值</param>
        public static void AddSubNode(
            XmlElement parentNode,
            int offset,
            int length,
            string key,
            Object value)
        {
            // Creates the element in the parent's owning document, named by key, and appends it
            // under the parent.
            XmlElement subNode = parentNode.OwnerDocument.CreateElement(key);
            XmlNode newSub = parentNode.AppendChild(subNode);
            // The recorded offset is the passed offset plus 12, while the length is stored
            // unchanged; both are formatted with FORMAT_DECIMEL.
            subNode.SetAttribute(iTunesString.OFFSET, (offset + 12).ToString(iTunesString.FORMAT_DECIMEL));
            subNode.SetAttribute(iTunesString.DOT_LENGTH, length.ToString(iTunesString.FORMAT_DECIMEL));

            subNode.InnerText = value.ToString();
        }

        /// <summary>
        /// 增加一个未知数据项子节点
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="offset">偏移量</param>
        /// <param name="length">数据长度</param>
        /// <param name="data">当前节点的数据</param>
        public static void AddUnknwonNode(
            XmlElement parentNode,
            int offset,
            int length,
            byte[] data)
        {
            XmlElement subNode = parentNode.OwnerDocument.CreateElement(iTunesString.UNKNOWN);
            XmlNode newSub = parentNode.AppendChild(subNode);
            subNode.SetAttribute(iTunesString.OFFSET, (offset + 12).ToString(iTunesString.FORMAT_DECIMEL));
            subNode.SetAttribute(iTunesString.DOT_LENGTH, length.ToString(iTunesString.FORMAT_DECIMEL));

            // Two uppercase hex digits per byte of data, from the raw offset for length bytes
            // rather than the offset plus 12 in the attribute; BytesToHexString throws if that
            // range runs past the end of data.
            subNode.InnerText = Util.BytesToHexString(data, offset, length);// 未知数据

        }
    }
}
