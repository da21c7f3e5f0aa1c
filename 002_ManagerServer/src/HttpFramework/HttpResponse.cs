/*
 * Buffers a response in memory. Handlers set status and headers and write UTF-8 text into Body,
 * and HttpServer.Serve copies all of it out once the handler returns.
 */
namespace HttpFramework
{
    using System.IO;
    using System.Net;
    using System.Text;

    public sealed class HttpResponse
    {
        public int StatusCode = 200;

        public string ContentType = "text/html; charset=utf-8";

        /// <summary>
        /// HttpServer sends this with status 302.
        /// </summary>
        public string RedirectLocation;

        public string CacheControl;

        public string ContentDisposition;

        public CookieCollection Cookies = new CookieCollection();

        public readonly MemoryStream Body = new MemoryStream();

        public void Write(string text)
        {
            // Null text writes nothing.
            if (text == null)
                return;
            var bytes = Encoding.UTF8.GetBytes(text);
            Body.Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] bytes)
        {
            Body.Write(bytes, 0, bytes.Length);
        }
    }
}
