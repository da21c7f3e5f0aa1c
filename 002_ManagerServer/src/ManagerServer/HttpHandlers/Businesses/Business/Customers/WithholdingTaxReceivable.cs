namespace ManagerServer.HttpHandlers.Businesses.Business.Customers
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;

    // The tax a customer withheld from their payments (sales invoices with withholding tax, withholding tax receipts).
    sealed class WithholdingTaxReceivable : TransactionViewer
    {
        public Guid Customer;

        protected override Transaction[] GetTransactions()
        {
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.WithholdingTaxReceivable && x.Customer == Customer)
                .OrderByDescending(x => x.Date)
                .ToArray();
        }
    }
}
