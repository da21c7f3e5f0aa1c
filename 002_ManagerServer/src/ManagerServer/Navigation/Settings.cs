/*
 * Declares the catalogue of business settings as public static Item records and returns them in
 * display order through GetAll. Each Item carries a Namespace string, a display name, an icon name
 * and, for active entries, the Type of the handler that serves it. Twenty-four entries use
 * localized names and set HttpHandler. The eight entries flagged Depreciated use English literals
 * and leave HttpHandler null, and GetAll mixes both kinds, so consumers must tell them apart by
 * that flag rather than by position. Every Item is created once at type initialization and shared
 * by all callers.
 */
using ManagerServer.HttpHandlers.Businesses.Business.Settings.BankRules;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.BaseCurrency;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.BusinessDetails;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.CapitalSubaccounts;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ClassifiedBalanceSheet;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.CustomFields;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailSettings;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailTemplates;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ExchangeRates;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ExpenseClaimPayers;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.InventoryKits;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.LockDate;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.PurchaseInvoiceItems;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringPayslips;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringSalesInvoices;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesInvoiceItems;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.StartDate;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.TrackingCodes;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates;
using System;

namespace ManagerServer.Navigation
{
    public static class Settings
    {
        /// <summary>
        /// A new array is built on each call from the current static fields. Its 32 entries include
        /// each field declared below exactly once. The order here, not the declaration order, is
        /// the listing order: BusinessLogo, for example, is declared sixth but comes first.
        /// </summary>
        public static Settings.Item[] GetAll()
        {
            return new Item[]
            {
                BusinessLogo,
                BusinessDetails,
                ChartOfAccounts,
                StartDate,
                TaxCodes,
                EmailSettings,
                CustomFields,
                ClassifiedBalanceSheet,
                SalesInvoiceItems,
                PurchaseInvoiceItems,
                SalesQuoteTemplate,
                SalesInvoiceTemplate,
                PurchaseOrderTemplate,
                CurrencyPrefixSuffix,
                WindowFacedEnvelope,
                CapitalSubaccounts,
                TrackingCodes,
                PaymentAdviceCutaway,
                ExchangeRates,
                BaseCurrency,
                HtmlThemes,
                ExpenseClaimPayers,
                MultiStepIncomeStatement,
                PayslipItems,
                EmailTemplates,
                RecurringSalesInvoices,
                LockDate,
                ViewTemplates,
                AutomaticCreditAllocations,
                InventoryKits,
                BankRules,
                RecurringPayslips
            };
        }

        /// <summary>
        /// Public mutable fields filled by object initializers. Any field an entry omits keeps its
        /// default, so Depreciated is false and HttpHandler is null unless set.
        /// </summary>
        public sealed class Item
        {
            public string DisplayName;
            /// <summary>
            /// Equal to the field name for every entry in this class.
            /// </summary>
            public string Namespace;
            /// <summary>
            /// True only for the eight entries declared at the end of the class, and none of those
            /// sets HttpHandler.
            /// </summary>
            public bool Depreciated;
            /// <summary>
            /// Passed on as written. Several entries share one value: Content-41 is used for the
            /// three item lists, Transfers-75 for both recurring entries and design-14 for the
            /// three templates. The flagged entries use lower-case names.
            /// </summary>
            public string Icon;
            /// <summary>
            /// A Type rather than an instance, the same as Sections.Item and unlike Reports.Item.
            /// </summary>
            public Type HttpHandler;
        }

        /// <summary>
        /// typeof binds to the handler type itself, so renaming or removing that type stops this
        /// file from building instead of failing later at run time.
        /// </summary>
        public static Settings.Item BusinessDetails = new Item
        {
            Namespace = "BusinessDetails",
            DisplayName = Manager.Globalization.Strings.BusinessDetails,
            Icon = "Business-17",
            HttpHandler = typeof(BusinessDetailsForm),
        };

        public static Settings.Item EmailSettings = new Item
        {
            Namespace = "EmailSettings",
            DisplayName = Manager.Globalization.Strings.EmailSettings,
            Icon = "Communication-41",
            HttpHandler = typeof(EmailSettingsForm),
        };

        public static Settings.Item ChartOfAccounts = new Item
        {
            Namespace = "ChartOfAccounts",
            DisplayName = Manager.Globalization.Strings.Chart_of_accounts,
            Icon = "Content-33",
            HttpHandler = typeof(ChartOfAccounts),
        };

