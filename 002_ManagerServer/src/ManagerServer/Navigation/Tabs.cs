/*
 * Defines the fixed set of tabs shown for a business. Each tab is an Item that holds a Namespace
 * string, a display name read from Strings, an icon key, the HttpHandler type that serves the tab,
 * and a Popular flag. Each Item is built once in a static field. GetAll collects all 28 of them
 * into an array in display order. Because the fields are public and not readonly, and Item's
 * fields are public too, any change to a tab is seen by every later caller.
 */
using System;
using ManagerServer.HttpHandlers.Businesses.Business.BankAccounts;
using ManagerServer.HttpHandlers.Businesses.Business.BillableTime;
using ManagerServer.HttpHandlers.Businesses.Business.CashAccounts;
using ManagerServer.HttpHandlers.Businesses.Business.CreditNotes;
using ManagerServer.HttpHandlers.Businesses.Business.Customers;
using ManagerServer.HttpHandlers.Businesses.Business.DebitNotes;
using ManagerServer.HttpHandlers.Businesses.Business.DeliveryNotes;
using ManagerServer.HttpHandlers.Businesses.Business.Emails;
using ManagerServer.HttpHandlers.Businesses.Business.Employees;
using ManagerServer.HttpHandlers.Businesses.Business.ExpenseClaims;
using ManagerServer.HttpHandlers.Businesses.Business.FixedAssets;
using ManagerServer.HttpHandlers.Businesses.Business.IntangibleAssets;
using ManagerServer.HttpHandlers.Businesses.Business.InventoryItems;
using ManagerServer.HttpHandlers.Businesses.Business.InventoryWriteOffs;
using ManagerServer.HttpHandlers.Businesses.Business.JournalEntries;
using ManagerServer.HttpHandlers.Businesses.Business.Payslips;
using ManagerServer.HttpHandlers.Businesses.Business.ProductionOrders;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders;
using ManagerServer.HttpHandlers.Businesses.Business.Reports;
using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;
using ManagerServer.HttpHandlers.Businesses.Business.SalesOrders;
using ManagerServer.HttpHandlers.Businesses.Business.SalesQuotes;
using ManagerServer.HttpHandlers.Businesses.Business.Settings;
using ManagerServer.HttpHandlers.Businesses.Business.Summary;
using ManagerServer.HttpHandlers.Businesses.Business.BillableExpenses;
using ManagerServer.HttpHandlers.Businesses.Business.CapitalAccounts;
using ManagerServer.HttpHandlers.Businesses.Business.Suppliers;
using Business = ManagerServer.HttpHandlers.Businesses.Business;
using Manager.Globalization;

namespace ManagerServer.Navigation
{
    public static class Tabs
    {
        /// <summary>
        /// Builds a new array on each call, so callers can reorder or trim their copy safely, but
        /// the Item objects inside it are the same shared instances. This array, not the order of
        /// the field declarations below, sets the display order. For example, SalesOrders is
        /// declared near the end but comes seventh here, straight after SalesQuotes. A new tab
        /// needs both a field and an entry in this list, or GetAll will not return it.
        /// </summary>
        public static Item[] GetAll()
        {
            return new[]
            {
                Summary, BankAccounts, CashAccounts, ExpenseClaims, Customers, SalesQuotes, SalesOrders, SalesInvoices,
                CreditNotes, DeliveryNotes, Suppliers, PurchaseOrders, PurchaseInvoices, DebitNotes, Employees, Payslips,
                InventoryItems, InventoryWriteOffs, ProductionOrders, BillableTime, BillableExpenses, FixedAssets, IntangibleAssets,
                CapitalAccounts, JournalEntries, Emails, Reports, Settings
            };
        }

