using System;

namespace App.Sms
{
    /// <summary>
    /// The part's string resources (the calendars' namespaces and their default account), which are not part of
    /// this source: each lookup stops there.
    /// </summary>
    internal static class Strings
    {
        internal static string MEDIA_CALENDARS
        {
            get { return Resource("MEDIA_CALENDARS"); }
        }

        internal static string MEDIA_EVENTS
        {
            get { return Resource("MEDIA_EVENTS"); }
        }

        internal static string CALENDAR_DEFAUT_ACCOUNT_TYPE
        {
            get { return Resource("CALENDAR_DEFAUT_ACCOUNT_TYPE"); }
        }

        internal static string CALENDAR_DEFAUT_ACCOUNT_NAME
        {
            get { return Resource("CALENDAR_DEFAUT_ACCOUNT_NAME"); }
        }

        private static string Resource(string name)
        {
            throw new NotSupportedException("The string resources are not part of this source (" + name + ").");
        }
    }
}
