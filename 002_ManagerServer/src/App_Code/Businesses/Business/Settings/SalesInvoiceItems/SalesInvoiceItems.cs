/*
 * Lists the file's sales invoice items as a Table2 grid sorted by name, with columns for name,
 * description and a bold decimal unit price. The New button and each row's edit link open
 * SalesInvoiceItemForm, passing the current page as referrer so the form can return here.
 * GetExportableType gives SalesInvoiceItem as the export type.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesInvoiceItems
{
    using System;
    using System.Linq;
    using HttpFramework;
    using HttpFramework.Html;
    using Extensions;
    using Manager.Model;

    internal sealed class SalesInvoiceItems : Table2
    {
        protected override string GetTitle()
        {
            return Manager.Globalization.Strings.SalesInvoiceItems;
        }

        protected override Type GetExportableType()
        {
            return typeof(SalesInvoiceItem);
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Manager.Globalization.Strings.NewSalesInvoiceItem, HttpHandler = new SalesInvoiceItemForm { FileID = FileID, Referrer = ToReferrer() } }
            };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Manager.Globalization.Strings.Name },
                new Column { Name = Manager.Globalization.Strings.Description },
                new Column { Name = Manager.Globalization.Strings.Unit_price, Type = typeof(decimal), IsBold = true }
            };
        }

        protected override Row[] GetRows()
        {
            var items = Objects.Get(FileID.Value).OfType<SalesInvoiceItem>().OrderBy(x => x.Name).ToArray();

            // The items and rows arrays share the index i, so row order follows the name sort.
            var rows = new Row[items.Length];
            for (var i = 0; i < rows.Length; i++)
            {
                rows[i] = new Row();
                rows[i].Edit = new SalesInvoiceItemForm { FileID = FileID, Key = items[i].Key, Referrer = ToReferrer() };
                // The item's Inactive flag is handed to the row so Table2 can treat inactive items
                // differently.
                rows[i].Inactive = items[i].Inactive;
                // Cells follow the column order above; a null unit price leaves its cell empty
                // instead of showing zero.
                rows[i].Cells = new[]
                {
                    new Cell { Value = items[i].Name },
                    new Cell { Value = items[i].Description },
                    new Cell { Value = items[i].UnitPrice.HasValue ? items[i].UnitPrice.Value.ToNumberString() : null }
                };
            }
            return rows;
        }
    }
}
