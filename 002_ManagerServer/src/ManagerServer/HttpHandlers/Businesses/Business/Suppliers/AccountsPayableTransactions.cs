/*
 * Lists one supplier's accrual-basis general ledger transactions on the accounts payable account,
 * newest date first. Before returning them, it negates each transaction's base, transaction and
 * account amounts.
 */
using Manager.Model;
using Manager.Query;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Suppliers
{
    internal sealed class AccountsPayableTransactions : TransactionViewer
    {
        /// <summary>
        /// Defaults to an empty Guid. Only transactions whose Supplier equals this value are kept.
        /// </summary>
        public System.Guid Supplier = default(System.Guid);

        protected override Transaction[] GetTransactions()
        {
            var items = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, Manager.Model.Enums.AccountingBasis.Accrual)
                .Where(x => (x.Account == ChartOfAccounts.AccountsPayable && x.Supplier == Supplier))
                .OrderByDescending(x => x.Date)
                .ToArray();
            // Each amount's sign is flipped, so an amount stored as -200 is returned as 200.
            foreach (var item in items)
            {
                item.BaseAmount = item.BaseAmount * -1;
                item.TransactionAmount = item.TransactionAmount * -1;
                item.AccountAmount = item.AccountAmount * -1;
            }
            return items;
        }
    }
}
