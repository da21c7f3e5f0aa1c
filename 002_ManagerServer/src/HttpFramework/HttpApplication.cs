/*
 * Sends each request either to an embedded assembly resource or to a new instance of a handler
 * class found by the constructor's reflection scan. For a handler, ProcessRequest sets Request,
 * Response and Application, binds the query string, then calls the entry point for the request's
 * method. It returns the filled HttpResponse to the caller, which sends it.
 */
namespace HttpFramework
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    // Routes ~/kebab-case-name to the handler class of that name in the root namespace, with the query string bound
    // to its public fields (a page parses its posted form itself), and ~/resources/... to the assembly's embedded
    // resources.
    public abstract class HttpApplication
    {
        readonly Assembly assembly;

        /// <summary>
        /// Keyed by HttpHandler.GetName and compared ignoring case, so class EditAccount answers
        /// both "edit-account" and "Edit-Account".
        /// </summary>
        readonly Dictionary<string, Type> handlers;

        protected HttpApplication(Assembly assembly, string rootNamespace)
        {
            this.assembly = assembly;
            // Activator.CreateInstance needs the public parameterless constructor. Two classes
            // that give the same name key make ToDictionary throw.
            handlers = assembly.GetTypes()
                .Where(x => typeof(HttpHandler).IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null)
                .Where(x => x.Namespace != null && (x.Namespace == rootNamespace || x.Namespace.StartsWith(rootNamespace + ".")))
                .ToDictionary(x => HttpHandler.GetName(x), StringComparer.OrdinalIgnoreCase);
        }

        // the handler class served at ~/ + path, or null
        protected Type GetHandlerType(string path)
        {
            Type type;
            return handlers.TryGetValue(path.Length == 0 ? "default" : path, out type) ? type : null;
        }

        public virtual HttpResponse ProcessRequest(HttpRequest request)
        {
            var response = new HttpResponse();
            // Strips "~/". The root becomes "", which is looked up as "default".
            var path = request.AppRelativeCurrentExecutionFilePath.Substring(2);

            if (path.StartsWith("resources/"))
            {
                // The path itself is the resource name. A missing resource gives 404 with an empty
                // body.
                var stream = assembly.GetManifestResourceStream(path);
                if (stream == null)
                {
                    response.StatusCode = 404;
                    return response;
                }
                using (stream)
                    stream.CopyTo(response.Body);
                response.ContentType = ContentType(path);
                return response;
            }

            Type type;
            if (!handlers.TryGetValue(path.Length == 0 ? "default" : path, out type))
            {
                response.StatusCode = 404;
                response.Write("<html><body><h1>Not Found</h1></body></html>");
                return response;
            }

            // A new instance is made per request, so fields carry no state between requests.
            var handler = (HttpHandler)Activator.CreateInstance(type);
            handler.Request = request;
            handler.Response = response;
            handler.Application = this;
            // Binding happens after Request and Response are set and before the method runs, so
            // Get and the others see the fields. A malformed value throws out of ProcessRequest.
            Serialization.Bind(handler, request.QueryString, "");

            // Matching is case-sensitive. HEAD, PATCH or any other method runs Get.
            switch (request.HttpMethod)
            {
                case "POST":
                    handler.Post();
                    break;
                case "PUT":
                    handler.Put();
                    break;
                case "DELETE":
                    handler.Delete();
                    break;
                default:
                    handler.Get();
                    break;
            }
            return response;
        }

        /// <summary>
        /// The extension is lower-cased, so "LOGO.PNG" gives image/png. Unknown extensions give
        /// application/octet-stream.
        /// </summary>
        static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".jpg": return "image/jpeg";
                case ".ico": return "image/x-icon";
                case ".svg": return "image/svg+xml";
                case ".woff": return "font/woff";
                case ".woff2": return "font/woff2";
                case ".ttf": return "font/ttf";
                case ".eot": return "application/vnd.ms-fontobject";
                default: return "application/octet-stream";
            }
        }
    }
}
