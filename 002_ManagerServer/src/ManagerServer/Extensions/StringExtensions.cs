namespace ManagerServer.Extensions
{
    using System.Text.Json;

    public static class StringExtensions
    {
        // a JavaScript string literal, quotes included, safe inside a script element
        public static string EncodeJsString(this string value)
        {
            return JsonSerializer.Serialize(value);
        }

        public static string IfEmptyReplaceWith(this string value, string replacement)
        {
            return string.IsNullOrWhiteSpace(value) ? replacement : value;
        }
    }
}
