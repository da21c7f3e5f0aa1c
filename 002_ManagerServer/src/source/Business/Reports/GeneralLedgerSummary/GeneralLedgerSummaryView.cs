/*
 * Turns a saved general ledger summary definition into a report view model covering From to To; a
 * missing To means today. It defines five columns, then fetches accrual-basis account totals from
 * GetGeneralLedgerSummary. It emits one group per chart-of-accounts category in a fixed order,
 * with accounts sorted by code and then by name. Right after the Liability step, a net profit or
 * net loss row is added. The debit, credit and net movement cells link to
 * GeneralLedgerSummaryTransactions drill-downs for the same account and period.
 */
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using ManagerServer.Extensions;
using System.Linq;
using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary
{
    sealed class GeneralLedgerSummaryView : Report<Manager.Model.GeneralLedgerSummary>
    {
        public override string Name
        {
            get { return Strings.General_Ledger_Summary; }
        }

        public override HttpHandler ParentHandler
        {
            get { return new GeneralLedgerSummaryList() { FileID = FileID }; }
        }

        public override HttpHandler EditHandler
        {
            get { return new GeneralLedgerSummaryForm() { FileID = FileID, Key = Key, Referrer = ToReferrer() }; }
        }

        public override ViewModel GetViewModel(Manager.Model.GeneralLedgerSummary report)
        {
            // The subtitle applies the same "missing To means today" substitution that is used for
            // the figures below, so the stated period matches the data.
            var viewModel = new ViewModel
            {
                Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.From.ToLocalShortDisplayString(), (report.To ?? DateTimeWithTimeZone.Today).ToLocalShortDisplayString()),
            };

            // Each row adds its cells in this column order: opening, debits, credits, net
            // movement, closing. The column list and the cell order must change together.
            viewModel.Columns.Add(new Column
            {
                Name = Strings.Opening_balance,
                NumberStyle = NumberStyle.DebitCredit,
            });
            viewModel.Columns.Add(new Column
            {
                Name = Strings.Total_debits,
                Total = true,
                IsBold = true,
            });
            viewModel.Columns.Add(new Column
            {
                Name = Strings.Total_credits,
                Total = true,
                IsBold = true,
            });
            viewModel.Columns.Add(new Column
            {
                Name = Strings.Net_movement,
                NumberStyle = NumberStyle.DebitCredit,
            });
            viewModel.Columns.Add(new Column
            {
                Name = Strings.Closing_balance,
                NumberStyle = NumberStyle.DebitCredit,
            });

            // The basis is fixed at Accrual here, regardless of anything stored on the report.
            var generalLedgerSummary = this.GetGeneralLedgerSummary(AccountingBasis.Accrual, report.From, report.To ?? DateTimeWithTimeZone.Today);

            // This array fixes the group order. Because the net profit row is appended after the
            // Liability step, it appears between liabilities and revenue.
            foreach (var category in new[] { ChartOfAccountsCategory.Assets, ChartOfAccountsCategory.Liability, ChartOfAccountsCategory.Revenue, ChartOfAccountsCategory.Expense, ChartOfAccountsCategory.Equity })
            {
                // Accounts without a Code sort after every coded account through int.MaxValue. For
                // example, codes 100 and 200 come first, then uncoded accounts by name. The query
                // is deferred, so Any and the foreach below each evaluate it.
                var accounts = generalLedgerSummary.Accounts.Where(x => x.Category == category).OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name);

                if (accounts.Any())
                {
                    var groupRow = new GroupRow
                    {
                        Name = category.ToDisplayString(),
                    };

                    foreach (var account in accounts)
                    {
                        var row = new Row
                        {
                            Name = report.AccountCodes ? account.NameWithCode : account.Name,
                        };

                        row.Cells.Add(new Cell { Value = account.OpeningBalance });
                        // The debits cell drills into debit transactions only, the credits cell
                        // into credits only, and the net movement cell passes both flags. The
                        // opening and closing cells have no link.
                        row.Cells.Add(new Cell { Value = account.TotalDebits, HttpHandler = new GeneralLedgerSummaryTransactions { AccountID = account.Key, Debits = true, FileID = FileID, From = report.From, To = report.To ?? DateTimeWithTimeZone.Today, Parentheses = true } });
                        row.Cells.Add(new Cell { Value = account.TotalCredits, HttpHandler = new GeneralLedgerSummaryTransactions { AccountID = account.Key, Credits = true, FileID = FileID, From = report.From, To = report.To ?? DateTimeWithTimeZone.Today, Parentheses = true } });
                        row.Cells.Add(new Cell { Value = account.NetMovement, HttpHandler = new GeneralLedgerSummaryTransactions { AccountID = account.Key, Debits = true, Credits = true, FileID = FileID, From = report.From, To = report.To ?? DateTimeWithTimeZone.Today, Parentheses = true } });
                        row.Cells.Add(new Cell { Value = account.ClosingBalance });

                        groupRow.Rows.Add(row);
                    }

                    viewModel.Rows.Add(groupRow);
                }

                // This check sits outside the Any block, so the net profit row still appears when
                // there are no liability accounts.
                if (category == ChartOfAccountsCategory.Liability)
                {
                    var netProfit = generalLedgerSummary.CalculateNetProfit();

                    // A zero result adds no row at all.
                    if (netProfit != 0)
                    {
                        var row = new Row
                        {
                            Emphasis = true,
                        };

                        if (netProfit > 0)
                        {
                            row.Name = Strings.Net_profit;
                        }
                        else
                        {
                            row.Name = Strings.Net_loss;
                        }

                        row.Cells.Add(new Cell());
                        // For netProfit 500, the cells read debits 500, credits 0, net 500 and
                        // closing 500. For -200, they read debits 0, credits 200 (negated to
                        // positive), net -200 and closing -200. The opening cell stays empty.
                        row.Cells.Add(new Cell { Value = netProfit > 0 ? netProfit : 0M });
                        row.Cells.Add(new Cell { Value = netProfit < 0 ? netProfit * -1M : 0M });
                        row.Cells.Add(new Cell { Value = netProfit });
                        row.Cells.Add(new Cell { Value = netProfit });

                        viewModel.Rows.Add(row);
                    }
                }
            }

            return viewModel;
        }
    }
}
