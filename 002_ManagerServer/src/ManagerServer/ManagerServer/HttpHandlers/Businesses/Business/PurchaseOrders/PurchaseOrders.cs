/*
 * Lists the purchase orders of one business file as a table, with a button for creating a new
 * order. Columns are Date, #, Supplier and Description, then each custom field marked for display
 * on the list, then Amount. GetRows builds cells in that same order for each order returned by the
 * purchase-order query, so columns and cells must stay aligned. Each row links to the order's view
 * and to an edit form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;
using Manager;
using Manager.Globalization;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders
{
    sealed class PurchaseOrders : Table2
    {
        protected override string GetTitle()
        {
            return Strings.PurchaseOrders;
        }

        /// <summary>
        /// The new-order form gets a referrer to the order view with AppendKeyToReferrer set.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
                { 
                    new TitleButton
                    {
                        Name = Strings.NewPurchaseOrder, 
                        HttpHandler = new PurchaseOrderForm() 
                        { 
                            FileID = FileID, 
                            Referrer = new PurchaseOrderView() { FileID = FileID }.ToReferrer(),
                            AppendKeyToReferrer = true,
                        }
                    },
                };
        }

        protected override Table2.Column[] GetColumns()
        {
            List<Table2.Column> cols = new List<Column>();
            cols.Add(new Column { Name = Strings.Date, Type = typeof(DateTime) });
            cols.Add(new Column { Name = "#", Type = typeof(int) });
            cols.Add(new Column { Name = Strings.Supplier });
            cols.Add(new Column { Name = Strings.Description, IsOptional = true });

            // Same filter and ordering as in GetRows; if the two differ, custom-field cells land
            // under the wrong headings.
            CustomField[] customFields = Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.PurchaseOrder && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
            foreach (CustomField customField in customFields)
            {
                cols.Add(new Column 
                { 
                    Name = customField.Name, 
                    Type = typeof(string)
                });
            }

            cols.Add(new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold=true});
            return cols.ToArray();
        }

        protected override Row[] GetRows()
        {
            CustomField[] customFields = Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.PurchaseOrder && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();

            // Captured once and given to every row's edit form, so saving an edited order returns
            // to this list.
            Guid viewReferrer = ToReferrer();
            Guid? baseCurrency = this.GetBaseCurrencyGuid();

            // Each item supplies the values for one row, in the order returned.
            ManagerServer.Extensions.PurchaseOrders.Item[] items = ManagerServer.Extensions.PurchaseOrders.GetPurchaseOrders(this);

            Row[] rows = new Row[items.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                ManagerServer.Extensions.PurchaseOrders.Item item = items[i];

                rows[i] = new Row();
                rows[i].Edit = new PurchaseOrderForm()
                    { 
                        FileID = FileID, 
                        Key = item.Key, 
                        Referrer = viewReferrer 
                    };

                rows[i].View = new PurchaseOrderView() 
                { 
                    FileID = FileID, 
                    Key = item.Key, 
                };

                List<Cell> cells = new List<Cell>();
                // A date later than today is flagged.
                cells.Add(new Cell { Value = item.Date, IsFlagged = item.Date.HasValue ? item.Date.Value > DateTimeWithTimeZone.Today : false });
                cells.Add(new Cell { Value = item.Reference });
                cells.Add(new Cell { Value = item.SupplierName });
                cells.Add(new Cell { Value = item.Description });

                foreach (CustomField customField in customFields)
                {
                    string value = string.Empty;

                    // An order with no value for a listed field gets an empty cell, keeping the
                    // column count fixed.
                    if (item.CustomFields != null && item.CustomFields.ContainsKey(customField.Key))
                    {
                        value = item.CustomFields[customField.Key];
                    }

                    cells.Add(new Cell
                    {
                        Value = value, 
                    });
                }

                // Amount is shown in the order's currency, falling back to the base currency when
                // the order has none.
                cells.Add(new Cell { Value = new CurrencyAmount(item.TotalAmount, item.Currency ?? baseCurrency) });

                rows[i].Cells = cells.ToArray();
            }

            return rows;
        }
    }
}
