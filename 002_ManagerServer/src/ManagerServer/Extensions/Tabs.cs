/*
 * Builds an Item for every tab of a business, holding its link and, for tabs tied to a model type,
 * the number of stored objects of that type. Visibility is decided next. Tabs without a count, and
 * Journal entries, always show. The others show when they hold data or are switched on in the
 * stored Tabs object. A user with custom access also needs the tab allowed in their permissions.
 * Tab names are read by reflection as bool fields of Manager.Model.Tabs and UserPermissions, so a
 * name without such a field fails at run time.
 */
namespace ManagerServer.Extensions
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;

    // The tabs of a business: the ones the business has chosen (Customize) or holds data in, as the user may see them.
    public static class Tabs
    {
        public sealed class Item
        {
            /// <summary>
            /// Name doubles as the field name for the reflection lookups, so it must match those
            /// fields exactly.
            /// </summary>
            public string Name;
            public string DisplayName;
            public string Icon;
            /// <summary>
            /// Relative link to the tab's page, with the business's FileID in the query.
            /// </summary>
            public string HttpHandler;
            public bool Visible;
            /// <summary>
            /// True for five tabs: BankAccounts, Customers, SalesInvoices, Employees and Payslips.
            /// </summary>
            public bool Popular;
            /// <summary>
            /// Null for Summary, Reports and Settings, which have no type; a null Count makes a tab
            /// always visible.
            /// </summary>
            public int? Count;
        }

        public sealed class Collection
        {
            // no choice of tabs stored yet
            public bool IsDefault;

            public Item Summary;
            public Item BankAccounts;
            public Item CashAccounts;
            public Item ExpenseClaims;
            public Item Customers;
            public Item SalesQuotes;
            public Item SalesOrders;
            public Item SalesInvoices;
            public Item CreditNotes;
            public Item DeliveryNotes;
            public Item Suppliers;
            public Item PurchaseOrders;
            public Item PurchaseInvoices;
            public Item DebitNotes;
            public Item Employees;
            public Item Payslips;
            public Item InventoryItems;
            public Item InventoryWriteOffs;
            public Item ProductionOrders;
            public Item BillableTime;
            public Item BillableExpenses;
            public Item FixedAssets;
            public Item IntangibleAssets;
            public Item CapitalAccounts;
            public Item JournalEntries;
            public Item Emails;
            public Item Reports;
            public Item Settings;

            /// <summary>
            /// Every Item field must be listed here. A tab left out skips the visibility pass and
            /// keeps Visible false.
            /// </summary>
            public Item[] GetAll()
            {
                return new[] { Summary, BankAccounts, CashAccounts, ExpenseClaims, Customers, SalesQuotes, SalesOrders, SalesInvoices, CreditNotes, DeliveryNotes, Suppliers, PurchaseOrders, PurchaseInvoices, DebitNotes, Employees, Payslips, InventoryItems, InventoryWriteOffs, ProductionOrders, BillableTime, BillableExpenses, FixedAssets, IntangibleAssets, CapitalAccounts, JournalEntries, Emails, Reports, Settings };
            }
        }

        public static Collection GetTabs(this HttpHandler httpHandler, bool applyUserPermissions = true, Guid? fileId = null)
        {
            // fileId builds the tabs of another business. Without it, the handler's FileID must
            // have a value.
            var id = fileId ?? httpHandler.FileID.Value;
            var all = httpHandler.Objects.Get(id);
            // The stored choice is one object with a fixed key. SingleOrDefault throws if two
            // objects share it.
            var chosen = all.OfType<Manager.Model.Tabs>().SingleOrDefault(x => x.Key == Serialization.Tabs);

            var tabs = new Collection
            {
                IsDefault = chosen == null,
                Summary = Tab(id, all, "Summary", Strings.Summary, "business-76", "summary", null, false),
                BankAccounts = Tab(id, all, "BankAccounts", Strings.BankAccounts, "business-69", "bank-accounts", typeof(BankAccount), true),
                CashAccounts = Tab(id, all, "CashAccounts", Strings.CashAccounts, "business-37", "cash-accounts", typeof(CashAccount), false),
                ExpenseClaims = Tab(id, all, "ExpenseClaims", Strings.ExpenseClaims, "business-41", "expense-claims", typeof(ExpenseClaim), false),
                Customers = Tab(id, all, "Customers", Strings.Customers, "users-23", "customers", typeof(Customer), true),
                SalesQuotes = Tab(id, all, "SalesQuotes", Strings.SalesQuotes, "design-23", "sales-quotes", typeof(SalesQuote), false),
                SalesOrders = Tab(id, all, "SalesOrders", Strings.SalesOrders, "business-6", "sales-orders", typeof(SalesOrder), false),
                SalesInvoices = Tab(id, all, "SalesInvoices", Strings.SalesInvoices, "communication-55", "sales-invoices", typeof(SalesInvoice), true),
                CreditNotes = Tab(id, all, "CreditNotes", Strings.CreditNotes, "edition-66", "credit-notes", typeof(CreditNote), false),
                DeliveryNotes = Tab(id, all, "DeliveryNotes", Strings.DeliveryNotes, "business-86", "delivery-notes", typeof(DeliveryNote), false),
                Suppliers = Tab(id, all, "Suppliers", Strings.Suppliers, "places-11", "suppliers", typeof(Supplier), false),
                PurchaseOrders = Tab(id, all, "PurchaseOrders", Strings.PurchaseOrders, "business-1", "purchase-orders", typeof(PurchaseOrder), false),
                PurchaseInvoices = Tab(id, all, "PurchaseInvoices", Strings.PurchaseInvoices, "time-3", "purchase-invoices", typeof(PurchaseInvoice), false),
                DebitNotes = Tab(id, all, "DebitNotes", Strings.DebitNotes, "files-47", "debit-notes", typeof(DebitNote), false),
                Employees = Tab(id, all, "Employees", Strings.Employees, "users-30", "employees", typeof(Employee), true),
                Payslips = Tab(id, all, "Payslips", Strings.Payslips, "business-48", "payslips", typeof(Payslip), true),
                InventoryItems = Tab(id, all, "InventoryItems", Strings.InventoryItems, "content-29", "inventory-items", typeof(InventoryItem), false),
                InventoryWriteOffs = Tab(id, all, "InventoryWriteOffs", Strings.InventoryWriteOffs, "design-7", "inventory-write-offs", typeof(InventoryWriteOff), false),
                ProductionOrders = Tab(id, all, "ProductionOrders", Strings.ProductionOrders, "places-13", "production-orders", typeof(ProductionOrder), false),
                BillableTime = Tab(id, all, "BillableTime", Strings.BillableTime, "time-1", "billable-time-entries", typeof(BillableTimeEntry), false),
                BillableExpenses = Tab(id, all, "BillableExpenses", Strings.BillableExpenses, "business-14", "billable-expenses", typeof(BillableExpense), false),
                FixedAssets = Tab(id, all, "FixedAssets", Strings.FixedAssets, "content-1", "fixed-assets", typeof(FixedAsset), false),
                IntangibleAssets = Tab(id, all, "IntangibleAssets", Strings.IntangibleAssets, "vote-11", "intangible-assets", typeof(IntangibleAsset), false),
                CapitalAccounts = Tab(id, all, "CapitalAccounts", Strings.CapitalAccounts, "users-8", "capital-accounts", typeof(CapitalAccount), false),
                JournalEntries = Tab(id, all, "JournalEntries", Strings.Journal_entries, "design-6", "journal-entries", typeof(JournalEntry), false),
                Emails = Tab(id, all, "Emails", Strings.Emails, "communication-42", "emails", typeof(Email), false),
                Reports = Tab(id, all, "Reports", Strings.Reports, "text-9", "reports", null, false),
                Settings = Tab(id, all, "Settings", Strings.Settings, "setting-8", "settings", null, false),
            };

            // With applyUserPermissions false, the tabs appear as the business has them, whoever
            // is asking.
            var permissions = applyUserPermissions ? httpHandler.GetCurrentUserPermissions() : null;
            foreach (var tab in tabs.GetAll())
            {
                // Journal entries stay visible even with none stored, unlike the other counted
                // tabs.
                var alwaysOn = tab.Count == null || tab.Name == "JournalEntries";
                // Example: CashAccounts with Count 0 and no stored choice is hidden. With one cash
                // account, or its Tabs field set to true, it shows. Reflection on the stored
                // choice runs only for counted tabs other than Journal entries.
                tab.Visible = alwaysOn || tab.Count > 0 || (chosen != null && (bool)typeof(Manager.Model.Tabs).GetField(tab.Name).GetValue(chosen));
                // Custom access can only hide tabs, never bring back one hidden above. Other
                // access types skip this step.
                if (permissions != null && permissions.AccessType == AccessType.CustomAccess)
                    tab.Visible &= (bool)typeof(UserPermissions).GetField(tab.Name).GetValue(permissions);
            }

            return tabs;
        }

        /// <summary>
        /// Counts objects whose exact type equals the given type, since GetType is compared;
        /// objects of derived types are not counted.
        /// </summary>
        static Item Tab(Guid fileId, Manager.Model.Object[] all, string name, string displayName, string icon, string handler, Type type, bool popular)
        {
            return new Item
            {
                Name = name,
                DisplayName = displayName,
                Icon = icon,
                HttpHandler = handler + "?FileID=" + fileId,
                Popular = popular,
                Count = type == null ? (int?)null : all.Count(x => x.GetType() == type)
            };
        }
    }
}
