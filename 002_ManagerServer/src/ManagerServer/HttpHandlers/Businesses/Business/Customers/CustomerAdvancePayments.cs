/*
 * Picks this customer's accrual-basis postings to the customer credits account, newest first, and
 * negates the amounts on each one so the credits read the other way round; TransactionViewer shows
 * the rows that GetTransactions returns.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Customers
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;

    // A customer's credits (money received in advance, credit notes), shown as amounts owed to the customer.
    sealed class CustomerAdvancePayments : TransactionViewer
    {
        public Guid Customer;

        protected override Transaction[] GetTransactions()
        {
            var items = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.CustomerCredits && x.Customer == Customer)
                .OrderByDescending(x => x.Date)
                .ToArray();
            foreach (var item in items)
            {
                // The base, transaction and account amounts are negated together so the three
                // figures keep one sign. For example, -150 becomes 150.
                item.BaseAmount = item.BaseAmount * -1;
                item.TransactionAmount = item.TransactionAmount * -1;
                item.AccountAmount = item.AccountAmount * -1;
            }
            return items;
        }
    }
}
