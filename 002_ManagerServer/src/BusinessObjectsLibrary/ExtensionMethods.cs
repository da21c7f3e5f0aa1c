/*
 * Extension methods on HttpHandler that identify the signed-in user from the "session" cookie and
 * work out what that user may do. GetCurrentUser does the lookup, and the other three methods
 * build on its result. In the Demo edition there is never a current user, yet every caller is
 * treated as an administrator with full access. The cookie holds a 22-character short-string user
 * key followed by a 22-character session token.
 */
using System;
using System.Linq;
using Manager;
using Manager.Model;

namespace ManagerServer.Extensions
{
	internal static class HttpHandlerExtensions
	{
		internal static bool IsAdministrator(this HttpHandler httpHandler)
		{
			if (httpHandler.Application.Edition == Edition.Demo)
				return true;

			var user = httpHandler.GetCurrentUser();

			return user != null && user.Type == UserType.Administrator;
		}

		internal static UserPermissions GetCurrentUserPermissions(this HttpHandler httpHandler)
		{
			var application = httpHandler.Application;

			if (application.Edition == Edition.Demo)
				return new UserPermissions() { AccessType = AccessType.FullAccess };

			var user = httpHandler.GetCurrentUser();

			if (user == null)
				return new UserPermissions() { AccessType = AccessType.None };

			if (user.Type == UserType.Administrator)
				return new UserPermissions() { AccessType = AccessType.FullAccess };

			// A user listed for the current business gets their stored UserPermissions record for
			// that business, or full access when no record exists. This branch requires FileID to
			// have a value.
			if (user.Businesses != null && user.Businesses.Contains(httpHandler.FileID.Value))
				return application.Objects.Get(Guid.Empty).OfType<UserPermissions>().SingleOrDefault(x => x.User == user.Key && x.Business == httpHandler.FileID.Value) ?? new UserPermissions() { AccessType = AccessType.FullAccess };

			return new UserPermissions() { AccessType = AccessType.None };
		}

		internal static User GetCurrentUser(this HttpHandler httpHandler)
		{
			if (httpHandler.Application.Edition == Edition.Demo)
				return null;

			var cookie = httpHandler.Request.Cookies["session"];

			if (cookie == null)
				return null;

			if (string.IsNullOrWhiteSpace(cookie.Value))
				return null;

			// Only lengths 44 and 88 are accepted, and in both cases only the first 44 characters
			// are read.
			if (cookie.Value.Length != (22 + 22) && cookie.Value.Length != (22 + 22) * 2)
				return null;

			var userKey = cookie.Value.Substring(0, 22).FromShortString();
			var session = cookie.Value.Substring(22, 22);

			var user = httpHandler.Application.Objects.Get(Guid.Empty).OfType<User>().SingleOrDefault(x => x.Key == userKey);

			if (user == null)
				return null;

			// The token must match the session stored on the user, so storing a new session on the
			// user rejects any cookie carrying the old one.
			if (user.Session != session)
				return null;

			return user;
		}

		/// <summary>
		/// Anonymous callers, Demo callers and non-restricted users pass silently, and only a
		/// Restricted user causes an exception.
		/// </summary>
		internal static void EnsureCurrentUserNotRestricted(this HttpHandler httpHandler)
		{
			var user = httpHandler.GetCurrentUser();

			if (user != null)
			{
				if (user.Type == UserType.Restricted)
					throw new Exception("Restricted");
			}
		}
	}

	
}
