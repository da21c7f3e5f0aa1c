/*
 * Serves an administrator-only browser over the object store. Get first calls IsAuth and stops
 * when it fails. It then branches on the length and prefix of the path left after the objects
 * prefix. An empty remainder lists object types from the Guid.Empty store, each linked by its
 * serialization GUID, with businesses nested under their type. One-segment and three-segment
 * remainders select one type's objects and set a JSON content type. A two-segment remainder lists
 * the types held in the store opened with the given key.
 */
using System;
using System.Linq;
using Manager.Model;

namespace ManagerServer.HttpHandlers
{
    sealed class Objects : HtmlResource
    {
        // ============================================
        // Overrides
        // ============================================

        /// <summary>
        /// Process GET request.
        /// </summary>
        public override void Get()
        {
            if (!IsAuth())
                return;

            // Strips the 9-character app-relative prefix, so "~/objects/<guid>" leaves "/<guid>"
            // and "~/objects" leaves an empty string.
            var url = Request.AppRelativeCurrentExecutionFilePath.Substring("~/objects".Length);

            if (String.IsNullOrWhiteSpace(url))
            {
                var objects = Objects.Get(Guid.Empty);

                var groups = objects.GroupBy(x => x.GetType()).ToDictionary(x => x.Key, x => x.Count());

                using (Ul())
                {
                    foreach (var group in from x in groups orderby x.Key.Name select x)
                    {
                        if (group.Value == 0)
                            continue;

                        // Schema, Installation, License and TaxReportDefinition are left out of
                        // this listing even when objects of those types exist.
                        if (group.Key == typeof(Manager.Model.Schema))
                            continue;

                        if (group.Key == typeof(Manager.Model.Installation))
                            continue;

                        if (group.Key == typeof(Manager.Model.License))
                            continue;

                        if (group.Key == typeof(Manager.Model.TaxReportDefinition))
                            continue;

                        // The link carries the type's serialization GUID, which the 37-character
                        // branch turns back into a type with GetTypeByGuid.
                        var groupGuid = Manager.Serialization.GetGuidByType(group.Key);

                        using (Li())
                        {
                            using (A("/objects/" + groupGuid))
                                Write(group.Key.Name);

                            if (group.Key == typeof(Manager.Model.Business))
                            {
                                using (Ul())
                                {
                                    // Reads the store again and links each business by its Key
                                    // under its type's GUID, HTML-encoding the name.
                                    foreach (var business in Objects.Get(Guid.Empty).OfType<Manager.Model.Business>())
                                    {
                                        using (A("/objects/" + groupGuid + "/" + business.Key))
                                        using (Li())
                                            Write(System.Net.WebUtility.HtmlEncode(business.Name));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (url.Length == 37)
            {
                // 37 characters is one slash plus a 36-character hyphenated GUID; Substring(1)
                // drops the slash, and Guid.Parse throws on a malformed value.
                var groupGuid = Guid.Parse(url.Substring(1));

                var group = Manager.Serialization.GetTypeByGuid(groupGuid);

                var objects = Objects.Get(Guid.Empty).Where(x => x.GetType().Equals(group)).ToArray();

                Response.ContentType = "application/json";
            }
            else if (url.StartsWith("/3dd0b8c5-72a0-4257-8857-557bed47a59d") && url.Length == 74)
            {
                // The remainder is slash, fixed GUID, slash, key, giving 1 + 36 + 1 + 36 = 74
                // characters, so the key starts at index 38 and selects which store is read.
                var authKey = Guid.Parse(url.Substring(38));

                var groups = Objects.Get(authKey).GroupBy(x => x.GetType()).ToDictionary(x => x.Key, x => x.Count());

                using (Ul())
                {
                    foreach (var group in from x in groups orderby x.Key.Name select x)
                    {
                        if (group.Value == 0)
                            continue;

                        if (group.Key == typeof(Manager.Model.Schema))
                            continue;

                        // Unlike the Guid.Empty listing, this one hides only Schema and types in
                        // the Obsolete model namespace.
                        if (group.Key.FullName.StartsWith("Manager.Model.Obsolete."))
                            continue;

                        var groupGuid = Manager.Serialization.GetGuidByType(group.Key);

                        using (Li())
                        using (A("/objects/3dd0b8c5-72a0-4257-8857-557bed47a59d/" + authKey + "/" + groupGuid))
                            Write(group.Key.Name);
                    }
                }
            }
            else if (url.StartsWith("/3dd0b8c5-72a0-4257-8857-557bed47a59d") && url.Length == 37 + 37 + 37)
            {
                // At 111 characters the key spans indexes 38 to 73, a slash sits at 74, and the
                // type GUID starts at 75 (38 + 37).
                var authKey = Guid.Parse(url.Substring(38, 36));

                var groupGuid = Guid.Parse(url.Substring(38 + 37));

                var group = Manager.Serialization.GetTypeByGuid(groupGuid);

                var objects = Objects.Get(authKey).Where(x => x.GetType().Equals(group)).ToArray();

                Response.ContentType = "application/json";
            }
        }

        /// <summary>
        /// Returns true only when the Basic user exists once, is an Administrator and matches the
        /// stored BCrypt hash; each rejection sets 401.
        /// </summary>
        private bool IsAuth()
        {
            if (!Request.Headers.AllKeys.Contains("Authorization"))
            {
                Response.StatusCode = 401;
                return false;
            }

            var auth = Request.Headers["Authorization"].Split(' ');
            if (auth[0] != "Basic")
            {
                Response.StatusCode = 401;
                return false;
            }

            // Splits on the first colon only, so "admin:a:b" gives the password "a:b"; invalid
            // Base64 makes FromBase64String throw a FormatException.
            var userPass = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(auth[1])).Split(new[] { ':' }, 2);
            if (userPass.Length != 2)
            {
                Response.StatusCode = 401;
                return false;
            }
            var username = userPass[0];
            var password = userPass[1];

            // SingleOrDefault yields null when no user has this name and throws when more than one
            // does.
            var user = Objects.Get(Guid.Empty).OfType<User>().SingleOrDefault(x => x.Username == username);

            if (user == null)
            {
                Response.StatusCode = 401;
                return false;
            }

            if (user.Type != UserType.Administrator)
            {
                Response.StatusCode = 401;
                return false;
            }

            if (!BCrypt.Net.BCrypt.Verify(password, user.Password))
            {
                Response.StatusCode = 401;
                return false;
            }

            return true;
        }
    }
}
