/*
 * Builds a profit and loss statement's view model from one general ledger summary per period, on
 * the report's accounting basis. Every revenue or expense account found in any summary becomes a
 * row, and each cell links to that account's transactions for its period. With no
 * MultiStepIncomeStatementGroup objects, the rows fall into an income section and an expenses
 * section. With groups, sections follow the totals' positions, and each total row sums every
 * section built so far. Net profit comes last, taken from each summary rather than from the rows.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

    // The profit and loss statement for each period of the report: income, less expenses, and the net profit, each
    // account's movement linking its transactions. With the groups and totals of Settings, Multi-step income statement,
    // the accounts stand in their groups (expense groups taken off) and each total adds up the groups before it.
    sealed class ProfitAndLossStatementView : Report<Manager.Model.ProfitAndLossStatement>
    {
        public override string Name => Strings.Profit_and_loss_statement;
        public override HttpHandler ParentHandler => new ProfitAndLossStatementList { FileID = FileID };
        public override HttpHandler EditHandler => new ProfitAndLossStatementForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override ViewModel GetViewModel(Manager.Model.ProfitAndLossStatement report)
        {
            var periods = report.Periods ?? new Manager.Model.ProfitAndLossStatement.Period[0];
            var viewModel = new ViewModel { Title = report.Title, Footer = report.Footer, WholeNumbers = report.Rounding == Rounding.On };
            // The subtitle names only the first period; later periods are comparison columns, and
            // only the first column is bold.
            if (periods.Length > 0)
                viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, periods[0].From.ToLocalShortDisplayString(), periods[0].To.ToLocalShortDisplayString());
            for (var p = 0; p < periods.Length; p++)
                viewModel.Columns.Add(new Column { Name = periods[p].From.ToLocalShortDisplayString() + " - " + periods[p].To.ToLocalShortDisplayString(), NumberStyle = NumberStyle.CurrencyParentheses, IsBold = p == 0 });

            // summaries[p], periods[p] and cell p of every row belong to the same period, which
            // the loops below rely on.
            var summaries = periods.Select(x => this.GetGeneralLedgerSummary(report.AccountingBasis, x.From, x.To)).ToArray();
            var accounts = this.GetAccounts().ToDictionary(x => x.Key);
            // Distinct removes accounts repeated across periods, and accounts gone from the chart
            // are dropped. Uncoded accounts sort after coded ones, then by name.
            var used = summaries.SelectMany(x => x.Accounts).Where(x => (x.Category == ChartOfAccountsCategory.Revenue || x.Category == ChartOfAccountsCategory.Expense) && accounts.ContainsKey(x.Key))
                .Select(x => accounts[x.Key]).Distinct().OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name).ToArray();

            // an account's movement in each period, income positive (expenses positive in a group that is taken off)
            System.Func<Accounts.Account, bool, Row> row = (account, expense) =>
            {
                var r = new Row { Name = account.Name };
                // Example: a revenue account with NetMovement -500 shows 500. An expense with
                // NetMovement 200 in a taken-off group shows 200, and the group's IsLess makes it
                // subtract.
                for (var p = 0; p < periods.Length; p++)
                    r.Cells.Add(new Cell { Value = summaries[p].Accounts.Where(x => x.Key == account.Key).Sum(x => x.NetMovement) * (expense ? 1 : -1), HttpHandler = new ProfitAndLossStatementTransactions { FileID = FileID, From = periods[p].From, To = periods[p].To, AccountingBasis = report.AccountingBasis, Account = account.Key } });
                return r;
            };

            var objects = Objects.Get(FileID.Value);
            var groups = objects.OfType<MultiStepIncomeStatementGroup>().OrderBy(x => x.Position ?? 0).ToArray();
            var sections = new List<GroupRow>();
            if (groups.Length == 0)
            {
                sections.Add(new GroupRow { Name = Strings.Income, Total = true, Rows = used.Where(x => x.Category == ChartOfAccountsCategory.Revenue).Select(x => row(x, false)).ToList() });
                sections.Add(new GroupRow { Name = Strings.Expenses, Total = true, IsLess = true, Rows = used.Where(x => x.Category == ChartOfAccountsCategory.Expense).Select(x => row(x, true)).ToList() });
                // A section with no accounts is dropped, so no empty heading is shown.
                sections.RemoveAll(x => x.Rows.Count == 0);
                viewModel.Rows.AddRange(sections);
            }
            else
            {
                // This catches accounts with no group, or a group key matching no existing group.
                // It is shown after all totals and never enters sections, so no total row counts
                // it.
                var ungrouped = new GroupRow { Name = Strings.Uncategorized, Total = true, Rows = used.Where(x => !x.MultiStepIncomeStatementGroup.HasValue || !groups.Any(y => y.Key == x.MultiStepIncomeStatementGroup.Value)).Select(x => row(x, false)).ToList() };
                // The appended null makes one last pass for groups whose total key matches no
                // total object. They are laid out after the last total and get no total row of
                // their own.
                foreach (var total in objects.OfType<MultiStepIncomeStatementTotal>().OrderBy(x => x.Position ?? 0).Select(x => (MultiStepIncomeStatementTotal)x).Concat(new MultiStepIncomeStatementTotal[] { null }))
                {
                    foreach (var group in groups.Where(x => total == null ? !objects.OfType<MultiStepIncomeStatementTotal>().Any(y => y.Key == x.MultiStepIncomeStatementTotal) : x.MultiStepIncomeStatementTotal == total.Key))
                    {
                        var section = new GroupRow { Name = group.Name, Total = true, IsLess = group.IsExpense, Rows = used.Where(x => x.MultiStepIncomeStatementGroup == group.Key).Select(x => row(x, group.IsExpense)).ToList() };
                        sections.Add(section);
                        viewModel.Rows.Add(section);
                    }

                    if (total != null)
                    {
                        var totalRow = new Row { Name = total.Name, Emphasis = true };
                        for (var p = 0; p < periods.Length; p++)
                            totalRow.Cells.Add(new Cell { Value = sections.Sum(x => x.Rows.Sum(y => y.Cells[p].Value ?? 0) * (x.IsLess ? -1 : 1)) });
                        viewModel.Rows.Add(totalRow);
                    }
                }

                if (ungrouped.Rows.Count > 0)
                    viewModel.Rows.Add(ungrouped);
            }

            // Net profit is not summed from the rows above, so uncategorized accounts do not make
            // it differ from the totals' logic here.
            var netProfit = new Row { Name = Strings.Net_profit, Emphasis = true };
            for (var p = 0; p < periods.Length; p++)
                netProfit.Cells.Add(new Cell { Value = summaries[p].CalculateNetProfit() });
            viewModel.Rows.Add(netProfit);
            return viewModel;
        }
    }
}