        /// <summary>
        /// Static initializers run before any static member is used, so GetAll never sees a null
        /// field. DisplayName is read from Strings only once, when Tabs is first used. If what
        /// Strings returns changes later, these Items are not updated.
        /// </summary>
        public static Item Summary = new Item { Namespace = "Summary", DisplayName = Strings.Summary, Icon = "Business-76", HttpHandler = typeof(Business.Summary.Summary) };
        /// <summary>
        /// Popular is set to true for only five tabs: BankAccounts, Customers, SalesInvoices,
        /// Employees and Payslips. Every other tab keeps the default of false.
        /// </summary>
        public static Item BankAccounts = new Item { Namespace = "BankAccounts", DisplayName = Strings.BankAccounts, Icon = "Business-69", HttpHandler = typeof(Business.BankAccounts.BankAccounts), Popular = true };
        public static Item CashAccounts = new Item { Namespace = "CashAccounts", DisplayName = Strings.CashAccounts, Icon = "Business-37", HttpHandler = typeof(Business.CashAccounts.CashAccounts) };
        public static Item ExpenseClaims = new Item { Namespace = "ExpenseClaims", DisplayName = Strings.ExpenseClaims, Icon = "Business-41", HttpHandler = typeof(Business.ExpenseClaims.ExpenseClaims) };
        public static Item Customers = new Item { Namespace = "Customers", DisplayName = Strings.Customers, Icon = "Users-23", HttpHandler = typeof(Business.Customers.Customers), Popular = true };
        public static Item SalesQuotes = new Item { Namespace = "SalesQuotes", DisplayName = Strings.SalesQuotes, Icon = "Design-23", HttpHandler = typeof(Business.SalesQuotes.SalesQuotes) };
        public static Item SalesInvoices = new Item { Namespace = "SalesInvoices", DisplayName = Strings.SalesInvoices, Icon = "Communication-55", HttpHandler = typeof(Business.SalesInvoices.SalesInvoices), Popular = true };
        public static Item CreditNotes = new Item { Namespace = "CreditNotes", DisplayName = Strings.CreditNotes, Icon = "Edition-66", HttpHandler = typeof(Business.CreditNotes.CreditNotes) };
        public static Item DeliveryNotes = new Item { Namespace = "DeliveryNotes", DisplayName = Strings.DeliveryNotes, Icon = "Business-86", HttpHandler = typeof(Business.DeliveryNotes.DeliveryNotes) };
        public static Item Suppliers = new Item { Namespace = "Suppliers", DisplayName = Strings.Suppliers, Icon = "Places-11", HttpHandler = typeof(Business.Suppliers.Suppliers) };
        public static Item PurchaseOrders = new Item { Namespace = "PurchaseOrders", DisplayName = Strings.PurchaseOrders, Icon = "Business-1", HttpHandler = typeof(Business.PurchaseOrders.PurchaseOrders) };
        public static Item PurchaseInvoices = new Item { Namespace = "PurchaseInvoices", DisplayName = Strings.PurchaseInvoices, Icon = "Time-3", HttpHandler = typeof(Business.PurchaseInvoices.PurchaseInvoices) };
        public static Item InventoryItems = new Item { Namespace = "InventoryItems", DisplayName = Strings.InventoryItems, Icon = "Content-29", HttpHandler = typeof(Business.InventoryItems.InventoryItems) };
        /// <summary>
        /// The Namespace and the handler type name do not have to match. This tab's namespace is
        /// "BillableTime", but its handler type is BillableTimeEntries.
        /// </summary>
        public static Item BillableTime = new Item { Namespace = "BillableTime", DisplayName = Strings.BillableTime, Icon = "Time-1", HttpHandler = typeof(Business.BillableTime.BillableTimeEntries) };
        public static Item FixedAssets = new Item { Namespace = "FixedAssets", DisplayName = Strings.FixedAssets, Icon = "Content-1", HttpHandler = typeof(Business.FixedAssets.FixedAssets) };
        /// <summary>
        /// The display name comes from Strings.Journal_entries, which breaks the naming pattern the
        /// other tabs use.
        /// </summary>
        public static Item JournalEntries = new Item { Namespace = "JournalEntries", DisplayName = Strings.Journal_entries, Icon = "Design-6", HttpHandler = typeof(Business.JournalEntries.JournalEntries) };
        public static Item Emails = new Item { Namespace = "Emails", DisplayName = Strings.Emails, Icon = "Communication-42", HttpHandler = typeof(Business.Emails.Emails) };
        public static Item Reports = new Item { Namespace = "Reports", DisplayName = Strings.Reports, Icon = "Text-9", HttpHandler = typeof(Business.Reports.Reports) };
        public static Item Settings = new Item { Namespace = "Settings", DisplayName = Strings.Settings, Icon = "Setting-8", HttpHandler = typeof(Business.Settings.Settings) };
        public static Item SalesOrders = new Item { Namespace = "SalesOrders", DisplayName = Strings.SalesOrders, Icon = "Business-6", HttpHandler = typeof(Business.SalesOrders.SalesOrders) };
        public static Item Employees = new Item { Namespace = "Employees", DisplayName = Strings.Employees, Icon = "Users-30", HttpHandler = typeof(Business.Employees.Employees), Popular = true};
        public static Item Payslips = new Item { Namespace = "Payslips", DisplayName = Strings.Payslips, Icon = "Business-48", HttpHandler = typeof(Business.Payslips.Payslips), Popular = true};
        public static Item DebitNotes = new Item { Namespace = "DebitNotes", DisplayName = Strings.DebitNotes, Icon = "Files-47", HttpHandler = typeof(Business.DebitNotes.DebitNotes) };
        public static Item InventoryWriteOffs = new Item { Namespace = "InventoryWriteOffs", DisplayName = Strings.InventoryWriteOffs, Icon = "Design-7", HttpHandler = typeof(Business.InventoryWriteOffs.InventoryWriteOffs) };
        public static Item ProductionOrders = new Item { Namespace = "ProductionOrders", DisplayName = Strings.ProductionOrders, Icon = "Places-13", HttpHandler = typeof(Business.ProductionOrders.ProductionOrders) };
        public static Item BillableExpenses = new Item { Namespace = "BillableExpenses", DisplayName = Strings.BillableExpenses, Icon = "Business-14", HttpHandler = typeof(Business.BillableExpenses.BillableExpenses) };
        public static Item CapitalAccounts = new Item { Namespace = "CapitalAccounts", DisplayName = Strings.CapitalAccounts, Icon = "Users-8", HttpHandler = typeof(Business.CapitalAccounts.CapitalAccounts) };
        public static Item IntangibleAssets = new Item { Namespace = "IntangibleAssets", DisplayName = Strings.IntangibleAssets, Icon = "Vote-11", HttpHandler = typeof(Business.IntangibleAssets.IntangibleAssets) };
}

    /// <summary>
    /// A plain mutable holder with no constructor. Every value is set by an object initializer, and
    /// any field left out keeps its default: null, or false for Popular.
    /// </summary>
    public sealed class Item
    {
        public string DisplayName;
        public string Namespace;
        public string Icon;
        /// <summary>
        /// Stores a Type rather than an instance, so whatever uses the tab has to create or look up
        /// the handler itself.
        /// </summary>
        public Type HttpHandler;
        /// <summary>
        /// None of the code here reads this flag. It only records which tabs are marked, and it
        /// stays false unless set.
        /// </summary>
        public bool Popular;
    }
}
