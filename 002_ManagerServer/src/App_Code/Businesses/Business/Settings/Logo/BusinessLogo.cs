/*
 * Serves the stored logo image for one business over HTTP. It looks up the Logo whose Key matches
 * among the objects of FileID, and writes nothing when there is no match or the content is empty.
 * Otherwise it writes the bytes with a cleaned image content type and a one-year public cache
 * header.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo
{
    using System;
    using System.Linq;
    using HttpFramework;
    using Manager.Model;

    internal sealed class BusinessLogo : ManagerServer.HttpHandlers.HttpHandler
    {
        public Guid Key;

        public override void Get()
        {
            var logo = Application.Objects.Get(FileID.Value).OfType<Logo>().SingleOrDefault(x => x.Key == Key);
            if (logo == null) return;

            if (logo.Content == null || logo.Content.Length == 0) return;

            Response.ContentType = GetImageContentType(logo.ContentType);

            Response.CacheControl = "public, max-age=31536000";

            Response.Write(logo.Content);
        }

        private static string GetImageContentType(string contentType)
        {
            // Only the media type before any parameters is kept, lowercased; for example
            // "Image/PNG; q=1" becomes "image/png". Non-image types and anything containing "svg"
            // become application/octet-stream.
            var mediaType = (contentType ?? string.Empty).Split(';')[0].Trim().ToLowerInvariant();

            if (mediaType.StartsWith("image/", StringComparison.Ordinal) && !mediaType.Contains("svg"))
            {
                return mediaType;
            }

            return "application/octet-stream";
        }
    }
}
