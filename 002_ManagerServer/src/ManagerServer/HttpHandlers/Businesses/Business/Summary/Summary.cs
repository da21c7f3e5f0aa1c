namespace ManagerServer.HttpHandlers.Businesses.Business.Summary
{
    using Manager.Globalization;

    // The first tab of a business, where opening a business lands.
    internal sealed class Summary : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Strings.Summary))
            {
            }
        }
    }
}
