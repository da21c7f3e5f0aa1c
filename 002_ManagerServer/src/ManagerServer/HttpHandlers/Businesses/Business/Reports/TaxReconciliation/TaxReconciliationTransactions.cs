/*
 * Lists, newest first, the tax liability account's transactions between From and To inclusive, on
 * the chosen basis. The flags are combined with OR, so several flags give the union, and no flags
 * give an empty list. Tax transactions are split by the sign of BaseAmount, other transactions by
 * type. A zero-amount tax transaction matches neither tax flag.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using ManagerServer.Extensions;

    // The tax liability account's transactions behind a figure of a tax reconciliation: its payments, receipts or other
    // movements, or the tax collected or paid, in the period.
    sealed class TaxReconciliationTransactions : TransactionViewer
    {
        public DateTime From;
        public DateTime To;
        public AccountingBasis AccountingBasis;
        public bool Payments;
        public bool Receipts;
        public bool Adjustments;
        public bool TaxCollected;
        public bool TaxPaid;

        protected override Transaction[] GetTransactions()
        {
            return this.GetAccountsWithTransactions(AccountingBasis).Where(x => x.Key == ChartOfAccounts.TaxLiability).SelectMany(x => x.Transactions)
                .Where(x => x.Date >= From && x.Date <= To)
                .Where(x => (Payments && !x.IsTaxTransaction && x.Type == TransactionType.Payment)
                    || (Receipts && !x.IsTaxTransaction && x.Type == TransactionType.Receipt)
                    || (Adjustments && !x.IsTaxTransaction && x.Type != TransactionType.Payment && x.Type != TransactionType.Receipt)
                    || (TaxCollected && x.IsTaxTransaction && x.BaseAmount < 0)
                    || (TaxPaid && x.IsTaxTransaction && x.BaseAmount > 0))
                .OrderByDescending(x => x.Date)
                .ToArray();
        }
    }
}
