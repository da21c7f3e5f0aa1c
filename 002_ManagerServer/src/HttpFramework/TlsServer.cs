/*
 * Serves an HttpApplication over HTTPS through Kestrel. Start builds a slim host without logging
 * and listens on the port on every address, using a certificate from SelfSigned. Each request is
 * copied into the framework's HttpRequest and passed to ProcessRequest, and the returned status,
 * headers, cookies and body are written back. The host is running before Start returns.
 */
namespace HttpFramework
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Http.Extensions;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    // HTTPS for an HttpApplication where HttpListener serves no TLS (it takes its certificate from the system's
    // bindings only on Windows): Kestrel on the port, with a self-signed certificate for the domain made at the start.
    static class TlsServer
    {
        public static WebApplication Start(HttpApplication application, int port, string prefix, string domain, Action onRequest)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // A null domain becomes localhost. The certificate is made once, so every connection
            // uses it until a year after start.
            var tls = SelfSigned(domain ?? "localhost");
            builder.WebHost.ConfigureKestrel(options => options.ListenAnyIP(port, listen => listen.UseHttps(tls)));
            var web = builder.Build();
            web.Run(async context =>
            {
                // onRequest runs first for each request, before the body is read.
                onRequest();
                var input = context.Request;
                var body = new MemoryStream();
                // The body is buffered whole because the form parser and the request's InputStream
                // both need it.
                await input.Body.CopyToAsync(body);
                var url = new Uri(input.GetDisplayUrl());
                var path = input.Path.Value ?? "/";
                // The prefix is cut by length without checking that it matches. With prefix
                // "/app/", "/app/orders" gives "~/orders", and a path shorter than the prefix
                // gives "~/".
                path = path.Length >= prefix.Length ? path.Substring(prefix.Length) : "";
                var request = new HttpRequest { HttpMethod = input.Method, Url = url, AppRelativeCurrentExecutionFilePath = "~/" + Uri.UnescapeDataString(path), InputStream = new MemoryStream(body.ToArray()) };
                foreach (var header in input.Headers)
                    request.Headers[header.Key] = header.Value.ToString();
                foreach (var cookie in input.Cookies)
                    request.Cookies.Add(new Cookie(cookie.Key, cookie.Value));
                foreach (var value in input.Query)
                    request.QueryString[value.Key] = value.Value.ToString();
                if (body.Length > 0)
                    FormParser.Parse(input.ContentType, body.ToArray(), request);

                var response = application.ProcessRequest(request);
                var output = context.Response;
                // A redirect always goes out as 302, whatever StatusCode says. Its Location is
                // resolved against the request URL, so a relative location becomes absolute.
                output.StatusCode = response.RedirectLocation != null ? 302 : response.StatusCode;
                if (response.RedirectLocation != null)
                    output.Headers.Location = new Uri(url, response.RedirectLocation).ToString();
                output.ContentType = response.ContentType;
                if (response.CacheControl != null)
                    output.Headers.CacheControl = response.CacheControl;
                if (response.ContentDisposition != null)
                    output.Headers.ContentDisposition = response.ContentDisposition;
                // Every cookie gets Path=/ and Secure. Expires is written in RFC 1123 form only
                // when set; otherwise the cookie lasts for the browser session.
                foreach (Cookie cookie in response.Cookies)
                    output.Headers.Append("Set-Cookie", cookie.Name + "=" + cookie.Value + "; Path=/; Secure" + (cookie.Expires != DateTime.MinValue ? "; Expires=" + cookie.Expires.ToUniversalTime().ToString("R") : ""));
                await output.Body.WriteAsync(response.Body.ToArray());
            });
            // Blocking on StartAsync binds the port before Start returns.
            web.StartAsync().GetAwaiter().GetResult();
            // the host's console lifetime takes SIGINT and SIGTERM over: give them back, so that they end the process as
            // they end the HTTP server's; a foreground thread keeps the process running until Stop, as its listener does
            ((IDisposable)web.Services.GetService(typeof(IHostLifetime))).Dispose();
            new Thread(() => web.Lifetime.ApplicationStopped.WaitHandle.WaitOne()) { IsBackground = false }.Start();
            return web;
        }

        /// <summary>
        /// Makes a 2048-bit RSA certificate signed with SHA-256, with the domain as both subject
        /// and DNS name, valid from a day ago for a year. Exporting to PFX and loading it back
        /// gives a certificate with its own copy of the key, independent of the objects disposed
        /// here.
        /// </summary>
        static X509Certificate2 SelfSigned(string domain)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + domain, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(domain);
                request.CertificateExtensions.Add(names.Build());
                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            }
        }
    }
}
