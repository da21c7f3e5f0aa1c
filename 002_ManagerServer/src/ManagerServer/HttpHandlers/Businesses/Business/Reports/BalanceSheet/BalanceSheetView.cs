/*
 * Builds a balance sheet view model with one column per period date and sections for assets,
 * liabilities and equity, then a net assets row between liabilities and equity. One cumulative
 * general ledger summary per date gives each account's closing balance. The local section function
 * lists each category's accounts with a cell per date. When the report is classified, it gathers
 * asset and liability accounts into named, ordered group rows. The static Sum walks rows and
 * nested groups to total one column.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.BalanceSheet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

    // The balance sheet at each date of the report: assets, liabilities, net assets and equity, each account's balance
    // linking its transactions; retained earnings take in the profit and loss up to the date. A classified balance
    // sheet groups assets and liabilities by the groups of Settings, Classified balance sheet.
    sealed class BalanceSheetView : Report<Manager.Model.BalanceSheet>
    {
        public override string Name => Strings.Balance_sheet;
        public override HttpHandler ParentHandler => new BalanceSheetList { FileID = FileID };
        public override HttpHandler EditHandler => new BalanceSheetForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override ViewModel GetViewModel(Manager.Model.BalanceSheet report)
        {
            // A report with no periods gets no subtitle and no columns, and its account rows carry
            // no cells.
            var periods = report.Periods ?? new Manager.Model.BalanceSheet.Period[0];
            var viewModel = new ViewModel { Title = report.Title, Footer = report.Footer, WholeNumbers = report.Rounding == Rounding.On };
            // The subtitle and the bold first column both use the first period, so the first
            // period is the main one and the others are comparatives.
            if (periods.Length > 0)
                viewModel.Subtitle = string.Format(Strings.As_at_XXX, periods[0].Date.ToLocalShortDisplayString());
            for (var p = 0; p < periods.Length; p++)
                viewModel.Columns.Add(new Column { Name = periods[p].Date.ToLocalShortDisplayString(), NumberStyle = NumberStyle.CurrencyParentheses, IsBold = p == 0 });

            // Each summary runs from DateTime.MinValue to the period date, so an account's closing
            // balance is its whole balance at that date rather than a movement over a period.
            var summaries = periods.Select(x => this.GetGeneralLedgerSummary(report.AccountingBasis, DateTime.MinValue, x.Date)).ToArray();
            // ToDictionary throws if two accounts share a key.
            var accounts = this.GetAccounts().ToDictionary(x => x.Key);
            var objects = Objects.Get(FileID.Value);
            var classified = report.Type == BalanceSheetType.Classified;

            // a row per account of the category, its balance (debit positive, times sign) at each date
            Func<ChartOfAccountsCategory, int, Func<Accounts.Account, Guid?>, GroupRow> section = (category, sign, group) =>
            {
                var section = new GroupRow { Name = category == ChartOfAccountsCategory.Assets ? Strings.Assets : category == ChartOfAccountsCategory.Liability ? Strings.Liabilities : Strings.Equity, Total = true };
                // Takes every account of the category seen in any period's summary once, dropping
                // summary keys that match no account in the chart.
                var keys = summaries.SelectMany(x => x.Accounts).Where(x => x.Category == category).Select(x => x.Key).Distinct().Where(accounts.ContainsKey).Select(x => accounts[x]);
                // Retained earnings is added even when no summary has it, so the equity section
                // shows it whenever that account exists; Union keeps it from appearing twice.
                if (category == ChartOfAccountsCategory.Equity && accounts.ContainsKey(ChartOfAccounts.RetainedEarnings))
                    keys = keys.Union(new[] { accounts[ChartOfAccounts.RetainedEarnings] });
                var groups = new Dictionary<Guid, GroupRow>();
                // Accounts without a code sort after every coded account (int.MaxValue), then by
                // name.
                foreach (var account in keys.OrderBy(x => x.Code ?? int.MaxValue).ThenBy(x => x.Name))
                {
                    var row = new Row { Name = report.AccountCodes ? account.NameWithCode : account.Name };
                    for (var p = 0; p < periods.Length; p++)
                    {
                        // Debits are positive in the summary, so a sign of -1 shows credit
                        // balances as positive: a liability with closing balance -500 appears as
                        // 500. An account missing from a period's summary sums to 0.
                        var balance = summaries[p].Accounts.Where(x => x.Key == account.Key).Sum(x => x.ClosingBalance) * sign;
                        // Each cell links to the transactions that make up that account's balance
                        // at that period's date, on the report's accounting method.
                        row.Cells.Add(new Cell { Value = balance, HttpHandler = new BalanceSheetTransactions { FileID = FileID, Date = periods[p].Date, AccountID = account.Key, AccountingBasis = report.AccountingBasis } });
                    }

                    // Unclassified reports, accounts with no group, and all equity accounts (its
                    // selector returns null) go straight into the section; other accounts collect
                    // under their group key.
                    var key = classified ? group(account) : null;
                    if (key == null)
                    {
                        section.Rows.Add(row);
                        continue;
                    }
                    if (!groups.ContainsKey(key.Value))
                        groups[key.Value] = new GroupRow { Total = true };
                    groups[key.Value].Rows.Add(row);
                }

                // Group names and positions come from whichever asset or liability group object
                // has the key. Groups are added after the ungrouped accounts, ordered by Position
                // (null as 0) and then name.
                var named = objects.Where(x => groups.ContainsKey(x.Key)).Select(x => new { x.Key, Name = (x as ClassifiedBalanceSheetAssetGroup)?.Name ?? (x as ClassifiedBalanceSheetLiabilityGroup)?.Name, Position = (x as ClassifiedBalanceSheetAssetGroup)?.Position ?? (x as ClassifiedBalanceSheetLiabilityGroup)?.Position });
                foreach (var g in named.OrderBy(x => x.Position ?? 0).ThenBy(x => x.Name))
                {
                    groups[g.Key].Name = g.Name;
                    section.Rows.Add(groups[g.Key]);
                }
                return section;
            };

            var assets = section(ChartOfAccountsCategory.Assets, 1, x => x.ClassifiedBalanceSheetAssetGroup);
            var liabilities = section(ChartOfAccountsCategory.Liability, -1, x => x.ClassifiedBalanceSheetLiabilityGroup);
            assets.TotalLabel = Strings.Total + " " + Strings.Assets.ToLowerInvariant();
            liabilities.TotalLabel = Strings.Total + " " + Strings.Liabilities.ToLowerInvariant();
            viewModel.Rows.Add(assets);
            viewModel.Rows.Add(liabilities);

            var netAssets = new Row { Name = Strings.Net_assets, Emphasis = true };
            // Liabilities already carry the -1 sign, so net assets is a plain difference: assets
            // totalling 1,000 and liabilities shown as 400 give 600 in that column.
            for (var p = 0; p < periods.Length; p++)
                netAssets.Cells.Add(new Cell { Value = assets.Rows.Sum(x => Sum(x, p)) - liabilities.Rows.Sum(x => Sum(x, p)) });
            viewModel.Rows.Add(netAssets);

            // Equity also takes sign -1 so its credit balances show positive, and it is never
            // grouped.
            var equity = section(ChartOfAccountsCategory.Equity, -1, x => null);
            equity.TotalLabel = Strings.Total_equity;
            viewModel.Rows.Add(equity);
            return viewModel;
        }

        /// <summary>
        /// A plain row gives its cell in the column, with null counting as 0, and a group row gives
        /// the recursive total of its rows. Every account row has one cell per period, so any
        /// column index below the period count is valid.
        /// </summary>
        static decimal Sum(Row row, int column)
        {
            var group = row as GroupRow;
            return group == null ? row.Cells[column].Value ?? 0 : group.Rows.Sum(x => Sum(x, column));
        }
    }
}
