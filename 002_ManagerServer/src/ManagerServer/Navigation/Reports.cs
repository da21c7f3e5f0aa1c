/*
 * Defines the fixed catalogue of reports as public static Item records and hands them out in one
 * ordered array through GetAll. Each Item pairs a category heading and a display name with a
 * column number, 1 or 2, and a Namespace string. Three country-specific tax entries also carry a
 * ready-made HttpHandler instance. All entries are created once, when the Reports class is first
 * used, and GetAll only gathers those same objects into a new array, so callers share the Item
 * instances but not the array; the array order, not the declaration order, decides the listing
 * order.
 */
namespace ManagerServer.Navigation
{
    public static class Reports
    {
        /// <summary>
        /// Builds a fresh array on every call from the current values of the static fields.
        /// Reordering entries here changes the listing without touching any Item. Because the
        /// fields are read at call time, assigning a new Item to one of them changes what later
        /// calls return, while changing a field of an existing Item is seen by every caller that
        /// already holds it.
        /// </summary>
        public static Reports.Item[] GetAll()
        {
            // Blank lines separate category groups, and the column-1 groups come first.
            // StartingBalances is a general ledger entry with column 1, yet it sits at the very
            // end, after every column-2 entry.
            return new Item[]
            {
                BalanceSheet,
                ProfitAndLossStatement,
                StatementOfChangesInEquity,

                GeneralLedgerSummary,
                TrialBalance,
                CashSummary,
                GeneralLedgerTransactions,

                TaxAudit,
                TaxSummary,
                TaxReconciliation,
                TaxTransactions,
                Australia_GstCalculationWorksheet,
                UnitedKingdom_VatReturn,
                Netherlands_VatReturn,

                AgedReceivables,
                CustomerStatements,

                AgedPayables,
                SupplierStatements,
                RemittanceAdvices,

                InventoryValueMovement,
                InventoryQuantityMovement,
                InventoryProfitMargin,

                FixedAssetSummary,

                ExpenseClaimsSummary,

                CapitalAccountsSummary,

                WorkInProgress,

                PayslipSummary,
                PayslipDeductionsSummary,
                PayslipContributionsSummary,

                StartingBalances,
            };
        }

        /// <summary>
        /// A mutable record with public fields; every entry below is built with an object
        /// initializer, so any field it omits keeps its default: null for the strings and
        /// HttpHandler, 0 for Column.
        /// </summary>
        public sealed class Item
        {
            /// <summary>
            /// Grouping heading; several entries share one localized string, for example five
            /// entries under General_ledger and seven under TaxCodes.
            /// </summary>
            public string Category;
            /// <summary>
            /// Financial statement, general ledger and tax entries use 1; every other entry uses 2.
            /// </summary>
            public int Column;
            /// <summary>
            /// Most values come from Manager.Globalization.Strings, but the three country-specific
            /// tax entries use fixed English literals instead.
            /// </summary>
            public string DisplayName;
            /// <summary>
            /// Matches the field name for every entry except WorkInProgress, whose value is
            /// WorkInProgressReport, so code keyed on this string must use the value rather than
            /// the field name.
            /// </summary>
            public string Namespace;
            /// <summary>
            /// Set only on the Australia, United Kingdom and Netherlands tax entries; every other
            /// entry leaves it null.
            /// </summary>
            public HttpHandler HttpHandler;
        }

        /// <summary>
        /// Static initializers run once, so the localized strings read here are copied into the
        /// fields at type initialization, and a later change in what Manager.Globalization.Strings
        /// returns does not alter the stored Category or DisplayName.
        /// </summary>
        public static Item ProfitAndLossStatement = new Item
        {
            Category = Manager.Globalization.Strings.FinancialStatements,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.Profit_and_loss_statement,
            Namespace = "ProfitAndLossStatement",
        };

        /// <summary>
        /// Declared after ProfitAndLossStatement but placed first by GetAll.
        /// </summary>
        public static Item BalanceSheet = new Item
        {
            Category = Manager.Globalization.Strings.FinancialStatements,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.Balance_sheet,
            Namespace = "BalanceSheet",
        };

        public static Item StatementOfChangesInEquity = new Item
        {
            Category = Manager.Globalization.Strings.FinancialStatements,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.StatementOfChangesInEquity,
            Namespace = "StatementOfChangesInEquity",
        };

        public static Item CashSummary = new Item
        {
            Column = 1,
            Category = Manager.Globalization.Strings.General_ledger,
            Namespace = "CashSummary",
            DisplayName = Manager.Globalization.Strings.CashSummary
        };

        public static Item TrialBalance = new Item
        {
            Category = Manager.Globalization.Strings.General_ledger,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.Trial_balance,
            Namespace = "TrialBalance"
        };

        public static Item GeneralLedgerSummary = new Item
        {
            Category = Manager.Globalization.Strings.General_ledger,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.General_Ledger_Summary,
            Namespace = "GeneralLedgerSummary"
        };

        public static Item GeneralLedgerTransactions = new Item
        {
            Category = Manager.Globalization.Strings.General_ledger,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.GeneralLedgerTransactions,
            Namespace = "GeneralLedgerTransactions"
        };

        /// <summary>
        /// Shares the general ledger category and column 1 with the entries around it, yet GetAll
        /// lists it last.
        /// </summary>
        public static Item StartingBalances = new Item
        {
            Column = 1,
            Category = Manager.Globalization.Strings.General_ledger,
            Namespace = "StartingBalances",
            DisplayName = Manager.Globalization.Strings.StartingBalances
        };

