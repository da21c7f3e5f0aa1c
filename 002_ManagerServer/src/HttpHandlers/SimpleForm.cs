/*
 * Abstract HtmlResource base that adds only a public AppendKeyToReferrer flag.
 */
using Manager.Globalization;

namespace ManagerServer.HttpHandlers
{
    abstract class SimpleForm : HtmlResource
    {
        public bool AppendKeyToReferrer;
    }
}