        public static Settings.Item SalesInvoiceItems = new Item
        {
            Namespace = "SalesInvoiceItems",
            DisplayName = Manager.Globalization.Strings.SalesInvoiceItems,
            Icon = "Content-41",
            HttpHandler = typeof(SalesInvoiceItems),
        };

        public static Settings.Item PurchaseInvoiceItems = new Item
        {
            Namespace = "PurchaseInvoiceItems",
            DisplayName = Manager.Globalization.Strings.PurchaseInvoiceItems,
            Icon = "Content-41",
            HttpHandler = typeof(PurchaseInvoiceItems),
        };

        public static Settings.Item BusinessLogo = new Item
        {
            Namespace = "BusinessLogo",
            DisplayName = Manager.Globalization.Strings.BusinessLogo,
            Icon = "Multimedia-14",
            HttpHandler = typeof(BusinessLogoForm),
        };

        /// <summary>
        /// Most entries rely on the using directives above, but this one names its handler with the
        /// full namespace, as do TrackingCodes, ClassifiedBalanceSheet and ExchangeRates.
        /// </summary>
        public static Settings.Item TaxCodes = new Item
        {
            Namespace = "TaxCodes",
            DisplayName = Manager.Globalization.Strings.TaxCodes,
            Icon = "Business-23",
            HttpHandler = typeof(ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes.TaxCodes),
        };

        public static Settings.Item CapitalSubaccounts = new Item
        {
            Namespace = "CapitalSubaccounts",
            DisplayName = Manager.Globalization.Strings.CapitalSubaccounts,
            Icon = "Content-32",
            HttpHandler = typeof(CapitalSubaccounts),
        };

        public static Settings.Item StartDate = new Item
        {
            Namespace = "StartDate",
            DisplayName = Manager.Globalization.Strings.StartDate,
            Icon = "Time-2",
            HttpHandler = typeof(StartDateForm),
        };

        public static Settings.Item TrackingCodes = new Item
        {
            Namespace = "TrackingCodes",
            DisplayName = Manager.Globalization.Strings.TrackingCodes,
            Icon = "Business-77",
            HttpHandler = typeof(ManagerServer.HttpHandlers.Businesses.Business.Settings.TrackingCodes.TrackingCodes),
        };

        public static Settings.Item CustomFields = new Item
        {
            Namespace = "CustomFields",
            DisplayName = Manager.Globalization.Strings.CustomFields,
            Icon = "Edition-10",
            HttpHandler = typeof(CustomFields),
        };

        public static Settings.Item ClassifiedBalanceSheet = new Item
        {
            Namespace = "ClassifiedBalanceSheet",
            DisplayName = Manager.Globalization.Strings.ClassifiedBalanceSheet,
            Icon = "Content-37",
            HttpHandler = typeof(ManagerServer.HttpHandlers.Businesses.Business.Settings.ClassifiedBalanceSheet.ClassifiedBalanceSheet),
        };

        public static Settings.Item ExchangeRates = new Item
        {
            Namespace = "ExchangeRates",
            DisplayName = Manager.Globalization.Strings.ExchangeRates,
            Icon = "Business-72",
            HttpHandler = typeof(ManagerServer.HttpHandlers.Businesses.Business.Settings.ExchangeRates.ExchangeRates),
        };

        public static Settings.Item BaseCurrency = new Item
        {
            Namespace = "BaseCurrency",
            DisplayName = Manager.Globalization.Strings.BaseCurrency,
            Icon = "Business-64",
            HttpHandler = typeof(BaseCurrencyForm),
        };

        /// <summary>
        /// The handler type is ExpenseClaimsPayers, while the field and Namespace are
        /// ExpenseClaimPayers.
        /// </summary>
        public static Settings.Item ExpenseClaimPayers = new Item
        {
            Namespace = "ExpenseClaimPayers",
            DisplayName = Manager.Globalization.Strings.ExpenseClaimPayers,
            Icon = "Users-23",
            HttpHandler = typeof(ExpenseClaimsPayers),
        };

        public static Settings.Item MultiStepIncomeStatement = new Item
        {
            Namespace = "MultiStepIncomeStatement",
            DisplayName = Manager.Globalization.Strings.MultiStepIncomeStatement,
            Icon = "Text-39",
            HttpHandler = typeof(MultiStepIncomeStatement),
        };

