/*
 * Serves logo.png from the application base directory as a PNG that may be cached for 31536000
 * seconds (one year). When the file is missing, it returns with no body.
 */
using System;
using System.IO;

namespace ManagerServer.HttpHandlers.Preferences
{
	internal sealed class Logo : HttpHandler
	{
		public override void Get()
		{
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo.png");
			if (!File.Exists(path))
				return;

			var logo = File.ReadAllBytes(path);
			Response.ContentType = "image/png";
			Response.CacheControl = "public, max-age=31536000";
			Response.Write(logo);
		}
	}
}
