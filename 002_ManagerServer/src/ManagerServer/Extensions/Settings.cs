/*
 * Builds the settings pages for one business. Each page gets a name, a display name, an icon, a
 * link and a visibility flag. GetSettings loads every stored object of the business file and the
 * file's tab visibility. From these it sets each page's default visibility: from enabled tabs,
 * from whether certain keyed objects exist, or from whether foreign currencies are in use. When
 * permissions are applied and the current user has custom access, those defaults are thrown away
 * and visibility comes only from the user's permission flags. Collection.GetAll returns all pages
 * as one array, so the permission step can walk every item in a single loop.
 */
using System.Linq;
using Manager;
using Manager.Model;
using Manager.Query;
using Manager.Globalization;

namespace ManagerServer.Extensions
{
    public static class Settings
    {
        /// <summary>
        /// One settings page entry. Its fields are public and mutable, and GetSettings rewrites
        /// Visible in place after the entry is built.
        /// </summary>
        public sealed class Item
        {
            /// <summary>
            /// Text shown for the page. Most entries take it from Strings. The template,
            /// prefix/suffix, envelope, cut-away, theme and credit-allocation entries use fixed
            /// English literals instead.
            /// </summary>
            public string DisplayName;
            /// <summary>
            /// Identifier that matches the Collection field holding the entry, e.g.
            /// "BusinessDetails".
            /// </summary>
            public string Name;
            /// <summary>
            /// Icon key kept as plain text. Several entries share one key, e.g. SalesInvoiceItems,
            /// PurchaseInvoiceItems and PayslipItems all use "content-41".
            /// </summary>
            public string Icon;
            /// <summary>
            /// Link to the page, always built from the handler's FileID. Form pages also carry a
            /// Key and a Referrer in their link.
            /// </summary>
            public string Url;
            /// <summary>
            /// Whether the page is offered. The default comes from business data and may then be
            /// overridden by the user's permissions.
            /// </summary>
            public bool Visible;
        }

        /// <summary>
        /// Holds one Item per settings page as named fields. Code can reach a page directly, such
        /// as settings.TaxCodes, while GetAll exposes the same objects as a list.
        /// </summary>
        public sealed class Collection
        {
            public Item BusinessDetails;
            public Item EmailSettings;
            public Item ChartOfAccounts;
            public Item SalesInvoiceItems;
            public Item PurchaseInvoiceItems;
            public Item SalesQuoteTemplate;
            public Item SalesInvoiceTemplate;
            public Item PurchaseOrderTemplate;
            public Item CurrencyPrefixSuffix;
            public Item WindowFacedEnvelope;
            public Item BusinessLogo;
            public Item TaxCodes;
            public Item CapitalSubaccounts;
            public Item StartDate;
            public Item TrackingCodes;
            public Item CustomFields;
            public Item ClassifiedBalanceSheet;
            public Item PaymentAdviceCutaway;
            public Item ExchangeRates;
            public Item BaseCurrency;
            public Item HtmlThemes;
            public Item ExpenseClaimPayers;
            public Item MultiStepIncomeStatement;
            public Item PayslipItems;
            public Item EmailTemplates;
            public Item RecurringSalesInvoices;
            public Item LockDate;
            public Item ViewTemplates;
            public Item AutomaticCreditAllocations;
            public Item InventoryKits;
            public Item BankRules;
            public Item RecurringPayslips;

            /// <summary>
            /// Returns all 32 items in a fixed order that differs from field order: CustomFields
            /// and ClassifiedBalanceSheet come right after ChartOfAccounts. The array holds the
            /// same Item references, so changing Visible on an element changes the Collection's
            /// field. A field left unset would appear as null, which is why GetSettings fills every
            /// field before its permission loop walks this array.
            /// </summary>
            public Item[] GetAll()
            {
                return new[] {
                    BusinessDetails,
                    EmailSettings,
                    ChartOfAccounts,
                    CustomFields,
                    ClassifiedBalanceSheet,
                    SalesInvoiceItems,
                    PurchaseInvoiceItems,
                    SalesQuoteTemplate,
                    SalesInvoiceTemplate,
                    PurchaseOrderTemplate,
                    CurrencyPrefixSuffix,
                    WindowFacedEnvelope,
                    BusinessLogo,
                    TaxCodes,
                    CapitalSubaccounts,
                    StartDate,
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
                    RecurringPayslips,
                };
            }
        }

