using System;
using System.Diagnostics;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
	/// <summary>
	/// Reads one call of the call log data file ("通话记录"): after the header, items of a 2-byte
	/// length, a 1-byte id and the data, until the record length is reached. 0x02 is the status
	/// (read in the incoming section only), 0x03 the duration, 0x04 the time in milliseconds from
	/// 1970, 0x0c the number and 0x1f/0x9f the contact name.
	/// </summary>
	internal class CallLogReader<T> : ContactReaderBase<T> where T : class
	{
		private CalllogRecord call;

		public CallLogReader(string section) : base(section)
		{
		}

		public override int ParseRecord(byte[] buffer, int position)
		{
			try
			{
				position = base.ParseRecord(buffer, position);
				CalllogRecord record = new CalllogRecord { Number = string.Empty, ContactName = string.Empty, Time = new DateTime(1970, 1, 1) };
				int read = 7;
				while (read > 0)
				{
					short length = BitConverter.ToInt16(buffer, position);
					position += 2;
					byte id = buffer[position];
					position++;
					if (position + length > buffer.Length || length <= 0)
					{
						break;
					}
					switch (id)
					{
						case 0x02:
							if (Section == "Call_log_incoming")
							{
								switch (buffer[position])
								{
									case 0x00:
										record.CallType = CallType.OutMissed;
										break;
									case 0x01:
									case 0x02:
									case 0x03:
										record.CallType = CallType.InMissed;
										break;
								}
							}
							break;
						case 0x03:
							record.Duration = BitConverter.ToInt32(buffer, position);
							break;
						case 0x04:
							long time = BitConverter.ToInt64(buffer, position);
							if (MaxTimestamp > time)
							{
								record.Time = record.Time.AddMilliseconds(time).ToLocalTime();
							}
							break;
						case 0x0c:
							record.Number = Encoding.UTF8.GetString(buffer, position, length).Trim('\0');
							break;
						case 0x1f:
						case 0x9f:
							record.ContactName = Encoding.UTF8.GetString(buffer, position, length).Trim('\0');
							break;
					}
					position += length;
					read += 3 + length;
					if (read >= RecordLength)
					{
						break;
					}
				}
				call = record;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("CallLogReader.ParseRecord " + ex.Message);
			}
			return position;
		}

		internal override T Record
		{
			get { return call as T; }
		}
	}

	/// <summary>
	/// Reads one call of the recent calls data file ("最近通话"), which lays its items out under other
	/// ids: 0x02 is the duration, 0x03 the time, 0x04 the event (0x00 cancelled, 0x01 missed, 0x02
	/// refused), 0x05 the number, 0x0a the name one byte a character and 0x8a the name in UTF-8.
	/// </summary>
	internal class CallLogFallbackReader<T> : ContactReaderBase<T> where T : class
	{
		private CalllogRecord call;

		public CallLogFallbackReader(string section) : base(section)
		{
		}

		public override int ParseRecord(byte[] buffer, int position)
		{
			CalllogRecord record = new CalllogRecord { Number = string.Empty, ContactName = string.Empty, Time = new DateTime(1970, 1, 1) };
			call = record;
			position = base.ParseRecord(buffer, position);
			int read = 7;
			while (read > 0)
			{
				short length = BitConverter.ToInt16(buffer, position);
				position += 2;
				byte id = buffer[position];
				position++;
				if (position + length > buffer.Length || length <= 0)
				{
					break;
				}
				switch (id)
				{
					case 0x04:
						switch (buffer[position])
						{
							case 0x00:
								record.CallType = CallType.OutMissed;
								break;
							case 0x01:
							case 0x02:
								record.CallType = CallType.InMissed;
								break;
						}
						break;
					case 0x02:
						record.Duration = BitConverter.ToInt32(buffer, position);
						break;
					case 0x03:
						// No bound here: a time past the year 9999 throws, and the caller ends the file there.
						record.Time = record.Time.AddMilliseconds(BitConverter.ToInt64(buffer, position)).ToLocalTime();
						break;
					case 0x05:
						record.Number = Encoding.UTF8.GetString(buffer, position, length).Trim('\0');
						break;
					case 0x0a:
						StringBuilder name = new StringBuilder();
						for (int i = 0; i < length; i++)
						{
							name.Append((char)buffer[position + i]);
						}
						record.ContactName = name.ToString().Trim('\0');
						break;
					case 0x8a:
						record.ContactName = Encoding.UTF8.GetString(buffer, position, length).Trim('\0');
						break;
				}
				position += length;
				read += 3 + length;
				if (read >= RecordLength)
				{
					break;
				}
			}
			return position;
		}

		internal override T Record
		{
			get { return call as T; }
		}
	}
}
