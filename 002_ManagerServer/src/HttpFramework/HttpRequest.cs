/*
 * Holds one request as plain public fields. HttpServer.ToRequest fills them, and the initializers
 * give a GET for the root with empty collections when a field is left unset.
 */
namespace HttpFramework
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;

    public sealed class HttpRequest
    {
        public string HttpMethod = "GET";

        public Uri Url;

        // "~/" followed by the path below the application's root, e.g. "~/reset-password-success"
        public string AppRelativeCurrentExecutionFilePath = "~/";

        /// <summary>
        /// Keys compare ignoring case, so Serialization.Bind finds "id" for a field named Id.
        /// </summary>
        public Dictionary<string, string> QueryString = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, string> Form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public List<HttpFile> Files = new List<HttpFile>();

        public CookieCollection Cookies = new CookieCollection();

        public NameValueCollection Headers = new NameValueCollection();

        public Stream InputStream = Stream.Null;
    }
}
