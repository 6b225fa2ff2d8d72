using System;

namespace ContactSync
{
	/// <summary>
	/// Base of the readers of one record of a phone backup data file: it reads the record header,
	/// and each subclass reads the typed fields that follow and builds its record.
	/// </summary>
	internal abstract class ContactReaderBase<T> where T : class
	{
		private string section;
		private short version;
		private int recordLength;
		private byte recordType;

		protected ContactReaderBase(string section)
		{
			this.section = section;
		}

		/// <summary>The header text of the data file the record comes from.</summary>
		public string Section
		{
			get { return section; }
		}

		protected short Version
		{
			get { return version; }
		}

		protected int RecordLength
		{
			get { return recordLength; }
		}

		protected byte RecordType
		{
			get { return recordType; }
		}

		/// <summary>
		/// Milliseconds from 1970-01-01 to 9999-12-12; a larger time stamp is not a time.
		/// </summary>
		public long MaxTimestamp
		{
			get { return Convert.ToInt64((new DateTime(9999, 12, 12) - new DateTime(1970, 1, 1)).TotalMilliseconds); }
		}

		/// <summary>
		/// Reads the header at position and returns the position after it: a 2-byte version (a
		/// negative one is followed by 6 more bytes), a 4-byte record length, a 1-byte type, a 2-byte
		/// count and a 4-byte stamp.
		/// </summary>
		public virtual int ParseRecord(byte[] buffer, int position)
		{
			version = BitConverter.ToInt16(buffer, position);
			position += 2;
			if (version < 0)
			{
				position += 6;
			}
			recordLength = BitConverter.ToInt32(buffer, position);
			position += 4;
			recordType = buffer[position];
			position += 1 + 2 + 4;
			return position;
		}

		/// <summary>The record read by the last ParseRecord, or null.</summary>
		internal virtual T Record
		{
			get { return null; }
		}
	}
}
