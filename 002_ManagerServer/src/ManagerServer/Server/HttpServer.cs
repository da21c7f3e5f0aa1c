/*
 * Wraps the framework server to add port fallback: Start tries the given ports in order and keeps
 * the first one that binds. An HttpListenerException moves on to the next port after a
 * one-millisecond pause. A failure on the last port, or any other exception, reaches the caller.
 * Port and Stop pass straight through to the framework server that bound.
 */
using System;
using System.Net;
using System.Threading;

namespace ManagerServer
{
    public sealed class HttpServer
    {
        HttpApplication httpApplication = null;
        HttpFramework.HttpServer httpServer;

        /// <summary>
        /// Private, so instances come only from Start, which returns one only after a bind has
        /// succeeded; httpServer is therefore set whenever Port or Stop runs.
        /// </summary>
        HttpServer()
        {
        }

        public static HttpServer Start(HttpApplication httpApplication = null, int[] ports = null, bool https = false, string prefix = null)
        {
            var server = new HttpServer();
            server.httpApplication = httpApplication;

            // Checked before any bind is attempted; a null or empty array throws
            // ArgumentException.
            if (ports == null || ports.Length == 0)
            {
                throw new ArgumentException("ports");
            }

            // With ports 8080, 8081 and 8082 where the first two are taken, the third attempt
            // succeeds and returns.
            for (var port = 0; port < ports.Length; port++)
            {
                try
                {
                    server.httpServer = HttpFramework.HttpServer.Start(
                        httpApplication: server.httpApplication,
                        port: ports[port],
                        https: https,
                        prefix: prefix);
                    return server;
                }
                catch (HttpListenerException)
                {
                    Thread.Sleep(1);

                    if (port + 1 < ports.Length)
                    {
                        continue;
                    }

                    throw;
                }
            }

            return server;
        }

        public int Port
        {
            get
            {
                return httpServer.Port;
            }
        }

        public void Stop()
        {
            httpServer.Stop();
        }
    }
}
