namespace ManagerServer.Extensions
{
    using System.Linq;
    using Manager.Model;

    public static class AccountCodes
    {
        // whether any account of the business has a code (reports then offer to show them)
        public static bool AccountCodesInUse(HttpHandler httpHandler)
        {
            var objects = httpHandler.Objects.Get(httpHandler.FileID.Value);
            return objects.OfType<GeneralLedgerAccount>().Any(x => x.Code.HasValue) || objects.OfType<ControlAccount>().Any(x => x.Code.HasValue);
        }
    }
}
