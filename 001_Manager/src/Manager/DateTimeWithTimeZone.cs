namespace Manager
{
    using System;

    // The installation's time zone (Preferences), set for each request.
    public static class DateTimeWithTimeZone
    {
        public static TimeZoneInfo TimeZone = TimeZoneInfo.Local;

        public static DateTime Today
        {
            get { return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZone).Date; }
        }
    }
}
