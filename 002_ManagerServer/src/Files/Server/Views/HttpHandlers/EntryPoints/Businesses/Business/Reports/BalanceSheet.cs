/*
 * Builds the transaction list behind one account's balance-sheet figure. It takes a general ledger
 * summary over all dates up to Date under the chosen accounting basis, picks the account whose Key
 * equals AccountID, and returns that account's transactions newest first.
 */
using System;
using System.Collections.Generic;
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.BalanceSheet
{
    sealed class BalanceSheetTransactions : TransactionViewer
    {
        public DateTime Date;

        public Guid AccountID;

        public AccountingBasis AccountingBasis;

        protected override Transaction[] GetTransactions()
        {
            // Starting from DateTime.MinValue makes the summary cumulative, a balance as at Date.
            // SingleOrDefault gives null when no account matches and throws if more than one does.
            GeneralLedgerSummaryAccount generalLedgerSummaryAccount = Extensions.GeneralLedgerSummaryExtensions.GetGeneralLedgerSummary(this, AccountingBasis, DateTime.MinValue, Date).Accounts.SingleOrDefault(delegate (GeneralLedgerSummaryAccount x)
                {
                    return x.Key == AccountID;
                });
            
            var value = new List<Manager.Query.Transaction>();
            if (generalLedgerSummaryAccount != null)
            {
                value.AddRange(from x in generalLedgerSummaryAccount.Transactions
                    select x);
                // For liability and equity accounts, each of the three amounts is negated on the
                // transaction objects themselves, so 250 becomes -250. Other categories keep their
                // signs.
                if (generalLedgerSummaryAccount.Category == ChartOfAccountsCategory.Liability || generalLedgerSummaryAccount.Category == ChartOfAccountsCategory.Equity)
                {
                    foreach (Transaction current in
                        from x in value
                        select x)
                    {
                        current.BaseAmount *= -1m;
                        current.TransactionAmount *= -1m;
                        current.AccountAmount *= -1m;
                    }
                }

            }
            // An unmatched account leaves the list empty, so an empty array is returned.
            return value.OrderByDescending(delegate (Transaction x)
            {
                return x.Date;
            }).ToArray();
        }
    }
}
