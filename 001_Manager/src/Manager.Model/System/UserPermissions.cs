/*
 * Permission record for one user in one business, serialized with protobuf-net. User and Business
 * are Guid keys, AccessType and PermittedActions are enums, and tags 5 to 94 are booleans. The
 * flags from Summary (tag 5) to Settings (tag 32) have the same names and order as the Tabs
 * fields, shifted by four tags. Every flag starts false and both enums start at their first member
 * until set.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class UserPermissions : Object
    {
        /// <summary>
        /// User is non-nullable, so References.Contain(permissions, key) returns true whenever this
        /// field equals the key.
        /// </summary>
        [ProtoMember(1)]
        public Guid User;

        /// <summary>
        /// References.Contain checks Business the same way as User, so a business key is found in
        /// this field too.
        /// </summary>
        [ProtoMember(2)]
        public Guid Business;

        /// <summary>
        /// AccessType defaults to None, its zero member. Values are stored by number (None 0,
        /// FullAccess 1, CustomAccess 2), so these members must keep their order.
        /// </summary>
        [ProtoMember(3)]
        public AccessType AccessType;

        /// <summary>
        /// PermittedActions defaults to All, its zero member, so a new record, or one read without
        /// this tag, holds All rather than View.
        /// </summary>
        [ProtoMember(4)]
        public PermittedActions PermittedActions;

        /// <summary>
        /// Tags 5 to 32 copy the Tabs layout: Tabs tag n matches tag n + 4 here, so Tabs.Reports at
        /// 27 is Reports at 31.
        /// </summary>
        [ProtoMember(5)]
        public bool Summary;

        [ProtoMember(6)]
        public bool BankAccounts;

        [ProtoMember(7)]
        public bool CashAccounts;

        [ProtoMember(8)]
        public bool ExpenseClaims;

        [ProtoMember(9)]
        public bool Customers;

        [ProtoMember(10)]
        public bool SalesQuotes;

        [ProtoMember(11)]
        public bool SalesOrders;

        [ProtoMember(12)]
        public bool SalesInvoices;

        [ProtoMember(13)]
        public bool CreditNotes;

        [ProtoMember(14)]
        public bool DeliveryNotes;

        [ProtoMember(15)]
        public bool Suppliers;

        [ProtoMember(16)]
        public bool PurchaseOrders;

        [ProtoMember(17)]
        public bool PurchaseInvoices;

        [ProtoMember(18)]
        public bool DebitNotes;

        [ProtoMember(19)]
        public bool Employees;

        [ProtoMember(20)]
        public bool Payslips;

        [ProtoMember(21)]
        public bool InventoryItems;

        [ProtoMember(22)]
        public bool InventoryWriteOffs;

        [ProtoMember(23)]
        public bool ProductionOrders;

        [ProtoMember(24)]
        public bool BillableTime;

        [ProtoMember(25)]
        public bool BillableExpenses;

        [ProtoMember(26)]
        public bool FixedAssets;

        [ProtoMember(27)]
        public bool IntangibleAssets;

        [ProtoMember(28)]
        public bool CapitalAccounts;

        [ProtoMember(29)]
        public bool JournalEntries;

        [ProtoMember(30)]
        public bool Emails;

        [ProtoMember(31)]
        public bool Reports;

        [ProtoMember(32)]
        public bool Settings;

        /// <summary>
        /// From tag 33 on, many names match report types in this model, such as BalanceSheet,
        /// TrialBalance, CashSummary and TaxSummary, and none of these flags has a counterpart in
        /// Tabs.
        /// </summary>
        [ProtoMember(33)]
        public bool BalanceSheet;

        [ProtoMember(34)]
        public bool ProfitAndLossStatement;

        [ProtoMember(35)]
        public bool StatementOfChangesInEquity;

        [ProtoMember(36)]
        public bool GeneralLedgerSummary;

        [ProtoMember(37)]
        public bool TrialBalance;

        [ProtoMember(38)]
        public bool CashSummary;

        [ProtoMember(39)]
        public bool GeneralLedgerTransactions;

        [ProtoMember(40)]
        public bool TaxAudit;

        [ProtoMember(41)]
        public bool TaxSummary;

        [ProtoMember(42)]
        public bool TaxReconciliation;

        [ProtoMember(43)]
        public bool TaxTransactions;

        [ProtoMember(44)]
        public bool Australia_GstCalculationWorksheet;

        /// <summary>
        /// Tags depend only on the number in the attribute, so renaming a field such as this one
        /// leaves stored data readable, but changing its number does not.
        /// </summary>
        [ProtoMember(45)]
        public bool UnitedKingdom_VatReturn;

        [ProtoMember(46)]
        public bool AgedReceivables;

        [ProtoMember(47)]
        public bool CustomerStatements;

        [ProtoMember(48)]
        public bool AgedPayables;

        [ProtoMember(49)]
        public bool RemittanceAdvices;

        [ProtoMember(50)]
        public bool InventoryValueMovement;

        [ProtoMember(51)]
        public bool InventoryQuantityMovement;

        [ProtoMember(52)]
        public bool InventoryProfitMargin;

        [ProtoMember(53)]
        public bool FixedAssetSummary;

        [ProtoMember(54)]
        public bool ExpenseClaimsSummary;

        [ProtoMember(55)]
        public bool CapitalAccountsSummary;

        [ProtoMember(56)]
        public bool WorkInProgressReport;

        [ProtoMember(57)]
        public bool PayslipSummary;

        [ProtoMember(58)]
        public bool PayslipDeductionsSummary;

        [ProtoMember(59)]
        public bool PayslipContributionsSummary;

        [ProtoMember(60)]
        public bool StartingBalances;

        /// <summary>
        /// Tags 61 onward include names of settings types in this model, such as BusinessDetails
        /// (61), EmailSettings (62), SalesInvoiceTemplate (67) and WindowFacedEnvelope (70).
        /// </summary>
        [ProtoMember(61)]
        public bool BusinessDetails;

        [ProtoMember(62)]
        public bool EmailSettings;

        [ProtoMember(63)]
        public bool ChartOfAccounts;

        [ProtoMember(64)]
        public bool SalesInvoiceItems;

        [ProtoMember(65)]
        public bool PurchaseInvoiceItems;

        [ProtoMember(66)]
        public bool SalesQuoteTemplate;

        [ProtoMember(67)]
        public bool SalesInvoiceTemplate;

        [ProtoMember(68)]
        public bool PurchaseOrderTemplate;

        [ProtoMember(69)]
        public bool CurrencyPrefixSuffix;

        [ProtoMember(70)]
        public bool WindowFacedEnvelope;

        [ProtoMember(71)]
        public bool BusinessLogo;

        [ProtoMember(72)]
        public bool TaxCodes;

        [ProtoMember(73)]
        public bool CapitalSubaccounts;

        [ProtoMember(74)]
        public bool StartDate;

        [ProtoMember(75)]
        public bool TrackingCodes;

        [ProtoMember(76)]
        public bool CustomFields;

        [ProtoMember(77)]
        public bool ClassifiedBalanceSheet;

        [ProtoMember(78)]
        public bool PaymentAdviceCutaway;

        [ProtoMember(79)]
        public bool ExchangeRates;

        [ProtoMember(80)]
        public bool BaseCurrency;

        [ProtoMember(81)]
        public bool HtmlThemes;

        [ProtoMember(82)]
        public bool ExpenseClaimPayers;

        [ProtoMember(83)]
        public bool MultiStepIncomeStatement;

        [ProtoMember(84)]
        public bool PayslipItems;

        [ProtoMember(85)]
        public bool EmailTemplates;

        /// <summary>
        /// These flags are plain booleans like the rest, and a record stored before the tag existed
        /// reads as false.
        /// </summary>
        [ProtoMember(86)]
        public bool RecurringSalesInvoices;

        [ProtoMember(87)]
        public bool LockDate;

        [ProtoMember(88)]
        public bool ViewTemplates;

        [ProtoMember(89)]
        public bool AutomaticCreditAllocations;

        [ProtoMember(90)]
        public bool InventoryKits;

        [ProtoMember(91)]
        public bool BankRules;

        [ProtoMember(92)]
        public bool RecurringPayslips;

        [ProtoMember(93)]
        public bool SupplierStatements;

        /// <summary>
        /// The highest tag in use is 94, so a new flag needs 95 or above; reusing or renumbering a
        /// tag would read stored records into the wrong field.
        /// </summary>
        [ProtoMember(94)]
        public bool Netherlands_VatReturn;
    }
}
