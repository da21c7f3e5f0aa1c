/*
 * Builds the cash summary report view model for one saved CashSummary. It creates one currency
 * column per period, then Inflows and Outflows sections with a row per non-cash account that has
 * cash-basis transactions. Three cash rows follow for net change, opening cash and closing cash.
 * All figures come from a single fetch of cash-basis general ledger transactions grouped by
 * account, and period bounds are inclusive at both ends.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CashSummary
{
    using Extensions;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using System;
    using System.Linq;

    sealed class CashSummaryView : Report<Manager.Model.CashSummary>
    {
        public override string Name => Strings.CashSummary;
        public override HttpHandler ParentHandler => new CashSummaryList { FileID = FileID };
        public override HttpHandler EditHandler => new CashSummaryForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override Report.ViewModel GetViewModel(Manager.Model.CashSummary report)
        {
            var viewModel = new Report.ViewModel();

            if (!string.IsNullOrWhiteSpace(report.Title))
            {
                viewModel.Title = report.Title;
            }

            // The subtitle uses only the first period, so Periods must hold at least one entry,
            // the same condition CashSummaryList filters on.
            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.Periods[0].From.ToLocalShortDisplayString(), report.Periods[0].To.ToLocalShortDisplayString());

            // Period headings

            for (var p = 0; p < report.Periods.Length; p++)
            {
                // Each column is headed by its period's end date, and only the first period's
                // column is bold.
                var heading = report.Periods[p].To.ToLocalShortDisplayString();

                viewModel.Columns.Add(new Report.Column
                {
                    Name = heading,
                    NumberStyle = Report.NumberStyle.CurrencyParentheses,
                    IsBold = (p == 0),
                });
            }

            // Transactions

            var accountsDictionary = Accounts.GetAccounts(this).ToDictionary(x => x.Key);

            var transactionsDictionary = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Cash).GroupBy(x => x.Account).ToDictionary(x => x.Key, x => x.ToArray());

            for (int i = 0; i < 2; i++)
            {
                var reportSectionName = i == 0 ? Strings.Inflows : Strings.Outflows;

                var section = new Report.GroupRow { Name = reportSectionName, Total = true };

                // Accounts without a code sort after all coded ones, then by name within equal
                // codes.
                foreach (var accountsKeyValuePair in accountsDictionary.OrderBy(x => x.Value.Code.HasValue ? x.Value.Code : Int32.MaxValue).ThenBy(x => x.Value.Name))
                {
                    // The movement of these two accounts is reported in the three rows built after
                    // the sections.
                    if (accountsKeyValuePair.Key == ChartOfAccounts.CashAtBank || accountsKeyValuePair.Key == ChartOfAccounts.CashOnHand)
                    {
                        // Cash accounts are not shown as rows
                    }
                    else if (transactionsDictionary.ContainsKey(accountsKeyValuePair.Key))
                    {
                        // An account with any transaction at all gets a row in both sections, even
                        // if every cell comes out zero.
                        var row = new Report.Row { Name = report.AccountCodes ? accountsDictionary[accountsKeyValuePair.Key].NameWithCode : accountsDictionary[accountsKeyValuePair.Key].Name };

                        for (int c = 0; c < report.Periods.Length; c++)
                        {
                            // Opening balance entries are excluded so that only movement within
                            // the period counts.
                            var amount = transactionsDictionary[accountsKeyValuePair.Key].Where(x => x.IsCashTransaction && x.Date >= report.Periods[c].From && x.Date <= report.Periods[c].To && !x.IsOpeningBalance).Sum(x => x.BaseAmount);

                            // Inflows keep only negative sums and Outflows only positive ones, and
                            // both are shown unsigned. For example, a sum of -150 gives 150 under
                            // Inflows and 0 under Outflows, while 80 gives 0 and 80.
                            if (i == 0 && amount > 0) // not inflow
                            {
                                amount = 0;
                            }

                            if (i == 1 && amount < 0) // not outflow
                            {
                                amount = 0;
                            }

                            if (amount < 0)
                            {
                                amount *= -1;
                            }

                            row.Cells.Add(new Report.Cell
                            {
                                Value = amount,
                                HttpHandler = new CashSummaryTransactions { FileID = FileID, Account = accountsKeyValuePair.Key, From = report.Periods[c].From, To = report.Periods[c].To, Parentheses = true }
                            });
                        }

                        section.Rows.Add(row);
                    }
                }

                viewModel.Rows.Add(section);
            }

            // The transactions of both cash accounts are merged for the three closing rows.
            var cashTransactions = transactionsDictionary.Where(x => x.Key == ChartOfAccounts.CashAtBank || x.Key == ChartOfAccounts.CashOnHand).SelectMany(x => x.Value).ToArray();

            {
                var row = new Report.Row() { Name = Strings.NetIncreaseOrDecreaseInCashHeld, Emphasis = true };

                for (int i = 0; i < report.Periods.Length; i++)
                {
                    // The net change is the signed in-period cash movement, excluding opening
                    // balance entries.
                    var amount = cashTransactions.Where(x => x.Date >= report.Periods[i].From && x.Date <= report.Periods[i].To && !x.IsOpeningBalance).Sum(x => x.BaseAmount);

                    row.Cells.Add(new Report.Cell { Value = amount });
                }

                viewModel.Rows.Add(row);
            }

            {
                var row = new Report.Row() { Name = Strings.CashAtTheBeginningOfThePeriod };

                for (int i = 0; i < report.Periods.Length; i++)
                {
                    // Opening cash is everything dated before From, plus opening balance entries
                    // dated exactly on From.
                    var amount = cashTransactions.Where(x => x.Date < report.Periods[i].From || (x.Date == report.Periods[i].From && x.IsOpeningBalance)).Sum(x => x.BaseAmount);

                    row.Cells.Add(new Report.Cell { Value = amount });
                }

                viewModel.Rows.Add(row);
            }

            {
                var row = new Report.Row() { Name = Strings.CashAtTheEndOfThePeriod, Emphasis = true };

                for (int i = 0; i < report.Periods.Length; i++)
                {
                    // Closing cash counts every cash transaction up to To, including opening
                    // balances. It equals opening cash plus net change unless opening balance
                    // entries fall after From within the period.
                    var amount = cashTransactions.Where(x => x.Date <= report.Periods[i].To).Sum(x => x.BaseAmount);

                    row.Cells.Add(new Report.Cell { Value = amount });
                }

                viewModel.Rows.Add(row);
            }

            // The footer text is passed through unchanged.
            viewModel.Footer = report.Footer;

            return viewModel;
        }
    }
}
