/*
 * Deletes one record from a file's objects on POST, but answers HTTP 409 instead when any object
 * there still contains that key.
 */
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers
{
    internal sealed class FormDelete : HtmlResource
    {
        public Guid Key;

        public override void Post()
        {
            // A missing FileID falls back to Guid.Empty, both for this check and for the removal
            // below.
            if (Objects.Get(FileID ?? Guid.Empty).Any(x => x.Contains(Key)))
            {
                Response.StatusCode = 409;
                Response.Write("This record cannot be deleted because it is already referenced by another object.");
            }
            else
            {
                Objects.Remove(FileID ?? Guid.Empty, Key);
            }
        }
    }
}
