/*
 * Dispatches binary RPC calls. The static constructor scans the Manager.Rpc assembly once and
 * registers each contract type by its RpcContract GUID after checking its shape. Post
 * authenticates an administrator with Basic credentials and reads the target GUID from the query
 * string. It then deserializes the body with protobuf-net into the handler's Request type. Next it
 * calls Process on a fresh instance that shares this handler's Objects and writes the serialized
 * Response. Get lists the registered type names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Manager.Rpc;
using ProtoBuf;

namespace ManagerServer.HttpHandlers
{
    sealed class Rpc : HttpHandler
    {
        /// <summary>
        /// Reflection data cached per contract, so Post needs no further type lookups.
        /// </summary>
        sealed public class Handler
        {
            public Type Type;
            public Type RequestType;
            public Type ResponseType;
            public MethodInfo ProcessMethod;
        }

        /// <summary>
        /// Filled only by the static constructor and keyed by the contract GUID that clients put in
        /// the query string.
        /// </summary>
        static Dictionary<Guid, Handler> handlers = new Dictionary<Guid, Handler>();

        /// <summary>
        /// Any contract that breaks these rules throws here, so the type fails to initialize and no
        /// call is served; for example, two contracts sharing a GUID stop registration.
        /// </summary>
        static Rpc()
        {
            var rpc_types = typeof(Manager.Rpc.Rpc).Assembly.GetTypes()
                .Where(x => x.FullName.StartsWith("Manager.Rpc.")) // Optimalization
                .Where(x => !x.IsAbstract && !x.IsNested)
                .Where(x => x != typeof(RpcContractAttribute));
            foreach (var type in rpc_types)
            {
                // Single throws unless the type carries exactly one RpcContract attribute.
                var guid = type.GetCustomAttributes(false).OfType<RpcContractAttribute>().ToArray().OfType<RpcContractAttribute>().Single().Guid;
                var request_type = type.GetNestedType("Request");
                if (request_type == null)
                    throw new Exception("class Request missing in " + type.Name);
                var response_type = type.GetNestedType("Response");
                if (response_type == null)
                    throw new Exception("class Response missing in " + type.Name);
                // Process must be a public instance method that takes exactly one Request and
                // returns Response, matching the untyped Invoke in Post.
                var method = type.GetMethod("Process", BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                    throw new Exception("Process() missing in " + type.Name);
                var parameters = method.GetParameters();
                if (parameters.Length != 1 || parameters[0].ParameterType != request_type)
                    throw new Exception("Wrong request type for Process() in " + type.Name);
                if (method.ReturnType != response_type)
                    throw new Exception("Wrong response type for Process() in " + type.Name);
                if (handlers.ContainsKey(guid))
                    throw new Exception("Duplicate guid: " + guid.ToString());
                handlers.Add(guid, new Handler
                {
                    Type = type,
                    RequestType = request_type,
                    ResponseType = response_type,
                    ProcessMethod = method
                });
            }
        }
        
        public override void Get()
        {
            foreach (var handler in handlers.Values)
            {
                Write(handler.Type.Name);
                Write("<br />");
            }
        }

        public override void Post()
        {
            if (!Request.Headers.AllKeys.Contains("Authorization"))
            {
                Response.StatusCode = 401;
                return;
            }

            var auth = Request.Headers["Authorization"].Split(' ');
            if (auth[0] != "Basic")
            {
                Response.StatusCode = 401;
                return;
            }

            var userPass = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(auth[1])).Split(new[] { ':' }, 2);
            if (userPass.Length != 2)
            {
                Response.StatusCode = 401;
                return;
            }
            var username = userPass[0];
            var password = userPass[1];

            var user = Objects.Get(Guid.Empty).OfType<Manager.Model.User>().SingleOrDefault(x => x.Username == username);

            if (user == null)
            {
                Response.StatusCode = 401;
                return;
            }

            if (user.Type != Manager.Model.UserType.Administrator)
            {
                Response.StatusCode = 401;
                return;
            }

            if (!BCrypt.Net.BCrypt.Verify(password, user.Password))
            {
                Response.StatusCode = 401;
                return;
            }
            
            // The query must be "?<guid>"; Substring(1) drops the question mark. A missing or
            // unparsable GUID gives 400, and an unknown one gives 404.
            if (String.IsNullOrWhiteSpace(Request.Url.Query))
            {
                Response.StatusCode = 400;
                return;
            }

            Guid guid;
            if (!Guid.TryParse(Request.Url.Query.Substring(1), out guid))
            {
                Response.StatusCode = 400;
                return;
            }

            if (!handlers.ContainsKey(guid))
            {
                Response.StatusCode = 404;
                return;
            }

            var handler = handlers[guid];

            // A new instance is created for each call, and Objects is assigned before Process
            // runs.
            var rpc = (Manager.Rpc.Rpc)Activator.CreateInstance(handler.Type);
            rpc.Objects = Objects;

            var request_ms = ToMemoryStream(Request.InputStream);

            var request = Serializer.NonGeneric.Deserialize(handler.RequestType, request_ms);

            // MethodInfo.Invoke wraps any exception thrown by Process in a
            // TargetInvocationException.
            var response = handler.ProcessMethod.Invoke(rpc, new object[] { request });

            if (response == null)
                throw new NullReferenceException("response");

            var ms = new MemoryStream();
            Serializer.NonGeneric.Serialize(ms, response);

            Response.Write(ms.ToArray());
            Response.StatusCode = 200;
        }

        /// <summary>
        /// Copies the whole stream in 65535-byte chunks until Read returns 0, then rewinds to
        /// position 0 so the deserializer reads from the start.
        /// </summary>
        public static MemoryStream ToMemoryStream(Stream s)
        {
            var ms = new MemoryStream();
            byte[] buffer = new byte[65535];

            int l = 0;

            do
            {
                l = s.Read(buffer, 0, 65535);
                ms.Write(buffer, 0, l);
            } while (l > 0);

            ms.Flush();
            ms.Position = 0;
            return ms;
        }
    }
}
