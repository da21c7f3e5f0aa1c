/*
 * Edits an ExpenseClaim. PreGet gives a new claim today's date and one blank line. InnerGet writes
 * the date field and a sortable lines table bound to the view model's Lines. Each line has a payer
 * picked through an autocomplete, an account picked from a select of the file's general ledger
 * accounts, a description and an amount.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.ExpenseClaims
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.HttpHandlers.Special;

    // An expense claim: its date and lines, each paid by a payer (Settings, Expense claim payers) and charged to an account.
    sealed class ExpenseClaimForm : Form<ExpenseClaim>
    {
        protected override string Text
        {
            get { return Strings.ExpenseClaim; }
        }

        protected override DateTime? GetTransactionDate(ExpenseClaim o)
        {
            // The claim's date is its transaction date.
            return o.Date;
        }

        protected override void PreGet(ExpenseClaim o)
        {
            // An existing claim, one with Key set, keeps its stored date and lines.
            if (!Key.HasValue)
            {
                o.Date = DateTimeWithTimeZone.Today;
                // One blank line, so the table has a row to fill.
                o.Lines = new TransactionLine[1];
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Date);
                using (Div(@class: "controls"))
                    InputDate("Date");
            }

            // Expense accounts come first, because a descending sort on a bool puts true first.
            // Then accounts sort by code, with uncoded ones last through int.MaxValue, then by
            // name. For example, expense account 5000 comes before an uncoded expense account,
            // which comes before a non-expense account coded 1000.
            var accounts = Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>().OrderByDescending(x => x.Category == ChartOfAccountsCategory.Expense).ThenBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name).ToArray();

            using (Div(@class: "form-group"))
            {
                using (Table(style: "margin-left: -20px"))
                {
                    using (THead())
                    using (Tr())
                    {
                        using (Th()) { }
                        using (Th(style: "text-align: left")) using (Label()) Write(Strings.Payer);
                        using (Th(style: "text-align: left")) using (Label()) Write(Strings.Account);
                        using (Th(style: "text-align: left")) using (Label()) Write(Strings.Description);
                        using (Th(style: "text-align: center")) using (Label()) Write(Strings.Amount);
                        using (Th()) { }
                    }

                    // Rows can be dragged to a new order, but only by the handle cell.
                    using (TBody(dataBindValue: "sortable: { data: Lines, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    using (Tr())
                    {
                        using (Td(@class: "sortableHandle", style: "cursor: move"))
                            Img(src: "resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Lines().length > 1) ? '0.25' : '0' }");
                        using (Td(style: "vertical-align: top"))
                            InputHidden(dataBindValue: "select2data: ExpenseClaimPayer", attributes: new[] { Tuple.Create("placeholder", Strings.Payer), Tuple.Create("width", "200px"), Tuple.Create("autocomplete", new ExpenseClaimPayerAutocomplete { FileID = FileID }.ToUrl()) });
                        using (Td(style: "vertical-align: top"))
                        using (Select(dataBindValue: "select2data: Account", attributes: new[] { Tuple.Create("placeholder", Strings.Suspense), Tuple.Create("width", "250px") }))
                        {
                            Option();
                            foreach (var account in accounts)
                                Option(value: account.Key.ToString(), name: account.Name);
                        }
                        using (Td(style: "vertical-align: top"))
                            InputText(@class: "regular form-control input-sm", style: "width: 250px; margin-bottom: 0px", placeholder: Strings.Optional, dataBindValue: "value: Description");
                        using (Td(style: "vertical-align: top"))
                            InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px", dataBindValue: "value: Amount");
                        using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                        using (A("#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveLines, visible: $root.Lines().length > 1"))
                            Write("&times;");
                    }
                }

                using (Div(style: "margin-top: 5px"))
                using (Button(@class: "btn btn-default btn-xs", dataBindValue: "click: AddLines"))
                    Write(Strings.AddLine);
            }
        }
    }
}
