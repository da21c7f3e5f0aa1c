/*
 * Lists the ledger entries that move one inventory item's quantity on hand, newest first, with a
 * running balance. GetRows keeps only general ledger transactions on the InventoryOnHand account
 * for the item in InventoryItem, sorts them, and starts the balance at the item's total quantity.
 * It then walks back through history, so each row shows the quantity left after that entry.
 */
using Manager;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.InventoryItems
{
    sealed class InventoryItemQtyTransactions : Table2
    {
        /// <summary>
        /// Key of the item whose entries are listed; callers set it together with FileID before the
        /// table is rendered.
        /// </summary>
        public Guid InventoryItem;

        protected override string GetTitle()
        {
            return Manager.Globalization.Strings.Transactions;
        }

        protected override Column[] GetColumns()
        {
            return new Column[] { new Column { Name = Manager.Globalization.Strings.Date, Type = typeof(DateTime) }, new Column { Name = Manager.Globalization.Strings.Transaction, Type = typeof(int) }, new Column { Name = "#", Type = typeof(int), IsOptional = true }, new Column { Name = Manager.Globalization.Strings.Description }, new Column { Name = Manager.Globalization.Strings.Contact, IsOptional = true }, new Column { Name = Manager.Globalization.Strings.Qty, Type = typeof(int), IsBold = true }, new Column { Name = Manager.Globalization.Strings.Balance, Type = typeof(int) } };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            // Sorting on Qty < 0 descending puts outgoing entries before incoming ones on the same
            // date, because true sorts above false.
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.None).Where(x => x.Account == ChartOfAccounts.InventoryOnHand && x.InventoryItem == InventoryItem).OrderByDescending(x => x.Date).ThenByDescending(x => x.Qty < 0).ToArray();
            // Starting from the total means the first, newest row shows the current quantity on
            // hand; a null Qty counts as zero.
            var balance = transactions.Sum(x => x.Qty ?? 0);
            var rows = new Row[transactions.Length];
            var currency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            for (int i = 0; i < rows.Length; i++)
            {
                var transaction = transactions[i];
                rows[i] = new Row { Edit = transaction.GetUrl(FileID.Value, referrer), Cells = new Cell[] { new Cell { Value = transaction.Date.ToLocalShortDisplayString() }, new Cell { Value = transaction.GetTypeDisplayName() }, new Cell { Value = transaction.Reference }, new Cell { Value = transaction.Description }, new Cell { Value = transaction.Contact }, new Cell { Value = transaction.Qty ?? 0, IsFlagged = (transaction.Qty ?? 0) < 0 }, new Cell { Value = balance, IsFlagged = balance < 0 } } };
                // Example: an older +5 and a newer −2 give a total of 3, so the −2 row shows 3,
                // the balance becomes 5, the +5 row shows 5, and the balance ends at 0.
                balance -= transaction.Qty ?? 0;
            }
            return rows;
        }
    }
}
