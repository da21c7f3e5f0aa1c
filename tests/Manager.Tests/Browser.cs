// The server keeps some state in statics (the language of Strings, the time zone): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Manager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using HttpFramework;
    using ManagerServer;

    // Sends requests to the server's HttpApplication as the running server does, keeping the session cookie.
    public sealed class Browser : IDisposable
    {
        /// <summary>
        /// A folder unique to each Browser under the temp path, so every instance gets its own
        /// server data. Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "manager-tests-" + Guid.NewGuid());

        /// <summary>
        /// Public and writable so that a test can swap in an application of another edition over
        /// the same Folder.
        /// </summary>
        public ManagerServer.HttpApplication Application;

        /// <summary>
        /// The latest session cookie the server handed out, sent with every later request.
        /// </summary>
        public Cookie Session;

        public Browser()
        {
            Directory.CreateDirectory(Folder);
            Application = new ManagerServer.HttpApplication(Edition.Server, Folder);
        }

        public HttpResponse Get(string url)
        {
            return Send("GET", url, new Dictionary<string, string>());
        }

        public HttpResponse Post(string url, params (string, string)[] fields)
        {
            return Send("POST", url, fields.ToDictionary(x => x.Item1, x => x.Item2));
        }

        /// <summary>
        /// Builds a framework request from a relative url. The url is resolved against a fixed base
        /// URI, its path gets a "~" prefix as the app-relative path, and its query string is copied
        /// into QueryString one key at a time. Files defaults to an empty list. If the response
        /// sets no "session" cookie, the earlier one is kept, so the login carries across requests.
        /// </summary>
        public HttpResponse Send(string method, string url, Dictionary<string, string> form, List<HttpFile> files = null)
        {
            var uri = new Uri(new Uri("http://localhost:8080/"), url);
            var request = new HttpRequest { HttpMethod = method, Url = uri, AppRelativeCurrentExecutionFilePath = "~" + uri.AbsolutePath, Form = form, Files = files ?? new List<HttpFile>() };
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            foreach (var key in query.AllKeys)
                request.QueryString[key] = query[key];
            if (Session != null)
                request.Cookies.Add(Session);
            var response = Application.ProcessRequest(request);
            Session = response.Cookies["session"] ?? Session;
            return response;
        }

        public string Text(HttpResponse response)
        {
            // Decodes the whole response body as UTF-8.
            return Encoding.UTF8.GetString(response.Body.ToArray());
        }

        public void LogIn(string password = "")
        {
            // Logs in as administrator; the default password is empty.
            Post("login", ("Username", "administrator"), ("Password", password));
        }

        public Guid CreateBusiness(string name)
        {
            // The create-business page answers with the new business key as plain text. Guid.Parse
            // throws if anything else comes back.
            return Guid.Parse(Text(Post("create-business", ("Name", name))));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
