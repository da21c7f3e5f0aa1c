/*
 * Builds the custom fields settings page as a list of tables, one per kind of record that can
 * carry custom fields, each listing that kind's existing fields with a button to add a new one.
 * All custom fields in the file are sorted and grouped by their Type once, then each table picks
 * up its group by the type Guid. The Account table always appears. Most other tables appear only
 * when their tab or item setting is visible. The withholding tax table instead depends on the
 * sales invoice data.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using System;
using System.Linq;
using System.Collections.Generic;
using ManagerServer.Extensions;
using IntExtensions = ManagerServer.Extensions.IntExtensions;
using static Manager.Serialization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.CustomFields
{
    sealed class CustomFields : Tables
    {
        protected override string GetTitle() => Strings.CustomFields;

        protected override DataTable[] GetDataTables()
        {
            var columns = new Column[]
            {
                new Column { Name = Strings.Position, IsOptional = true, TextAlign = TextAlign.Center, ColumnAlign = TextAlign.Center, Size = 60 },
                new Column { Name = Strings.Label, ColumnAlign = TextAlign.Left, TextAlign = TextAlign.Left },
            };
            var referrer   = this.ToReferrer();
            // Fields with no Position sort after every numbered one, and ties are broken by Name.
            // For example, positions 2, null and 1 come out as 1, 2, null. The sort runs before
            // GroupBy, which keeps source order inside each group, so each type's rows keep this
            // order. A field whose Type matches no table added below is never shown.
            var rows       = this.Objects.Get(FileID.Value).OfType<CustomField>().OrderBy(x => x.Position ?? int.MaxValue).ThenBy(x => x.Name).GroupBy(x => x.Type).ToDictionary(x => x.Key, x => x.Select(y => new Row
            {
                Edit  = new CustomFieldForm { FileID = FileID, Key = y.Key, Referrer = referrer },
                Cells = new Cell[]
                {
                    new Cell { Text = y.Position?.ToLocalString() },
                    new Cell { Text = y.Name },
                }
            }).ToArray());
            var tabs       = ManagerServer.Extensions.Tabs.GetTabs(this);
            var settings   = ManagerServer.Extensions.Settings.GetSettings(this);
            // Sales invoices are loaded only to decide whether the withholding tax table should
            // appear.
            var si         = this.Objects.Get(FileID.Value).OfType<SalesInvoice>().ToArray();
            var dataTables = new List<DataTable>();

            // Every table shares the same columns array and referrer. The new-field button
            // pre-sets the form's Type so the created field lands in this table. A type with no
            // fields yet gets null Rows rather than an empty array.
            void Add(string title, Guid type) => dataTables.Add(new DataTable
            {
                Title   = title,
                Columns = columns,
                Buttons = new TitleButton[] { new TitleButton { Name = Strings.NewCustomField, HttpHandler = new CustomFieldForm { FileID = FileID, Type = type, Referrer = referrer } } },
                Rows    = rows.ContainsKey(type) ? rows[type] : null,
            });

            Add(Strings.Account, GetGuidByType(typeof(GeneralLedgerAccount)));
            if(tabs.Customers    .Visible) Add(Strings.Customer       , GetGuidByType(typeof(Customer)           ));
            if(tabs.Suppliers    .Visible) Add(Strings.Supplier       , GetGuidByType(typeof(Supplier)           ));
            if(tabs.Employees    .Visible) Add(Strings.Employee       , GetGuidByType(typeof(Employee)           ));
            if(tabs.CreditNotes  .Visible) Add(Strings.CreditNote     , GetGuidByType(typeof(CreditNote)         ));
            if(tabs.DebitNotes   .Visible) Add(Strings.DebitNote      , GetGuidByType(typeof(DebitNote)          ));
            if(tabs.SalesInvoices.Visible) Add(Strings.SalesInvoice   , GetGuidByType(typeof(SalesInvoice)       ));
            // Only an invoice with a rate that is set and non-zero counts, so invoices with a null
            // or 0 rate never bring up the withholding tax table.
            if(si.Any(x => x.TdsRate != null && x.TdsRate != 0)) Add(Strings.WithholdingTax, GetGuidByType(typeof(WithholdingTaxReceipt)));
            if(tabs.SalesQuotes  .Visible) Add(Strings.SalesQuote     , GetGuidByType(typeof(SalesQuote)         ));
            if(tabs.SalesOrders  .Visible) Add(Strings.SalesOrder     , GetGuidByType(typeof(SalesOrder)         ));
            if(tabs.DeliveryNotes.Visible) Add(Strings.DeliveryNote   , GetGuidByType(typeof(DeliveryNote)       ));
            if(tabs.Payslips     .Visible) Add(Strings.Payslip        , GetGuidByType(typeof(Payslip)            ));
            if(tabs.JournalEntries.Visible) Add(Strings.Journal_entry , GetGuidByType(typeof(JournalEntry)       ));
            if(tabs.InventoryItems.Visible) Add(Strings.InventoryItem , GetGuidByType(typeof(InventoryItem)      ));
            if(tabs.InventoryWriteOffs.Visible) Add(Strings.InventoryWriteOffs, GetGuidByType(typeof(InventoryWriteOff)));
            if(tabs.FixedAssets       .Visible) Add(Strings.FixedAsset        , GetGuidByType(typeof(FixedAsset)       ));
            if(tabs.ExpenseClaims  .Visible) Add(Strings.ExpenseClaim  , GetGuidByType(typeof(ExpenseClaim)   ));
            if(tabs.PurchaseInvoices.Visible) Add(Strings.PurchaseInvoice, GetGuidByType(typeof(PurchaseInvoice)));
            if(tabs.PurchaseOrders .Visible) Add(Strings.PurchaseOrder , GetGuidByType(typeof(PurchaseOrder) ));
            // The item-level tables follow the Settings visibility flags rather than the tabs used
            // above.
            if(settings.SalesInvoiceItems   .Visible) Add(Strings.SalesInvoiceItem   , GetGuidByType(typeof(SalesInvoiceItem   )));
            if(settings.PurchaseInvoiceItems.Visible) Add(Strings.PurchaseInvoiceItem, GetGuidByType(typeof(PurchaseInvoiceItem)));

            // Tables come out in the order of the Add calls above, which is their order on the
            // page.
            return dataTables.ToArray();
        }
    }
}
