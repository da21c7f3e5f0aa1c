/*
 * Lists one supplier's accrual-basis general ledger transactions on the supplier credits account,
 * newest date first. Unlike the accounts payable view, it returns amounts with their stored signs.
 */
using Manager.Model;
using Manager.Query;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Suppliers
{
    internal sealed class SupplierAdvancePayments : TransactionViewer
    {
        public System.Guid Supplier = default(System.Guid);

        protected override Transaction[] GetTransactions()
        {
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, Manager.Model.Enums.AccountingBasis.Accrual)
                .Where(x => (x.Account == ChartOfAccounts.SupplierCredits && x.Supplier == Supplier))
                .OrderByDescending(x => x.Date)
                .ToArray();
        }
    }
}
