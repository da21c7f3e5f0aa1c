namespace ManagerServer.Extensions
{
    using System;
    using System.Threading;

    public static class DateExtensions
    {
        // the date in the short date format of the chosen date and number format
        public static string ToLocalShortDisplayString(this DateTime date)
        {
            return date.ToString("d", Thread.CurrentThread.CurrentCulture);
        }

        public static string ToLocalShortDisplayString(this DateTime? date)
        {
            return date == null ? string.Empty : date.Value.ToLocalShortDisplayString();
        }
    }
}
