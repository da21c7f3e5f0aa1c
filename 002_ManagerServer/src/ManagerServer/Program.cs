/*
 * Entry point that prints a banner and usage text, reads command-line switches, and then runs in
 * one of two modes. With -cloud it checks a subscription token stored in the data directory and
 * serves one site on port 443 named after that directory. In that mode it exits once the server
 * has been idle for more than twenty minutes. Otherwise it starts the server edition through the
 * HttpServer wrapper, which tries a list of ports until one binds, and then prints the chosen
 * port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace ManagerServer
{
    static class Program
    {
        public static void Main(string[] args)
        {
            var ports = new List<int>();

            // The default candidates are 8080 through 8099, twenty ports tried in order; -port
            // replaces the whole list with one value.
            for (int port = 8080; port < 8100; port++)
            {
                ports.Add(port);
            }

            // The default data directory is a Manager folder under local application data; -path
            // can replace it after the directory is checked to exist.
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Manager");

            Console.WriteLine("Manager Server [Version " + typeof(Program).Assembly.GetName().Version.ToString(3) + "]");
            // The year text is the digits 20 followed by the assembly's major version number.
            Console.WriteLine("Copyright (c) 20" + typeof(Program).Assembly.GetName().Version.Major + " QuavoBex.  All rights reserved.");
            Console.WriteLine();

            string executable = "ManagerServer.exe ";

            // A type named Mono.Runtime exists only under the Mono runtime, so the usage lines
            // then show the mono launcher prefix.
            if (Type.GetType("Mono.Runtime") != null)
            {
                executable = "mono ManagerServer.exe ";
            }

            Console.WriteLine("Syntax:");
            Console.WriteLine();
            Console.WriteLine("    " + executable + "[options]");
            Console.WriteLine();
            Console.WriteLine("Options:");
            Console.WriteLine();
            Console.WriteLine("    -port [number]     Set port on which HTTP server should listen on.");
            Console.WriteLine("    -path [directory]  Set directory where Manager should look for data.");
            Console.WriteLine("    -forum [address]   Set address of the forum whose latest topics the Forum page lists.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine();
            Console.WriteLine("    " + executable);
            Console.WriteLine("    " + executable + "-port 80");
            Console.WriteLine("    " + executable + "-port 80 -path \"" + path + "\"");
            Console.WriteLine();
            Console.WriteLine();

            // Each switch is found by exact, case-sensitive match on its first occurrence, and its
            // value is the next argument; for -port 80, the index is 0 and args[1] is 80.
            int cloud = Array.IndexOf<string>(args, "-cloud");
            int cloud2 = Array.IndexOf<string>(args, "-cloud2");
            int snapshot = Array.IndexOf<string>(args, "-snapshot");
            int https = Array.IndexOf<string>(args, "-https");
            int portIndex = Array.IndexOf<string>(args, "-port");
            int pathIndex = Array.IndexOf<string>(args, "-path");
            int prefixIndex = Array.IndexOf<string>(args, "-prefix");
            int forumIndex = Array.IndexOf<string>(args, "-forum");
            var overload = Array.IndexOf<string>(args, "-overload") != -1;
            var whitelabel = Array.IndexOf<string>(args, "-whitelabel") != -1;

            if (portIndex != -1)
            {
                try
                {
                    // Non-numeric text makes int.Parse throw, and a -port with nothing after it
                    // throws on the index; both cases land in the catch below.
                    int port = int.Parse(args[portIndex + 1]);

                    ports = new List<int>();
                    ports.Add(port);
                }
                catch
                {
                    Console.WriteLine("Error: Port invalid.");
                    Console.WriteLine();
                    Console.WriteLine("Press any key to exit...");
                    Console.ReadLine();
                    return;
                }
            }

            if (pathIndex != -1)
            {
                try
                {
                    var newPath = args[pathIndex + 1];

                    // The directory must already exist; it is never created here.
                    if (!Directory.Exists(newPath))
                    {
                        Console.WriteLine("Error: Path \"" + newPath + "\" not found.");
                        Console.WriteLine();
                        Console.WriteLine("Press any key to exit...");
                        Console.ReadLine();
                        return;
                    }

                    path = newPath;
                }
                catch
                {
                    // Reached when -path is the last argument, because args[pathIndex + 1] is then
                    // out of range.
                    Console.WriteLine("Error: Path invalid.");
                    Console.WriteLine();
                    Console.WriteLine("Press any key to exit...");
                    Console.ReadLine();
                    return;
                }
            }

            string prefix = null;

            if (prefixIndex != -1)
            {
                prefix = args[prefixIndex + 1];
            }

            var outsider = false;

            // -https takes no value; its presence alone makes the server-mode start request HTTPS,
            // and cloud mode ignores it.
            if (https != -1)
            {
                outsider = true;
            }

            // This runs after -path is handled, so the token and the domain come from the chosen
            // directory; -port, -https and -prefix play no part in this branch.
            if (cloud != -1)
            {
                var expired = false;

                // Any failure while reading the token or asking for its status is swallowed and
                // leaves expired false; only an explicit not-OK answer sets it.
                try
                {
                    var customerToken = File.ReadAllText(Path.Combine(path, "token"));
                    var client = new MyManager.Client();

                    if (!client.GetSubscriptionStatus(new MyManager.GetSubscriptionStatusRequest { CustomerToken = customerToken }).OK)
                    {
                        expired = true;
                    }
                }
                catch
                {
                }

                HttpApplication httpApplication = null;

                try
                {
                    httpApplication = new HttpApplication(Edition.Cloud, path, false, false, expired);
                    if (forumIndex != -1)
                        httpApplication.Forum = args[forumIndex + 1];
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    return;
                }

                // The last folder name of the data path becomes the domain, so a path ending in a
                // folder named site1 serves site1.
                string domain = new DirectoryInfo(path).Name;

                // This calls the framework server directly rather than the wrapper, so only port
                // 443 is tried.
                var httpServer = HttpFramework.HttpServer.Start(
                    httpApplication,
                    443,
                    true,
                    null,
                    null,
                    domain);

                Console.Title = "https://" + domain + " (Manager Server " + typeof(Program).Assembly.GetName().Version.ToString(3) + ")";

                Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] " + domain);

                // The check runs once a minute. Idle time above one minute is logged, and idle
                // time above twenty minutes ends the loop, so a check that sees 20.5 idle minutes
                // stops the server.
                while (true)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMinutes(1));
                    if (httpServer.Idle > TimeSpan.FromMinutes(1))
                    {
                        Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] Idle: " + (int)httpServer.Idle.TotalMinutes + " minutes");

                        if (httpServer.Idle > TimeSpan.FromMinutes(20))
                        {
                            break;
                        }
                    }
                }

                httpServer.Stop();

                return;
            }

            try
            {
                // Server mode passes the -overload and -whitelabel flags through and passes false
                // in the last position, where cloud mode passes the subscription result.
                var application = new HttpApplication(Edition.Server, path, overload, whitelabel, false);
                // If -forum is the last argument, the index throws and the general catch below
                // reports it.
                if (forumIndex != -1)
                    application.Forum = args[forumIndex + 1];

                var server = HttpServer.Start(
                    httpApplication: application,
                    ports: ports.ToArray(),
                    https: outsider,
                    prefix: prefix);

                // This may be any port from the list, not necessarily the first one.
                Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] HTTP server listening on port " + server.Port);
            }
            catch (IOException)
            {
                // Any IOException during setup is reported as an instance already running, and the
                // exception text is not shown.
                Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] Manager cannot start because it is already running.");
                Console.WriteLine();
                Console.WriteLine("Press any key to exit...");
                Console.ReadLine();
            }
            catch (HttpListenerException e)
            {
                // Reached, for example, when every candidate port failed; the message comes from
                // the last attempt.
                Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] Error: " + e.Message);
                Console.WriteLine();
                Console.WriteLine("Press any key to exit...");
                Console.ReadLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] " + e.Message + " (" + e.GetType().Name + ")");
                Console.WriteLine();
                Console.WriteLine("Press any key to exit...");
                Console.ReadLine();
            }
        }
    }
}
