/*
 * Formats a billable time entry as localized hours and minutes text joined by a space. For
 * example, Hours 2 and Minutes 30 give both formatted parts. A null or zero part is left out, and
 * null is returned when both are.
 */
using Manager.Model;
using Res = Manager.Globalization.Strings;

namespace ManagerServer.Extensions
{
    public static class BillableEntryExtensions
    {
        public static string GetTimeSpent(this BillableTimeEntry o)
        {
            string res = null;
            if (o.Hours.HasValue && o.Hours.Value != 0)
                res = string.Format(Res.XxxHours, o.Hours.Value.ToString());

            if (o.Minutes.HasValue && o.Minutes.Value != 0)
            {
                if (res != null)
                    res += " ";

                res += string.Format(Res.XxxMinutes, o.Minutes.Value.ToString());
            }

            return res;
        }
    }
}
