namespace ManagerServer.Extensions
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;

    // Each account of the chart with its opening balance at a period's start and its transactions in the period, as the
    // general ledger summary, balance sheet and profit and loss statement read them. Income and expense accounts open
    // at nil: what they made before the period stands in retained earnings' opening balance, while the period's own
    // profit stays out of retained earnings (the reports show it as net profit). A summary from the beginning (the
    // balance sheet's, as at a date) has no such period: there retained earnings hold all of the profit.
    public static class GeneralLedgerSummaryExtensions
    {
        public static GeneralLedgerSummary GetGeneralLedgerSummary(this HttpHandler httpHandler, AccountingBasis accountingBasis, DateTime from, DateTime to)
        {
            var summary = new GeneralLedgerSummary();

            foreach (var account in httpHandler.GetAccountsWithTransactions(accountingBasis))
            {
                var profitAndLoss = account.Category == ChartOfAccountsCategory.Revenue || account.Category == ChartOfAccountsCategory.Expense;
                var transactions = account.Transactions.Where(x => x.Date <= to && (!profitAndLoss || x.Date >= from)).ToArray();
                var opening = transactions.Where(x => !profitAndLoss && (x.Date < from || x.IsOpeningBalance)).ToArray();
                var period = transactions.Except(opening).Where(x => x.Account == account.Key || account.Key == ChartOfAccounts.Suspense || from == DateTime.MinValue).ToArray();
                if (opening.Length == 0 && period.Length == 0)
                {
                    continue;
                }

                summary.Accounts.Add(new GeneralLedgerSummaryAccount
                {
                    Key = account.Key,
                    Code = account.Code,
                    Name = account.Name,
                    Category = account.Category,
                    Transactions = period,
                    OpeningBalanceTransactions = opening,
                    OpeningBalance = opening.Sum(x => x.BaseAmount),
                });
            }

            return summary;
        }
    }
}
