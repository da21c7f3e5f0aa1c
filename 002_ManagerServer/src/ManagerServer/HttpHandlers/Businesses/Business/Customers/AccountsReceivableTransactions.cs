namespace ManagerServer.HttpHandlers.Businesses.Business.Customers
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;

    // A customer's accounts receivable: the postings of their sales invoices and of the money received against them.
    sealed class AccountsReceivableTransactions : TransactionViewer
    {
        public Guid Customer;

        protected override Transaction[] GetTransactions()
        {
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.AccountsReceivable && x.Customer == Customer)
                .OrderByDescending(x => x.Date)
                .ToArray();
        }
    }
}
