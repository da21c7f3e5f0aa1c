/*
 * Reads the file's lock date from the LockDate object stored under its fixed key, returning null
 * when there is none.
 */
using System.Linq;

namespace ManagerServer.Extensions
{
    internal static class LockDate
    {
        internal static System.DateTime? GetLockDate(this HttpHandler httpHandler)
        {
            var x = httpHandler.Objects.Get(httpHandler.FileID.Value).OfType<Manager.Model.LockDate>().SingleOrDefault(x2 => x2.Key == Manager.Serialization.LockDate);

            if (x == null)
                return null;

            return x.Date;
        }
    }
}
