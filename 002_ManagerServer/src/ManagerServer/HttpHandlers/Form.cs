/*
 * Holds the optional key and referrer fields that form resources share.
 */
using System;

namespace ManagerServer.HttpHandlers
{
    internal abstract class Form : HtmlResource
    {
        public bool AppendKeyToReferrer;
        public Guid? Referrer;
        
        public Guid? Key;
    }
}
