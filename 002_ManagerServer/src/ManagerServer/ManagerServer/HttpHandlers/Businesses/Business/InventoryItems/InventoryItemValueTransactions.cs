/*
 * Lists the accrual-basis general ledger transactions posted to the inventory-on-hand account for
 * the item in InventoryItem, newest date first, for the TransactionViewer base to show under the
 * Transactions title.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.InventoryItems
{
    sealed class InventoryItemValueTransactions : TransactionViewer
    {
        public Guid InventoryItem;

        protected override string GetTitle()
        {
            return Strings.Transactions;
        }

        protected override Manager.Query.Transaction[] GetTransactions()
        {
            // Within one date, ThenByDescending puts entries with a positive BaseAmount ahead of
            // zero or negative ones, since true sorts after false.
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.InventoryOnHand && x.InventoryItem == InventoryItem).OrderByDescending(x => x.Date).ThenByDescending(x => x.BaseAmount > 0).ToArray();
        }
    }
}
