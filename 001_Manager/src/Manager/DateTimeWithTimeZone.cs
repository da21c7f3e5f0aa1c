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

        // a date kept in UTC, as the installation's time zone shows it
        public static DateTime ToLocalTime(DateTime date)
        {
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();
            return TimeZoneInfo.ConvertTimeFromUtc(date, TimeZone);
        }
    }
}
