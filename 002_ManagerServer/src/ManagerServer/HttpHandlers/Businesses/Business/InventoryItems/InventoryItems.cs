/*
 * Lists every inventory item, ordered by code, with its prices, any custom fields set to show on
 * the list, its quantity on hand and its total cost. GetColumns and GetRows build custom field
 * columns and cells with the same filter and order (Position, then Name), so each cell lines up
 * under its column. Quantity and cost come from grouping InventoryOnHand ledger transactions by
 * item. The quantity cell opens InventoryItemQtyTransactions and the cost cell opens
 * InventoryItemValueTransactions for that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager;
using ManagerServer.Extensions;
using Manager.Model;
using Manager.Query;
using Manager.Model.Enums;

namespace ManagerServer.HttpHandlers.Businesses.Business.InventoryItems
{
    sealed class InventoryItems : Table2
    {
        protected override string GetTitle()
        {
            return Manager.Globalization.Strings.InventoryItems;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[] { new TitleButton { Name = Manager.Globalization.Strings.NewInventoryItem, HttpHandler = new InventoryItemForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            var columns = new List<Column>();
            columns.Add(new Column { Name = Manager.Globalization.Strings.Code, Type = typeof(int) });
            columns.Add(new Column { Name = Manager.Globalization.Strings.Name });
            columns.Add(new Column { Name = Manager.Globalization.Strings.Description, IsOptional = true });
            columns.Add(new Column { Name = Manager.Globalization.Strings.PurchasePrice, Type = typeof(decimal), IsOptional = true });
            columns.Add(new Column { Name = Manager.Globalization.Strings.SalePrice, Type = typeof(decimal), IsOptional = true });
            // Position orders the fields, and Name breaks ties between fields that share a
            // Position, so the order does not change from one render to the next.
            var customFields = Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.InventoryItem && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name);
            foreach (var cf in customFields)
                columns.Add(new Column { Name = cf.Name });
            columns.Add(new Column { Name = Manager.Globalization.Strings.Qty, Type = typeof(decimal) });
            columns.Add(new Column { Name = Manager.Globalization.Strings.Total_cost, Type = typeof(decimal) });
            return columns.ToArray();
        }

        protected override Row[] GetRows()
        {
            // This must use the same filter and order as GetColumns, or custom field values land
            // under the wrong headings.
            var customFields = Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.InventoryItem && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
            // The base currency key tags each total cost amount so it is shown in the file's base
            // currency.
            var id = this.GetBaseCurrencyGuid();
            var referrer = ToReferrer();
            var inventoryItems = Objects.Get(FileID.Value).OfType<InventoryItem>().OrderBy(x => x.Code).ToArray();
            // Entries without an inventory item are dropped so that grouping on
            // InventoryItem.Value below cannot fail on a null.
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.None).Where(x => x.Account == ChartOfAccounts.InventoryOnHand && x.InventoryItem != null).ToArray();
            var qty = transactions.GroupBy(x => x.InventoryItem.Value).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty ?? 1));
            // Total cost is the sum of each item's BaseAmount on the inventory account.
            var netAmount = transactions.GroupBy(x => x.InventoryItem.Value).ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
            var rows = new Row[inventoryItems.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var inventoryItem = inventoryItems[i];
                // The row ID is the item's key in short form, and editing opens the item form with
                // a referrer so the form can return to this list.
                rows[i] = new Row { ID = inventoryItem.Key.ToShortString(), Inactive = inventoryItem.Inactive, Edit = new InventoryItemForm { FileID = FileID, Key = inventoryItem.Key, Referrer = referrer } };
                var cells = new List<Cell>();
                cells.Add(new Cell { Value = inventoryItem.Code });
                cells.Add(new Cell { Value = inventoryItem.Name });
                cells.Add(new Cell { Value = inventoryItem.Description });
                cells.Add(new Cell { Value = inventoryItem.PurchasePrice });
                cells.Add(new Cell { Value = inventoryItem.SalePrice });
                foreach (var cf in customFields)
                {
                    // An item with no value for a field still gets an empty cell, so every row has
                    // as many cells as there are columns.
                    var value = string.Empty;
                    if (inventoryItem.CustomFields != null && inventoryItem.CustomFields.ContainsKey(cf.Key))
                        value = inventoryItem.CustomFields[cf.Key];
                    cells.Add(new Cell { Value = value });
                }
                // Items that have no inventory entries are not in the dictionary and show a
                // quantity of zero.
                string displayQty = qty.ContainsKey(inventoryItem.Key) ? qty[inventoryItem.Key].ToNumberString() : (0m).ToNumberString();
                if (!string.IsNullOrWhiteSpace(inventoryItem.UnitName))
                    displayQty += "&nbsp;" + inventoryItem.UnitName;
                cells.Add(new Cell { Value = displayQty, HttpHandler = new InventoryItemQtyTransactions { FileID = FileID, InventoryItem = inventoryItem.Key } });
                // Items with no entries show a cost of zero.
                cells.Add(new Cell { Value = new CurrencyAmount(netAmount.ContainsKey(inventoryItem.Key) ? netAmount[inventoryItem.Key] : 0m, id), HttpHandler = new InventoryItemValueTransactions { FileID = FileID, InventoryItem = inventoryItem.Key } });
                rows[i].Cells = cells.ToArray();
            }
            return rows;
        }

        /// <summary>
        /// Export uses the InventoryItem model type instead of the columns shown on screen.
        /// </summary>
        protected override Type GetExportableType()
        {
            return typeof(InventoryItem);
        }
    }
}
