/*
 * Describes the legacy index file for protobuf-net. Each ProtoMember number is the field tag on
 * disk, so renumbering or reusing a tag stops old files from reading back into the same members.
 * The root holds entities and users keyed by Guid plus one licence record. Each user carries
 * optional access records, each made of an access level and one flag per feature.
 */
namespace ManagerServer
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    // The index file of the data folder of older versions (businesses, users and their access, licence),
    // read once by HttpApplication to move its content into the objects of the system file.
    [ProtoContract]
    public sealed class Index
    {
        /// <summary>
        /// Initialised empty, so a file without entities or users still gives empty dictionaries,
        /// not null.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<Guid, EntityObject> Entities = new Dictionary<Guid, EntityObject>();

        [ProtoMember(2)]
        public Dictionary<Guid, UserObject> Users = new Dictionary<Guid, UserObject>();

        /// <summary>
        /// Null when the file holds no licence.
        /// </summary>
        [ProtoMember(3)]
        public LicenseObject License;

        /// <summary>
        /// Enums are stored as numbers: Regular is 0 and Admin is 1, so a user written without a
        /// type reads back as Regular.
        /// </summary>
        public enum UserType
        {
            Regular,
            Admin
        }

        /// <summary>
        /// Numbering differs from UserType: None is 0, Admin 1 and Regular 2, so the same stored
        /// number means different things in the two enums. An absent access type reads as None.
        /// </summary>
        public enum AccessType
        {
            None,
            Admin,
            Regular
        }

        /// <summary>
        /// Only the name is kept; the entity's key is its key in Entities.
        /// </summary>
        [ProtoContract]
        public sealed class EntityObject
        {
            [ProtoMember(1)]
            public string Name;
        }

        [ProtoContract]
        public sealed class UserObject
        {
            [ProtoMember(1)]
            public string Name;

            [ProtoMember(2)]
            public string Username;

            [ProtoMember(3)]
            public string Password;

            [ProtoMember(4)]
            public string Session;

            [ProtoMember(5)]
            public UserType Type;

            /// <summary>
            /// Unlike the root dictionaries, this one has no initialiser, so it is null for a user
            /// stored without access records.
            /// </summary>
            [ProtoMember(6)]
            public Dictionary<Guid, AccessControlObject> AccessControl;
        }

        /// <summary>
        /// Tag 1 is the access level; tags 2 to 52 are 51 feature flags, each false when absent
        /// from the file.
        /// </summary>
        [ProtoContract]
        public sealed class AccessControlObject
        {
            [ProtoMember(1)]
            public AccessType AccessType;

            [ProtoMember(2)]
            public bool AgedPayables;

            [ProtoMember(3)]
            public bool AgedReceivables;

            [ProtoMember(4)]
            public bool Australia_GstCalculationWorksheet;

            [ProtoMember(5)]
            public bool BalanceSheet;

            [ProtoMember(6)]
            public bool BankAccounts;

            [ProtoMember(7)]
            public bool BillableTime;

            [ProtoMember(8)]
            public bool BusinessDetails;

            [ProtoMember(9)]
            public bool BusinessLogo;

            [ProtoMember(10)]
            public bool CapitalAccounts;

            [ProtoMember(11)]
            public bool CashAccounts;

            [ProtoMember(12)]
            public bool ChartOfAccounts;

            [ProtoMember(13)]
            public bool ClassifiedBalanceSheet;

            [ProtoMember(14)]
            public bool CreditNotes;

            [ProtoMember(15)]
            public bool CurrencyPrefixSuffix;

            [ProtoMember(16)]
            public bool Customers;

            [ProtoMember(17)]
            public bool CustomFields;

            [ProtoMember(18)]
            public bool DeliveryNotes;

            [ProtoMember(19)]
            public bool EmailSettings;

            [ProtoMember(20)]
            public bool ExpenseClaims;

            [ProtoMember(21)]
            public bool FixedAssets;

            [ProtoMember(22)]
            public bool FixedAssetSummary;

            [ProtoMember(23)]
            public bool GeneralLedgerSummary;

            [ProtoMember(24)]
            public bool GeneralLedgerTransactions;

            [ProtoMember(25)]
            public bool InventoryItems;

            [ProtoMember(26)]
            public bool InventoryMovement;

            [ProtoMember(27)]
            public bool InventoryProfitMargin;

            [ProtoMember(28)]
            public bool JournalEntries;

            [ProtoMember(29)]
            public bool ProfitAndLossStatement;

            [ProtoMember(30)]
            public bool PurchaseInvoiceItems;

            [ProtoMember(31)]
            public bool PurchaseInvoices;

            [ProtoMember(32)]
            public bool PurchaseOrders;

            [ProtoMember(33)]
            public bool PurchaseOrderTemplate;

            [ProtoMember(34)]
            public bool RemittanceAdvices;

            [ProtoMember(35)]
            public bool Reports;

            [ProtoMember(36)]
            public bool SalesInvoiceItems;

            [ProtoMember(37)]
            public bool SalesInvoices;

            [ProtoMember(38)]
            public bool SalesInvoiceTemplate;

            [ProtoMember(39)]
            public bool SalesQuotes;

            [ProtoMember(40)]
            public bool SalesQuoteTemplate;

            [ProtoMember(41)]
            public bool Settings;

            [ProtoMember(42)]
            public bool StatementOfChangesInCapitalAccounts;

            [ProtoMember(43)]
            public bool StatementOfChangesInEquity;

            [ProtoMember(44)]
            public bool Summary;

            [ProtoMember(45)]
            public bool Suppliers;

            [ProtoMember(46)]
            public bool TaxAudit;

            [ProtoMember(47)]
            public bool TaxCodes;

            [ProtoMember(48)]
            public bool TaxSummary;

            [ProtoMember(49)]
            public bool TrackingCodes;

            [ProtoMember(50)]
            public bool TrialBalance;

            [ProtoMember(51)]
            public bool UnitedKingdom_VatReturn;

            [ProtoMember(52)]
            public bool WindowFacedEnvelope;
        }

        /// <summary>
        /// Five integers under tags 1 to 5; any missing from the file reads as 0.
        /// </summary>
        [ProtoContract]
        public sealed class LicenseObject
        {
            [ProtoMember(1)]
            public int Value1;

            [ProtoMember(2)]
            public int Value2;

            [ProtoMember(3)]
            public int Value3;

            [ProtoMember(4)]
            public int Value4;

            [ProtoMember(5)]
            public int Value5;
        }
    }
}
