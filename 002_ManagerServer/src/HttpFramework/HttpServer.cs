/*
 * Hosts an HttpApplication. On systems other than Windows, Start hands HTTPS to TlsServer.
 * Otherwise it opens an HttpListener whose Listen loop accepts requests and serves each on the
 * thread pool. Serve converts the listener request with ToRequest, runs the application and copies
 * the buffered HttpResponse out. Listen stamps lastRequest, TlsServer gets a callback that sets
 * it, and Idle measures from it.
 */
namespace HttpFramework
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    // Serves an HttpApplication with System.Net.HttpListener. The listening thread is a foreground thread,
    // so the process keeps running after Main returns, until Stop.
    public sealed class HttpServer
    {
        readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Set only for HTTPS on systems other than Windows. Then the listener stays unused, and
        /// Stop ends this instead.
        /// </summary>
        Microsoft.AspNetCore.Builder.WebApplication tls;

        HttpApplication application;

        string prefix;

        /// <summary>
        /// Set at creation, so Idle counts from start until a request arrives.
        /// </summary>
        DateTime lastRequest = DateTime.UtcNow;

        public int Port { get; private set; }

        public TimeSpan Idle
        {
            get { return DateTime.UtcNow - lastRequest; }
        }

        HttpServer()
        {
        }

        // Throws HttpListenerException when the port is taken.
        public static HttpServer Start(HttpApplication httpApplication, int port, bool https = false, string prefix = null, string certificate = null, string domain = null)
        {
            // Null or "/" give "/", while "app" or "/app/" give "/app/". HttpListener prefixes
            // must end in a slash, and ToRequest strips this one by length.
            var server = new HttpServer { application = httpApplication, Port = port, prefix = "/" + (prefix ?? "").Trim('/') };
            if (server.prefix != "/")
                server.prefix += "/";
            if (https && !OperatingSystem.IsWindows())
            {
                server.tls = TlsServer.Start(httpApplication, port, server.prefix, domain, () => server.lastRequest = DateTime.UtcNow);
                return server;
            }
            server.listener.Prefixes.Add((https ? "https://" : "http://") + (domain ?? "*") + ":" + port + server.prefix);
            server.listener.Start();
            new Thread(server.Listen) { IsBackground = false }.Start();
            return server;
        }

        public void Stop()
        {
            // Stopping the listener makes the blocked GetContext throw, which ends Listen.
            if (tls != null)
                tls.StopAsync().GetAwaiter().GetResult();
            else
                listener.Stop();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                lastRequest = DateTime.UtcNow;
                // Serving on the thread pool keeps a slow handler from delaying acceptance of the
                // next request.
                Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                var response = application.ProcessRequest(ToRequest(context.Request));
                var output = context.Response;
                output.StatusCode = response.StatusCode;
                if (response.RedirectLocation != null)
                {
                    output.StatusCode = 302;
                    // Relative locations resolve against the request URL, so location "list" on a
                    // request for /app/edit redirects to /app/list.
                    output.RedirectLocation = new Uri(context.Request.Url, response.RedirectLocation).ToString();
                }
                output.ContentType = response.ContentType;
                if (response.CacheControl != null)
                    output.Headers["Cache-Control"] = response.CacheControl;
                if (response.ContentDisposition != null)
                    output.Headers["Content-Disposition"] = response.ContentDisposition;
                // Only the name, the value, Path=/ and, when set, Expires in the "R" format in UTC
                // are sent.
                foreach (Cookie cookie in response.Cookies)
                    output.Headers.Add("Set-Cookie", cookie.Name + "=" + cookie.Value + "; Path=/" + (cookie.Expires != DateTime.MinValue ? "; Expires=" + cookie.Expires.ToUniversalTime().ToString("R") : ""));
                var body = response.Body.ToArray();
                output.ContentLength64 = body.Length;
                output.OutputStream.Write(body, 0, body.Length);
                output.Close();
            }
            catch (Exception e)
            {
                // Errors from binding, the handler or sending are logged, and the connection is
                // aborted without a response. An exception from Abort is ignored.
                Console.WriteLine(e);
                try
                {
                    context.Response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        HttpRequest ToRequest(HttpListenerRequest input)
        {
            var path = input.Url.AbsolutePath;
            // For example, prefix "/app/" turns "/app/list" into "list". A path shorter than the
            // prefix gives the root.
            path = path.Length >= prefix.Length ? path.Substring(prefix.Length) : "";
            var request = new HttpRequest
            {
                HttpMethod = input.HttpMethod,
                Url = input.Url,
                AppRelativeCurrentExecutionFilePath = "~/" + Uri.UnescapeDataString(path),
                Cookies = input.Cookies,
                Headers = input.Headers
            };
            var query = HttpUtility.ParseQueryString(input.Url.Query);
            // Nameless keys are dropped. A repeated key gives its values joined by commas, so
            // "a=1&a=2" gives "1,2".
            foreach (var key in query.AllKeys.Where(x => x != null))
                request.QueryString[key] = query[key];
            if (input.HasEntityBody)
            {
                // The network stream can be read only once, so it is buffered and InputStream and
                // FormParser share the same bytes.
                var body = new MemoryStream();
                input.InputStream.CopyTo(body);
                request.InputStream = new MemoryStream(body.ToArray());
                FormParser.Parse(input.ContentType, body.ToArray(), request);
            }
            return request;
        }
    }
}
