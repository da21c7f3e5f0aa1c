/*
 * Lists purchase invoice items by name on a Table2 page, greying inactive ones. The New button and
 * each row's Edit link both open PurchaseInvoiceItemForm, blank or with the item's Key.
 * GetExportableType names PurchaseInvoiceItem, which makes Table2 offer batch update and delete to
 * users with full access.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PurchaseInvoiceItems
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The purchase invoice items of a business: named lines (account, description, unit price, tax and tracking codes)
    // a purchase invoice line can be filled from.
    sealed class PurchaseInvoiceItems : Table2
    {
        protected override string GetTitle()
        {
            return Strings.PurchaseInvoiceItems;
        }

        protected override Type GetExportableType()
        {
            return typeof(PurchaseInvoiceItem);
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Strings.NewPurchaseInvoiceItem, HttpHandler = new PurchaseInvoiceItemForm { FileID = FileID, Referrer = ToReferrer() } }
            };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Name },
                new Column { Name = Strings.Description, IsOptional = true },
                new Column { Name = Strings.Unit_price, Type = typeof(decimal), IsBold = true },
            };
        }

        protected override Row[] GetRows()
        {
            // One referrer shared by every row's edit form.
            var referrer = ToReferrer();
            return Objects.Get(FileID.Value).OfType<PurchaseInvoiceItem>()
                .OrderBy(x => x.Name)
                .Select(x => new Row
                {
                    Edit = new PurchaseInvoiceItemForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                    Inactive = x.Inactive,
                    Cells = new[]
                    {
                        new Cell { Value = x.Name },
                        new Cell { Value = x.Description },
                        new Cell { Value = x.UnitPrice.HasValue ? x.UnitPrice.Value.ToNumberString() : null },
                    }
                })
                .ToArray();
        }
    }
}
