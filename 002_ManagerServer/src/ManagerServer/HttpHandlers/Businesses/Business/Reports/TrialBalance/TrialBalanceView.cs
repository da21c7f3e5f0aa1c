/*
 * Builds a trial balance with a Debit and a Credit column per period, always from accrual-basis
 * summaries whatever the report says. Accounts are grouped by category in a fixed order: assets,
 * liabilities, equity, revenue, expenses. Empty categories are skipped. A positive closing balance
 * goes into Debit and a negative one into Credit, as a positive number. Title, footer and rounding
 * are left unset.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

    // For each period, each account's balance as a debit or a credit: balance sheet accounts at the period's end, income
    // and expense accounts for the period (what they made before stands in retained earnings), so debits equal credits.
    sealed class TrialBalanceView : Report<Manager.Model.TrialBalance>
    {
        public override string Name => Strings.Trial_balance;
        public override HttpHandler ParentHandler => new TrialBalanceList { FileID = FileID };
        public override HttpHandler EditHandler => new TrialBalanceForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override ViewModel GetViewModel(Manager.Model.TrialBalance report)
        {
            var periods = report.Periods ?? new Manager.Model.TrialBalance.Period[0];
            var viewModel = new ViewModel();
            if (periods.Length > 0)
                viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, periods[0].From.ToLocalShortDisplayString(), periods[0].To.ToLocalShortDisplayString());
            foreach (var period in periods)
            {
                // Two columns per period, so cell 2p is the debit and cell 2p+1 the credit.
                viewModel.Columns.Add(new Column { Name = Strings.Debit, Total = true });
                viewModel.Columns.Add(new Column { Name = Strings.Credit, Total = true });
            }

            var summaries = periods.Select(x => this.GetGeneralLedgerSummary(AccountingBasis.Accrual, x.From, x.To)).ToArray();
            foreach (var category in new[] { ChartOfAccountsCategory.Assets, ChartOfAccountsCategory.Liability, ChartOfAccountsCategory.Equity, ChartOfAccountsCategory.Revenue, ChartOfAccountsCategory.Expense })
            {
                // Grouping by key removes accounts repeated across periods. Each account keeps the
                // first summary's entry, so its name and code come from the earliest period it
                // appears in.
                var accounts = summaries.SelectMany(x => x.Accounts).Where(x => x.Category == category).GroupBy(x => x.Key).Select(x => x.First()).OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name).ToArray();
                if (accounts.Length == 0)
                    continue;

                var group = new GroupRow { Name = category.ToDisplayString() };
                foreach (var account in accounts)
                {
                    var row = new Row { Name = report.AccountCodes ? account.NameWithCode : account.Name };
                    for (var p = 0; p < periods.Length; p++)
                    {
                        // Example: 250 gives Debit 250 and Credit 0; -80 gives Debit 0 and Credit
                        // 80; 0 gives two zeros. An account missing from a period sums to 0.
                        var balance = summaries[p].Accounts.Where(x => x.Key == account.Key).Sum(x => x.ClosingBalance);
                        // One handler serves both cells, listing debits and credits for the
                        // period.
                        var transactions = new GeneralLedgerSummaryTransactions { FileID = FileID, AccountID = account.Key, Debits = true, Credits = true, From = periods[p].From, To = periods[p].To };
                        row.Cells.Add(new Cell { Value = balance > 0 ? balance : 0, HttpHandler = transactions });
                        row.Cells.Add(new Cell { Value = balance < 0 ? -balance : 0, HttpHandler = transactions });
                    }
                    group.Rows.Add(row);
                }
                viewModel.Rows.Add(group);
            }

            return viewModel;
        }
    }
}
