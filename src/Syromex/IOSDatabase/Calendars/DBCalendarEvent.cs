/*
 * Holds one calendar event as public fields with no logic: the event row's columns, its location
 * text and its recurrence columns. Frequency, Interval and specifier have the types the numeric
 * GetCalendarEventRepeatType overload takes, and the date columns are kept as doubles.
 */
namespace Syromex.IOSDatabase.Calendars
{
    internal class DBCalendarEvent
    {
        //Events
        public int ID;
        public int calendar_id;
        public string calendarName;
        public string summary;
        public string description;
        public string start_tz;
        public double start_date;
        public double end_date;
        public int all_day;
        public string url;
        public int birthday_id;
        public int hidden;
        public int has_recurrences;
        public int has_attendees;
        public int priority;
        public double due_date;
        public int due_all_day;
        public double completion_date;

        //Locations
        public string Location;

        //Reccurrences
        public int Frequency;
        public int Interval;
        public double Recurrence_End_Date;
        public int orig_item_id;
        public double orig_date;
        public int Recurrence_Cout;
        public int weekStart;
        public string specifier;
    }
}
