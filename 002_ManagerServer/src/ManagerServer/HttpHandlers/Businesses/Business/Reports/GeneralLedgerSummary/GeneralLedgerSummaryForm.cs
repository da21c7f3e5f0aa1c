/*
 * A general ledger summary form with From and To dates, plus a show-account-codes checkbox when
 * the file uses account codes; a new summary starts dated today.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary
{
    using Manager;
    using Manager.Globalization;

    // A general ledger summary report: its period, and whether account codes show.
    sealed class GeneralLedgerSummaryForm : Form<Manager.Model.GeneralLedgerSummary>
    {
        protected override string Text => Strings.General_Ledger_Summary;

        protected override void PreGet(Manager.Model.GeneralLedgerSummary o)
        {
            // Only a new summary, with no Key, takes today for both dates.
            if (!Key.HasValue)
            {
                o.From = DateTimeWithTimeZone.Today;
                o.To = DateTimeWithTimeZone.Today;
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.From);
                using (Div(@class: "controls")) InputDate("From");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.To);
                using (Div(@class: "controls")) InputDate("To");
            }

            // When account codes are not in use the checkbox is not rendered, and AccountCodes
            // keeps whatever value it already had.
            if (Extensions.AccountCodes.AccountCodesInUse(this))
            {
                using (Div(@class: "checkbox"))
                using (Label())
                {
                    InputCheckbox(dataBindValue: "checked: AccountCodes");
                    Write(Strings.ShowAccountCodes);
                }
            }
        }
    }
}
