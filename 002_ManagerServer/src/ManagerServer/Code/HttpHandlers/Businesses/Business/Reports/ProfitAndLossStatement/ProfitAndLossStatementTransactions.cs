/*
 * Lists the transactions behind one profit and loss account figure for a date range and accounting
 * basis, newest first, optionally narrowed to a single tracking code. They come from the general
 * ledger summary's entry for the account. For expense accounts the amounts are negated. An account
 * absent from the summary yields an empty list.
 */
using System;
using System.Linq;
using Manager;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    internal sealed class ProfitAndLossStatementTransactions : TransactionViewer
    {
        public DateTime From;

        public DateTime To;

        public AccountingBasis AccountingBasis;

        public Guid Account;

        public Guid? TrackingCode;

        protected override Transaction[] GetTransactions()
        {
            var generalLedgerSummary = this.GetGeneralLedgerSummary(this.AccountingBasis, this.From, this.To);
            var generalLedgerSummaryAccount = generalLedgerSummary.Accounts.SingleOrDefault(x => x.Key == this.Account);
            // Starts as an empty array, so a missing account returns no rows instead of null.
            var transactions = new Transaction[0];

            if (generalLedgerSummaryAccount != null)
            {
                transactions = generalLedgerSummaryAccount.Transactions;

                if (this.TrackingCode.HasValue)
                    transactions = transactions.Where(x => x.TrackingCode == this.TrackingCode.Value).ToArray();

                // For expense accounts, the base, transaction and account amounts are each
                // multiplied by -1, e.g. a base amount of -120 shows as 120; other categories keep
                // their ledger sign.
                if (generalLedgerSummaryAccount.Category == ChartOfAccountsCategory.Expense)
                {
                    foreach (var transaction in transactions)
                    {
                        transaction.BaseAmount = transaction.BaseAmount * -1m;
                        transaction.TransactionAmount = transaction.TransactionAmount * -1m;
                        transaction.AccountAmount = transaction.AccountAmount * -1m;
                    }
                }
            }

            // Sorting happens after filtering and sign changes, newest date first.
            return transactions.OrderByDescending(x => x.Date).ToArray();
        }
    }
}
