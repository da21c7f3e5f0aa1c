/*
 * Builds a statement of changes in equity with one group per equity account that has any
 * transaction on the report's basis. Balances and movements are summed straight from the account's
 * transactions and negated, so credits show positive. The movement rows are the distinct
 * descriptions found in any period. A row can therefore be zero in a period with no transaction of
 * that description. Each period gives one column, headed by its end date.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

    // For each equity account: its opening balance, its movements in the period by description (the profit or loss
    // for the period among them) and its closing balance, credit positive, each linking its transactions.
    sealed class StatementOfChangesInEquityView : Report<Manager.Model.StatementOfChangesInEquity>
    {
        public override string Name => Strings.StatementOfChangesInEquity;
        public override HttpHandler ParentHandler => new StatementOfChangesInEquityList { FileID = FileID };
        public override HttpHandler EditHandler => new StatementOfChangesInEquityForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override ViewModel GetViewModel(Manager.Model.StatementOfChangesInEquity report)
        {
            var periods = report.Periods ?? new Manager.Model.StatementOfChangesInEquity.Period[0];
            var viewModel = new ViewModel { Title = report.Title, Footer = report.Footer, WholeNumbers = report.Rounding == Rounding.On };
            if (periods.Length > 0)
                viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, periods[0].From.ToLocalShortDisplayString(), periods[0].To.ToLocalShortDisplayString());
            for (var p = 0; p < periods.Length; p++)
                viewModel.Columns.Add(new Column { Name = periods[p].To.ToLocalShortDisplayString(), NumberStyle = NumberStyle.CurrencyParentheses, IsBold = p == 0 });

            // An account whose transactions all fall outside every period still shows, with only
            // its opening and closing rows.
            var equity = this.GetAccountsWithTransactions(report.AccountingBasis).Where(x => x.Category == ChartOfAccountsCategory.Equity && x.Transactions.Length > 0).OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name);
            foreach (var account in equity)
            {
                var group = new GroupRow { Name = account.Name };
                var opening = new Row { Name = Strings.Opening_balance };
                var closing = new Row { Name = Strings.Closing_balance, Emphasis = true };
                foreach (var period in periods)
                {
                    // Opening takes every transaction strictly before From; closing takes every
                    // one up to and including To. So opening plus the period's rows equals
                    // closing. Example: opening credits of 1000 and a period profit of 300 give a
                    // closing balance of 1300. Only the opening cell links to transactions.
                    opening.Cells.Add(new Cell { Value = -account.Transactions.Where(x => x.Date < period.From).Sum(x => x.BaseAmount), HttpHandler = new StatementOfChangesInEquityOpeningBalanceTransactions { FileID = FileID, Date = period.From, Account = account.Key } });
                    closing.Cells.Add(new Cell { Value = -account.Transactions.Where(x => x.Date <= period.To).Sum(x => x.BaseAmount) });
                }

                group.Rows.Add(opening);
                // EquityDescription, when set, replaces Description for grouping. The same key
                // picks each row's transactions below, so every in-period transaction lands in
                // exactly one row.
                var descriptions = account.Transactions.Where(x => periods.Any(y => x.Date >= y.From && x.Date <= y.To)).Select(x => x.EquityDescription ?? x.Description).Distinct().OrderBy(x => x);
                foreach (var description in descriptions)
                {
                    var row = new Row { Name = description };
                    foreach (var period in periods)
                        row.Cells.Add(new Cell { Value = -account.Transactions.Where(x => x.Date >= period.From && x.Date <= period.To && (x.EquityDescription ?? x.Description) == description).Sum(x => x.BaseAmount), HttpHandler = new StatementOfChangesInEquityTransactions { FileID = FileID, From = period.From, To = period.To, Account = account.Key, Description = description } });
                    group.Rows.Add(row);
                }

                group.Rows.Add(closing);
                viewModel.Rows.Add(group);
            }

            return viewModel;
        }
    }
}
