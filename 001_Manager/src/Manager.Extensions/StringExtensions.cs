/*
 * Extension method that formats a composite format string with its arguments using the current
 * culture's formatting rules.
 */
namespace Manager.Extensions
{
    using System.Globalization;

    public static class StringExtensions
    {
        // string.Format in the current culture
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
