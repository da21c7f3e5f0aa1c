/*
 * Lists a business's capital subaccounts as a one-column Table2 page sorted by name. The New
 * button opens a blank CapitalSubaccountForm, and each row's Edit link opens the same form with
 * that subaccount's Key. Both carry this page's referrer.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.CapitalSubaccounts
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;

    // Settings, Capital subaccounts: the subaccounts every member's capital account is split into.
    sealed class CapitalSubaccounts : Table2
    {
        protected override string GetTitle()
        {
            return Strings.CapitalSubaccounts;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.SubAccount, HttpHandler = new CapitalSubaccountForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[] { new Column { Name = Strings.Name } };
        }

        protected override Row[] GetRows()
        {
            // Computed once and shared by every row's edit form, rather than once per row.
            var referrer = ToReferrer();
            return Objects.Get(FileID.Value).OfType<CapitalSubaccount>()
                .OrderBy(x => x.Name)
                .Select(x => new Row { Edit = new CapitalSubaccountForm { FileID = FileID, Key = x.Key, Referrer = referrer }, Cells = new[] { new Cell { Value = x.Name } } })
                .ToArray();
        }
    }
}
