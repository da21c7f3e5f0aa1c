/*
 * Builds a downloadable backup of the current business for users with full access. Each object
 * returned for the current file is serialized, and the two parts of the result are written one
 * after the other into a byte buffer. Each buffer is stored in a persistent dictionary under the
 * object's key, and the dictionary's bytes become an attachment named after the business.
 */
using Manager.Model;
using Manager.Persistence;
using ManagerServer.Extensions;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Web;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class Backup : HtmlResource
    {
        public override void Get()
        {
            // Without full access the method returns before any header or body is written.
            if (this.GetCurrentUserPermissions().AccessType != AccessType.FullAccess)
                return;

            var name = this.GetBusinessName();
            if (string.IsNullOrWhiteSpace(name)) name = Manager.Globalization.Strings.Unnamed;

            var extension = "manager";
            if (((HttpApplication)Application).Whitelabel) extension = "dat";

            Response.ContentType = "application/octet-stream";
            // The filename is percent-encoded after UTF-8''. For example, "Café" becomes
            // "Caf%C3%A9.manager".
            Response.ContentDisposition = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(name) + "." + extension;

            using (var dictionary = new PersistentDictionary())
            {
                foreach (var item in Objects.Get(FileID.Value))
                {
                    using (var file = new MemoryStream())
                    {
                        var data = Manager.Serialization.Serialize(item);
                        var writer = new BinaryWriter(file);

                        writer.Write(data.Item1.ToByteArray());
                        writer.Write(data.Item2);
                        // Flush pushes any bytes the writer holds into the stream before ToArray
                        // copies it.
                        writer.Flush();

                        dictionary.Put(item.Key, file.ToArray());
                    }
                }

                Response.Write(dictionary.ToArray());
            }
        }
    }
}
