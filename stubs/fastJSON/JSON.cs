// Stand-in for the fastJSON library (not served by the package registry), used by the Forum page to read the
// forum feed. It hands the work to System.Text.Json and fills the public fields of T, names matched case-insensitively.
namespace fastJSON
{
    using System.Text.Json;

    public static class JSON
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
        };

        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
