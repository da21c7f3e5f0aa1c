namespace HttpFramework
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using HttpFramework.Html;

    // A page: served at ~/ + the kebab-case of its class name, with the query string bound to its public fields,
    // then Get, Post, Put or Delete run by the request's method.
    public abstract class HttpHandler : HtmlWriter
    {
        static readonly ConcurrentDictionary<Guid, string> referrers = new ConcurrentDictionary<Guid, string>();

        public HttpRequest Request { get; set; }

        public HttpResponse Response { get; set; }

        public HttpApplication Application { get; set; }

        public virtual void Get()
        {
            Response.StatusCode = 405;
        }

        public virtual void Post()
        {
            Response.StatusCode = 405;
        }

        public virtual void Put()
        {
            Response.StatusCode = 405;
        }

        public virtual void Delete()
        {
            Response.StatusCode = 405;
        }

        public override void Write(string text)
        {
            Response.Write(text);
        }

        // one line of tab-separated values (line breaks in a value become spaces, tabs are dropped)
        public void WriteValues(string[] values)
        {
            Write(string.Join("\t", values.Select(x => (x ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace("\t", ""))) + "\r\n");
        }

        public static string GetName(Type type)
        {
            return Regex.Replace(type.Name, "(?<=[a-z0-9])([A-Z])|(?<=[A-Z])([A-Z][a-z])", "-$1$2").ToLowerInvariant();
        }

        // The page's address, relative to the application's root, with its public fields as the query string (an empty
        // Guid left out, so that a key can be appended to a referrer).
        public string ToUrl()
        {
            var name = GetName(GetType());
            var query = string.Join("&", Serialization.Members(GetType())
                .Where(x => Serialization.IsSimple(x is FieldInfo ? ((FieldInfo)x).FieldType : ((PropertyInfo)x).PropertyType))
                .Select(x => new { x.Name, Value = x is FieldInfo ? ((FieldInfo)x).GetValue(this) : ((PropertyInfo)x).GetValue(this) })
                .Where(x => x.Value != null && !Guid.Empty.Equals(x.Value))
                .Select(x => x.Name + "=" + Uri.EscapeDataString(Serialization.ToString(x.Value))));
            if (name == "default")
                name = ".";
            return query.Length == 0 ? name : name + "?" + query;
        }

        // A key to this page's address, for a later page to return to (UrlFromGuid).
        public Guid ToReferrer()
        {
            var url = ToUrl();
            var key = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(url)));
            referrers[key] = url;
            return key;
        }

        public static string UrlFromGuid(Guid referrer)
        {
            string url;
            return referrers.TryGetValue(referrer, out url) ? url : null;
        }
    }
}
