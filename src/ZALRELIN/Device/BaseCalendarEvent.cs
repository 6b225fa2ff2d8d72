/*
 * Generic calendar event wrapper that exposes the fields of its typed BaseCalendarEventRecord as
 * read-write properties. It holds no state of its own: each getter reads, and each setter writes,
 * one field of the Record supplied by the DataItem base. No property validates, converts or
 * normalises its value, and none updates any other field. Related values such as start, end,
 * duration and the repeat settings must therefore be kept consistent by whoever sets them.
 */
namespace ZALRELIN.Device
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// T is limited to BaseCalendarEventRecord with a parameterless constructor. The IAccount
    /// members and the int Id used by IIntIdKeyDataItem all come straight from that record.
    /// </summary>
    public abstract class BaseCalendarEvent<T> : DataItem<T>, ICalendarEventData, IIntIdKeyDataItem, IDataItem, IAccount where T: BaseCalendarEventRecord, new()
    {
        protected BaseCalendarEvent()
        {
        }
        public string SyncId
        {
            get
            {
                return Record.SyncId;
            }
            set
            {
                Record.SyncId = value;
            }
        }

        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        public string Description
        {
            get
            {
                return Record.Description;
            }
            set
            {
                Record.Description = value;
            }
        }

        public string Place
        {
            get
            {
                return Record.Place;
            }
            set
            {
                Record.Place = value;
            }
        }

        /// <summary>
        /// Stored exactly as given, with no time-zone conversion. The record also carries a
        /// TimeZone string that this class does not expose.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return Record.StartTime;
            }
            set
            {
                Record.StartTime = value;
            }
        }

        /// <summary>
        /// Independent of StartTime and Duration. For example, a 9:00 start, a 10:00 end and a
        /// 30-minute Duration are all kept exactly as set.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return Record.EndTime;
            }
            set
            {
                Record.EndTime = value;
            }
        }

        public CalendarEventRepeatType Repeat
        {
            get
            {
                return Record.Repeat;
            }
            set
            {
                Record.Repeat = value;
            }
        }

        /// <summary>
        /// Backed by the record field spelled RepeatUtilTime, so renaming either side means
        /// updating this mapping.
        /// </summary>
        public DateTime RepeatUntilTime
        {
            get
            {
                return Record.RepeatUtilTime;
            }
            set
            {
                Record.RepeatUtilTime = value;
            }
        }

        public string Notes
        {
            get
            {
                return Record.Notes;
            }
            set
            {
                Record.Notes = value;
            }
        }

        public int CalendarId
        {
            get
            {
                return Record.CalendarId;
            }
            set
            {
                Record.CalendarId = value;
            }
        }

        public string CalendarName
        {
            get
            {
                return Record.CalendarName;
            }
            set
            {
                Record.CalendarName = value;
            }
        }

        public CalendarEventStatus Status
        {
            get
            {
                return Record.Status;
            }
            set
            {
                Record.Status = value;
            }
        }

        public bool HasAlarm
        {
            get
            {
                return Record.HasAlarm;
            }
            set
            {
                Record.HasAlarm = value;
            }
        }

        public CalendarEventVisibility Visibility
        {
            get
            {
                return Record.Visibility;
            }
            set
            {
                Record.Visibility = value;
            }
        }

        /// <summary>
        /// Kept as a separate TimeSpan; nothing here derives it from StartTime and EndTime, or the
        /// other way round.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return Record.Duration;
            }
            set
            {
                Record.Duration = value;
            }
        }

        public bool AllDay
        {
            get
            {
                return Record.AllDay;
            }
            set
            {
                Record.AllDay = value;
            }
        }

        /// <summary>
        /// Despite the name, this returns the CalendarEventTransparency enum from the record's
        /// Transparency field, not a bool.
        /// </summary>
        public CalendarEventTransparency IsTransparency
        {
            get
            {
                return Record.Transparency;
            }
            set
            {
                Record.Transparency = value;
            }
        }

        /// <summary>
        /// Satisfies IIntIdKeyDataItem by reading and writing the record's Id field.
        /// </summary>
        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }

        /// <summary>
        /// AccountName and AccountType implement IAccount and pass through to the record unchanged.
        /// </summary>
        public string AccountName
        {
            get
            {
                return Record.AccountName;
            }
            set
            {
                Record.AccountName = value;
            }
        }

        public string AccountType
        {
            get
            {
                return Record.AccountType;
            }
            set
            {
                Record.AccountType = value;
            }
        }

        /// <summary>
        /// Stored next to Repeat, RepeatCount and RepeatUntilTime with no checks; this class does
        /// not interpret how they combine.
        /// </summary>
        public int Interval
        {
            get
            {
                return Record.Interval;
            }
            set
            {
                Record.Interval = value;
            }
        }

        /// <summary>
        /// OriginID and OriginDate are plain pass-throughs like the other properties.
        /// </summary>
        public int OriginID
        {
            get
            {
                return Record.OriginID;
            }
            set
            {
                Record.OriginID = value;
            }
        }

        public DateTime OriginDate
        {
            get
            {
                return Record.OriginDate;
            }
            set
            {
                Record.OriginDate = value;
            }
        }

        public int RepeatCount
        {
            get
            {
                return Record.RepeatCount;
            }
            set
            {
                Record.RepeatCount = value;
            }
        }
    }
}