        /// <summary>
        /// Targets the handler's own business file by reading FileID.Value, so the handler must
        /// have a file id set. Permissions are applied unless the caller passes false.
        /// </summary>
        public static Collection GetSettings(this HttpHandler httpHandler, bool applyUserPermissions = true)
        {
            return httpHandler.GetSettings(applyUserPermissions, httpHandler.FileID.Value);
        }

        /// <summary>
        /// Builds a fresh Collection with new Items on every call, so callers may change the result
        /// freely. The data that decides visibility (objects, tabs, currencies) is read for fileId.
        /// Every Url and the referrer are built from httpHandler.FileID instead, so the two ids
        /// normally name the same file.
        /// </summary>
        public static Collection GetSettings(this HttpHandler httpHandler, bool applyUserPermissions, System.Guid fileId)
        {
            // Every stored object of the file. It is scanned below for keyed single objects and
            // for print templates.
            var all = httpHandler.Objects.Get (fileId);

            // Tab visibility for the file, fetched with false as the second argument. Several
            // items copy or combine these tab flags as their default visibility.
            var tabs = Tabs.GetTabs (httpHandler, false, fileId);

            // SingleOrDefault throws if more than one object has the base-currency key. When none
            // has it, a new default BaseCurrency is used.
            var baseCurrency = all.OfType<Manager.Model.BaseCurrency> ().SingleOrDefault (x => x.Key == Serialization.BaseCurrency);
            if (baseCurrency == null)
                baseCurrency = new Manager.Model.BaseCurrency();

            // Link back to the settings page. It is passed as the Referrer of every form-style
            // item that also carries a Key.
            var referrer = new ManagerServer.HttpHandlers.Businesses.Business.Settings.Settings
            {
                FileID = httpHandler.FileID
            }.ToReferrer();

            // Default visibility follows a few rules. Many core pages are always true. Others
            // follow tabs: PurchaseInvoiceItems needs purchase invoices or purchase orders, and
            // EmailTemplates needs any of six document tabs, so a business with only Payslips
            // enabled still sees it. The template, prefix/suffix, envelope, cut-away and
            // credit-allocation pages show only when an object with their serialization key
            // already exists in the file. ExchangeRates needs at least one active foreign
            // currency, and HtmlThemes needs at least one SalesInvoicePrintTemplate.
            var settings = new Collection
            {
                BusinessDetails = new Item { Name = "BusinessDetails", DisplayName = Strings.BusinessDetails, Icon = "business-17", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.BusinessDetails.BusinessDetailsForm { FileID = httpHandler.FileID, Key = Serialization.BusinessDetails, Referrer = referrer }.ToUrl(), Visible = true },
                EmailSettings = new Item { Name = "EmailSettings", DisplayName = Strings.EmailSettings, Icon = "communication-41", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailSettings.EmailSettingsForm { FileID = httpHandler.FileID, Key = Serialization.EmailSettings, Referrer = referrer }.ToUrl(), Visible = true },
                ChartOfAccounts = new Item { Name = "ChartOfAccounts", DisplayName = Strings.Chart_of_accounts, Icon = "content-33", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts.ChartOfAccounts { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                CustomFields = new Item { Name = "CustomFields", DisplayName = Strings.CustomFields, Icon = "edition-10", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.CustomFields.CustomFields { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                SalesInvoiceItems = new Item { Name = "SalesInvoiceItems", DisplayName = Strings.SalesInvoiceItems, Icon = "content-41", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesInvoiceItems.SalesInvoiceItems { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.SalesInvoices.Visible },
                PurchaseInvoiceItems = new Item { Name = "PurchaseInvoiceItems", DisplayName = Strings.PurchaseInvoiceItems, Icon = "content-41", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.PurchaseInvoiceItems.PurchaseInvoiceItems { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.PurchaseInvoices.Visible || tabs.PurchaseOrders.Visible },
                BusinessLogo = new Item { Name = "BusinessLogo", DisplayName = Strings.BusinessLogo, Icon = "multimedia-14", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo.BusinessLogoForm { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                TaxCodes = new Item { Name = "TaxCodes", DisplayName = Strings.TaxCodes, Icon = "business-23", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes.TaxCodes { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                CapitalSubaccounts = new Item { Name = "CapitalSubaccounts", DisplayName = Strings.CapitalSubaccounts, Icon = "content-32", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.CapitalSubaccounts.CapitalSubaccounts { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.CapitalAccounts.Visible },
                StartDate = new Item { Name = "StartDate", DisplayName = Strings.StartDate, Icon = "time-2", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.StartDate.StartDateForm { FileID = httpHandler.FileID, Key = Manager.Serialization.StartDate, Referrer = referrer }.ToUrl(), Visible = true },
                TrackingCodes = new Item { Name = "TrackingCodes", DisplayName = Strings.TrackingCodes, Icon = "business-77", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.TrackingCodes.TrackingCodes { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                ClassifiedBalanceSheet = new Item { Name = "ClassifiedBalanceSheet", DisplayName = Strings.ClassifiedBalanceSheet, Icon = "content-37", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.ClassifiedBalanceSheet.ClassifiedBalanceSheet { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                ExchangeRates = new Item { Name = "ExchangeRates", DisplayName = Strings.ExchangeRates, Icon = "business-72", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.ExchangeRates.ExchangeRates { FileID = httpHandler.FileID }.ToUrl(), Visible = Manager.Query.Currencies.GetActiveForeignCurrencies (httpHandler.Objects, fileId).Length > 0 },
                BaseCurrency = new Item { Name = "BaseCurrency", DisplayName = Strings.BaseCurrency, Icon = "business-64", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.BaseCurrency.BaseCurrencyForm { FileID = httpHandler.FileID, Key = Serialization.BaseCurrency, Referrer = referrer }.ToUrl(), Visible = true },
                ExpenseClaimPayers = new Item { Name = "ExpenseClaimPayers", DisplayName = Strings.ExpenseClaimPayers, Icon = "users-23", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.ExpenseClaimPayers.ExpenseClaimsPayers { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.ExpenseClaims.Visible },
                MultiStepIncomeStatement = new Item { Name = "MultiStepIncomeStatement", DisplayName = Strings.MultiStepIncomeStatement, Icon = "text-39", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement.MultiStepIncomeStatement { FileID = httpHandler.FileID }.ToUrl(), Visible = true },
                PayslipItems = new Item { Name = "PayslipItems", DisplayName = Strings.PayslipItems, Icon = "content-41", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipItems { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.Payslips.Visible },
                EmailTemplates = new Item { Name = "EmailTemplates", DisplayName = Strings.EmailTemplates, Icon = "communication-66", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailTemplates.EmailTemplates { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.SalesInvoices.Visible || tabs.SalesQuotes.Visible || tabs.DeliveryNotes.Visible || tabs.PurchaseInvoices.Visible || tabs.PurchaseOrders.Visible || tabs.Payslips.Visible },
                RecurringSalesInvoices = new Item { Name = "RecurringSalesInvoices", DisplayName = Strings.RecurringSalesInvoices, Icon = "transfers-75", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringSalesInvoices.RecurringSalesInvoices { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.SalesInvoices.Visible },
                LockDate = new Item { Name = "LockDate", DisplayName = Strings.LockDate, Icon = "edition-55", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.LockDate.LockDateForm { FileID = httpHandler.FileID, Key = Serialization.LockDate, Referrer = referrer }.ToUrl(), Visible = true },
                ViewTemplates = new Item { Name = "ViewTemplates", DisplayName = Strings.ViewTemplates, Icon = "programing-3", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates.ViewTemplates { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.SalesInvoices.Visible },
                InventoryKits = new Item { Name = "InventoryKits", DisplayName = Strings.InventoryKits, Icon = "programing-2", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.InventoryKits.InventoryKits { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.InventoryItems.Visible },
                BankRules = new Item { Name = "BankRules", DisplayName = Strings.BankRules, Icon = "design-24", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.BankRules.BankRules { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.BankAccounts.Visible },
                RecurringPayslips = new Item { Name = "RecurringPayslips", DisplayName = Strings.RecurringPayslips, Icon = "transfers-75", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringPayslips.RecurringPayslips { FileID = httpHandler.FileID }.ToUrl(), Visible = tabs.Payslips.Visible },
                SalesQuoteTemplate = new Item { Name = "SalesQuoteTemplate", DisplayName = "Sales Quote Template", Icon = "design-14", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesQuoteTemplate.SalesQuoteTemplateForm { FileID = httpHandler.FileID, Key = Serialization.SalesQuoteTemplate, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.SalesQuoteTemplate) },

                SalesInvoiceTemplate = new Item { Name = "SalesInvoiceTemplate", DisplayName = "Sales Invoice Template", Icon = "design-14", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesInvoiceTemplate.SalesInvoiceTemplateForm { FileID = httpHandler.FileID, Key = Serialization.SalesInvoiceTemplate, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.SalesInvoiceTemplate) },
                PurchaseOrderTemplate = new Item { Name = "PurchaseOrderTemplate", DisplayName = "Purchase Order Template", Icon = "design-14", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.PurchaseOrderTemplate.PurchaseOrderTemplateForm { FileID = httpHandler.FileID, Key = Serialization.PurchaseOrderTemplate, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.PurchaseOrderTemplate) },
                CurrencyPrefixSuffix = new Item { Name = "CurrencyPrefixSuffix", DisplayName = "Currency Prefix / Suffix", Icon = "business-64", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.CurrencyPrefixSuffix.CurrencyPrefixSuffixForm { FileID = httpHandler.FileID, Key = Serialization.CurrencyPrefixSuffix, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.CurrencyPrefixSuffix) },
                WindowFacedEnvelope = new Item { Name = "WindowFacedEnvelope", DisplayName = "Window Faced Envelope", Icon = "communication-64", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.WindowFacedEnvelope.WindowFacedEnvelopeForm { FileID = httpHandler.FileID, Key = Serialization.WindowFacedEnvelope, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.WindowFacedEnvelope) },
                PaymentAdviceCutaway = new Item { Name = "PaymentAdviceCutaway", DisplayName = "Payment Advice Cut-away", Icon = "business-21", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.PaymentAdviceCutaway.PaymentAdviceCutawayForm { FileID = httpHandler.FileID, Key = Serialization.PaymentAdviceCutaway, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.PaymentAdviceCutaway) },
                HtmlThemes = new Item { Name = "HtmlThemes", DisplayName = "HTML Themes", Icon = "programing-3", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.HtmlThemes.HtmlThemes { FileID = httpHandler.FileID }.ToUrl(), Visible = all.OfType<SalesInvoicePrintTemplate>().Any() },

                AutomaticCreditAllocations = new Item { Name = "AutomaticCreditAllocations", DisplayName = "Automatic Credit Allocations", Icon = "content-36", Url = new ManagerServer.HttpHandlers.Businesses.Business.Settings.AutomaticCreditAllocations.AutomaticCreditAllocationsForm { FileID = httpHandler.FileID, Key = Serialization.AutomaticCreditAllocations, Referrer = referrer }.ToUrl(), Visible = all.Any(x => x.Key == Serialization.AutomaticCreditAllocations) },
            };

            // If applyUserPermissions is false, or the user's access type is anything other than
            // custom, the data-derived visibility is returned unchanged.
            if (applyUserPermissions)
            {
                httpHandler.GetCurrentUser();
                // Permissions of the current user. Only AccessType and the per-page flags are read
                // here.
                var currentUserPermissions = httpHandler.GetCurrentUserPermissions();
                // Custom access replaces the defaults rather than narrowing them: every item is
                // hidden, then each permitted page is switched on regardless of its data rule.
                // Example: a user allowed only BusinessDetails and ExchangeRates sees exactly
                // those two, and sees ExchangeRates even when no foreign currency is active.
                // Likewise, a SalesQuoteTemplate permission shows that page even though no
                // template object exists.
                if (currentUserPermissions.AccessType == AccessType.CustomAccess)
                {
                    // This hiding step must run before the grants below. Otherwise a page made
                    // visible by its data rule would stay visible without permission.
                    foreach (var item in settings.GetAll())
                        item.Visible = false;
                    // Each grant touches only its own item, so the order of the grants among
                    // themselves does not change the result.
                    if (currentUserPermissions.BusinessDetails)
                        settings.BusinessDetails.Visible = true;
                    if (currentUserPermissions.EmailSettings)
                        settings.EmailSettings.Visible = true;
                    if (currentUserPermissions.ChartOfAccounts)
                        settings.ChartOfAccounts.Visible = true;
                    if (currentUserPermissions.SalesQuoteTemplate)
                        settings.SalesQuoteTemplate.Visible = true;
                    // These two are set straight from their flags. Since every item is already
                    // hidden at this point, the result is the same as the if-form used for the
                    // other items.
                    settings.SalesInvoiceItems.Visible = currentUserPermissions.SalesInvoiceItems;
                    settings.PurchaseInvoiceItems.Visible = currentUserPermissions.PurchaseInvoiceItems;
                    if (currentUserPermissions.SalesInvoiceTemplate)
                        settings.SalesInvoiceTemplate.Visible = true;
                    if (currentUserPermissions.PurchaseOrderTemplate)
                        settings.PurchaseOrderTemplate.Visible = true;
                    if (currentUserPermissions.CurrencyPrefixSuffix)
                        settings.CurrencyPrefixSuffix.Visible = true;
                    if (currentUserPermissions.WindowFacedEnvelope)
                        settings.WindowFacedEnvelope.Visible = true;
                    if (currentUserPermissions.BusinessLogo)
                        settings.BusinessLogo.Visible = true;
                    if (currentUserPermissions.TaxCodes)
                        settings.TaxCodes.Visible = true;
                    if (currentUserPermissions.CapitalSubaccounts)
                        settings.CapitalSubaccounts.Visible = true;
                    if (currentUserPermissions.TrackingCodes)
                        settings.TrackingCodes.Visible = true;
                    if (currentUserPermissions.CustomFields)
                        settings.CustomFields.Visible = true;
                    if (currentUserPermissions.StartDate)
                        settings.StartDate.Visible = true;
                    if (currentUserPermissions.ClassifiedBalanceSheet)
                        settings.ClassifiedBalanceSheet.Visible = true;
                    if (currentUserPermissions.PaymentAdviceCutaway)
                        settings.PaymentAdviceCutaway.Visible = true;
                    if (currentUserPermissions.ExchangeRates)
                        settings.ExchangeRates.Visible = true;
                    if (currentUserPermissions.BaseCurrency)
                        settings.BaseCurrency.Visible = true;
                    if (currentUserPermissions.HtmlThemes)
                        settings.HtmlThemes.Visible = true;
                    if (currentUserPermissions.ExpenseClaimPayers)
                        settings.ExpenseClaimPayers.Visible = true;
                    if (currentUserPermissions.MultiStepIncomeStatement)
                        settings.MultiStepIncomeStatement.Visible = true;
                    if (currentUserPermissions.PayslipItems)
                        settings.PayslipItems.Visible = true;
                    if (currentUserPermissions.EmailTemplates)
                        settings.EmailTemplates.Visible = true;
                    if (currentUserPermissions.RecurringSalesInvoices)
                        settings.RecurringSalesInvoices.Visible = true;
                    if (currentUserPermissions.LockDate)
                        settings.LockDate.Visible = true;
                    if (currentUserPermissions.ViewTemplates)
                        settings.ViewTemplates.Visible = true;
                    if (currentUserPermissions.AutomaticCreditAllocations)
                        settings.AutomaticCreditAllocations.Visible = true;
                    if (currentUserPermissions.InventoryKits)
                        settings.InventoryKits.Visible = true;
                    if (currentUserPermissions.BankRules)
                        settings.BankRules.Visible = true;
                    if (currentUserPermissions.RecurringPayslips)
                        settings.RecurringPayslips.Visible = true;
                }
            }
            // Hidden items are still returned with their name, icon and Url; only Visible differs.
            return settings;
        }
    }
}