        public static Settings.Item PayslipItems = new Item
        {
            Namespace = "PayslipItems",
            DisplayName = Manager.Globalization.Strings.PayslipItems,
            Icon = "Content-41",
            HttpHandler = typeof(PayslipItems),
        };

        public static Settings.Item EmailTemplates = new Item
        {
            Namespace = "EmailTemplates",
            DisplayName = Manager.Globalization.Strings.EmailTemplates,
            Icon = "Communication-66",
            HttpHandler = typeof(EmailTemplates),
        };

        public static Settings.Item RecurringSalesInvoices = new Item
        {
            Namespace = "RecurringSalesInvoices",
            DisplayName = Manager.Globalization.Strings.RecurringSalesInvoices,
            Icon = "Transfers-75",
            HttpHandler = typeof(RecurringSalesInvoices),
        };

        public static Settings.Item LockDate = new Item
        {
            Namespace = "LockDate",
            DisplayName = Manager.Globalization.Strings.LockDate,
            Icon = "Edition-55",
            HttpHandler = typeof(LockDateForm),
        };

        public static Settings.Item ViewTemplates = new Item
        {
            Namespace = "ViewTemplates",
            DisplayName = Manager.Globalization.Strings.ViewTemplates,
            Icon = "Programing-3",
            HttpHandler = typeof(ViewTemplates),
        };

        public static Settings.Item InventoryKits = new Item
        {
            Namespace = "InventoryKits",
            DisplayName = Manager.Globalization.Strings.InventoryKits,
            Icon = "Programing-2",
            HttpHandler = typeof(InventoryKits),
        };

        public static Settings.Item BankRules = new Item
        {
            Namespace = "BankRules",
            DisplayName = Manager.Globalization.Strings.BankRules,
            Icon = "Design-24",
            HttpHandler = typeof(BankRules),
        };

        public static Settings.Item RecurringPayslips = new Item
        {
            Namespace = "RecurringPayslips",
            DisplayName = Manager.Globalization.Strings.RecurringPayslips,
            Icon = "Transfers-75",
            HttpHandler = typeof(RecurringPayslips),
        };

        /// <summary>
        /// First of the eight flagged entries. Like the rest of them, it has Depreciated set to
        /// true, a literal English DisplayName and no HttpHandler, so code that reads HttpHandler
        /// for it gets null.
        /// </summary>
        public static Settings.Item AutomaticCreditAllocations = new Item
        {
            Namespace = "AutomaticCreditAllocations",
            DisplayName = "Automatic Credit Allocations",
            Depreciated = true,
            Icon = "content-36"
        };

        public static Settings.Item SalesQuoteTemplate = new Item
        {
            Namespace = "SalesQuoteTemplate",
            DisplayName = "Sales Quote Template",
            Depreciated = true,
            Icon = "design-14"
        };

        public static Settings.Item SalesInvoiceTemplate = new Item
        {
            Namespace = "SalesInvoiceTemplate",
            DisplayName = "Sales Invoice Template",
            Depreciated = true,
            Icon = "design-14"
        };

        public static Settings.Item PurchaseOrderTemplate = new Item
        {
            Namespace = "PurchaseOrderTemplate",
            DisplayName = "Purchase Order Template",
            Depreciated = true,
            Icon = "design-14"
        };

        public static Settings.Item CurrencyPrefixSuffix = new Item
        {
            Namespace = "CurrencyPrefixSuffix",
            DisplayName = "Currency Prefix / Suffix",
            Depreciated = true,
            Icon = "business-64"
        };

        public static Settings.Item WindowFacedEnvelope = new Item
        {
            Namespace = "WindowFacedEnvelope",
            DisplayName = "Window Faced Envelope",
            Depreciated = true,
            Icon = "communication-64"
        };

        public static Settings.Item PaymentAdviceCutaway = new Item
        {
            Namespace = "PaymentAdviceCutaway",
            DisplayName = "Payment Advice Cut-away",
            Depreciated = true,
            Icon = "business-21"
        };

        /// <summary>
        /// Its icon programing-3 differs only in letter case from the Programing-3 used by
        /// ViewTemplates, so a case-sensitive lookup treats them as two different names.
        /// </summary>
        public static Settings.Item HtmlThemes = new Item
        {
            Namespace = "HtmlThemes",
            DisplayName = "Html Themes",
            Depreciated = true,
            Icon = "programing-3"
        };
    }
}
