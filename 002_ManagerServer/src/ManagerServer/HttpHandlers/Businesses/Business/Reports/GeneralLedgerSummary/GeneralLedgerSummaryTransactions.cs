/*
 * Lists one account's transactions in a From–To period, newest first, filtered to debits, credits
 * or both by the two flags.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary
{
    using System;
    using System.Linq;
    using Manager.Model.Enums;
    using Manager.Query;
    using ManagerServer.Extensions;

    // An account's debits, credits or both in the period of a general ledger summary (or a trial balance).
    sealed class GeneralLedgerSummaryTransactions : TransactionViewer
    {
        public Guid AccountID;
        public bool Debits;
        public bool Credits;
        public DateTime From;
        public DateTime To;

        protected override Transaction[] GetTransactions()
        {
            // Always uses the accrual basis. An account with no entry in the period's summary
            // gives an empty list rather than an error.
            var account = this.GetGeneralLedgerSummary(AccountingBasis.Accrual, From, To).Accounts.SingleOrDefault(x => x.Key == AccountID);
            if (account == null)
                return new Transaction[0];

            // Positive base amounts are debits and negative ones credits, so zero-amount
            // transactions never show, and with both flags false the list is empty.
            return account.Transactions.Where(x => (Debits && x.BaseAmount > 0) || (Credits && x.BaseAmount < 0)).OrderByDescending(x => x.Date).ToArray();
        }
    }
}