        public static Item TaxAudit = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.Tax_Audit,
            Namespace = "TaxAudit"
        };

        public static Item TaxSummary = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.Tax_summary,
            Namespace = "TaxSummary"
        };

        public static Item TaxTransactions = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.TaxTransactions,
            Namespace = "TaxTransactions"
        };

        public static Item TaxReconciliation = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = Manager.Globalization.Strings.TaxReconciliation,
            Namespace = "TaxReconciliation"
        };

        /// <summary>
        /// The handler object is constructed during type initialization and the same instance
        /// serves every caller of this Item; if its constructor throws, the whole Reports type
        /// fails to initialize and none of its entries can be read.
        /// </summary>
        public static Item Australia_GstCalculationWorksheet = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = "GST Calculation Worksheet",
            Namespace = "Australia_GstCalculationWorksheet",
            HttpHandler = new HttpHandlers.Businesses.Business.Reports.CountryAustraliaGoodsAndServicesTax.GstCalculationWorksheetList()
        };

        public static Item UnitedKingdom_VatReturn = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = "VAT Return",
            Namespace = "UnitedKingdom_VatReturn",
            HttpHandler = new HttpHandlers.Businesses.Business.Reports.CountryUnitedKingdomValueAddedTax.VatReturnList()
        };

        /// <summary>
        /// The country in parentheses tells this entry apart from the United Kingdom entry, whose
        /// literal text is plain VAT Return.
        /// </summary>
        public static Item Netherlands_VatReturn = new Item
        {
            Category = Manager.Globalization.Strings.TaxCodes,
            Column = 1,
            DisplayName = "VAT Return (Netherlands)",
            Namespace = "Netherlands_VatReturn",
            HttpHandler = new HttpHandlers.Businesses.Business.Reports.CountryNetherlandsValueAddedTax.NetherlandsVatReturnList()
        };

        /// <summary>
        /// First of the column-2 entries; every entry declared from here on uses Column = 2.
        /// </summary>
        public static Item AgedReceivables = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Accounts_receivable,
            Namespace = "AgedReceivables",
            DisplayName = Manager.Globalization.Strings.Aged_receivables
        };

        public static Item CustomerStatements = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Accounts_receivable,
            Namespace = "CustomerStatements",
            DisplayName = Manager.Globalization.Strings.CustomerStatements
        };

        public static Item AgedPayables = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Accounts_payable,
            Namespace = "AgedPayables",
            DisplayName = Manager.Globalization.Strings.Aged_payables
        };

        public static Item SupplierStatements = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Accounts_payable,
            Namespace = "SupplierStatements",
            DisplayName = Manager.Globalization.Strings.SupplierStatements
        };

        public static Item RemittanceAdvices = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Accounts_payable,
            Namespace = "RemittanceAdvices",
            DisplayName = Manager.Globalization.Strings.RemittanceAdvices
        };

        public static Item InventoryValueMovement = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.InventoryItems,
            Namespace = "InventoryValueMovement",
            DisplayName = Manager.Globalization.Strings.InventoryValueMovement
        };

        public static Item InventoryQuantityMovement = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.InventoryItems,
            Namespace = "InventoryQuantityMovement",
            DisplayName = Manager.Globalization.Strings.InventoryQuantityMovement
        };

        public static Item InventoryProfitMargin = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.InventoryItems,
            Namespace = "InventoryProfitMargin",
            DisplayName = Manager.Globalization.Strings.InventoryProfitMargin
        };

        /// <summary>
        /// The three labels differ here: the Namespace ends in Report, the category is BillableTime
        /// and the visible name is the Billable_time string.
        /// </summary>
        public static Item WorkInProgress = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.BillableTime,
            Namespace = "WorkInProgressReport",
            DisplayName = Manager.Globalization.Strings.Billable_time
        };

        /// <summary>
        /// Fixed assets, expense claims, capital accounts and billable time each hold a single
        /// report in their category.
        /// </summary>
        public static Item FixedAssetSummary = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.FixedAssets,
            Namespace = "FixedAssetSummary",
            DisplayName = Manager.Globalization.Strings.FixedAssetSummary
        };

        public static Item ExpenseClaimsSummary = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.ExpenseClaims,
            Namespace = "ExpenseClaimsSummary",
            DisplayName = Manager.Globalization.Strings.ExpenseClaimsSummary
        };

        /// <summary>
        /// The three payslip entries share the Payslips category and are the last group in GetAll
        /// before StartingBalances.
        /// </summary>
        public static Item PayslipSummary = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Payslips,
            Namespace = "PayslipSummary",
            DisplayName = Manager.Globalization.Strings.PayslipSummary
        };

        public static Item PayslipDeductionsSummary = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Payslips,
            Namespace = "PayslipDeductionsSummary",
            DisplayName = Manager.Globalization.Strings.PayslipDeductionsSummary
        };

        public static Item PayslipContributionsSummary = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.Payslips,
            Namespace = "PayslipContributionsSummary",
            DisplayName = Manager.Globalization.Strings.PayslipContributionsSummary
        };

        public static Item CapitalAccountsSummary = new Item
        {
            Column = 2,
            Category = Manager.Globalization.Strings.CapitalAccounts,
            Namespace = "CapitalAccountsSummary",
            DisplayName = Manager.Globalization.Strings.CapitalAccountsSummary
        };
    }
}
