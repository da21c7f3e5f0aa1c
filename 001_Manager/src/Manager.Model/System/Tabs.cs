/*
 * Twenty-eight boolean flags serialized with protobuf-net under tags 1 to 28, all false on a new
 * instance or when a tag is absent from stored data. UserPermissions repeats the same names in the
 * same order under tags 5 to 32.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class Tabs : Object
    {
        /// <summary>
        /// Summary is tag 1 here and tag 5 in UserPermissions, and the two lists line up only while
        /// both keep this order.
        /// </summary>
        [ProtoMember(1)]
        public bool Summary;

        [ProtoMember(2)]
        public bool BankAccounts;

        [ProtoMember(3)]
        public bool CashAccounts;

        [ProtoMember(4)]
        public bool ExpenseClaims;

        [ProtoMember(5)]
        public bool Customers;

        [ProtoMember(6)]
        public bool SalesQuotes;

        [ProtoMember(7)]
        public bool SalesOrders;

        [ProtoMember(8)]
        public bool SalesInvoices;

        [ProtoMember(9)]
        public bool CreditNotes;

        [ProtoMember(10)]
        public bool DeliveryNotes;

        [ProtoMember(11)]
        public bool Suppliers;

        [ProtoMember(12)]
        public bool PurchaseOrders;

        [ProtoMember(13)]
        public bool PurchaseInvoices;

        [ProtoMember(14)]
        public bool DebitNotes;

        [ProtoMember(15)]
        public bool Employees;

        [ProtoMember(16)]
        public bool Payslips;

        [ProtoMember(17)]
        public bool InventoryItems;

        [ProtoMember(18)]
        public bool InventoryWriteOffs;

        [ProtoMember(19)]
        public bool ProductionOrders;

        [ProtoMember(20)]
        public bool BillableTime;

        [ProtoMember(21)]
        public bool BillableExpenses;

        [ProtoMember(22)]
        public bool FixedAssets;

        [ProtoMember(23)]
        public bool IntangibleAssets;

        [ProtoMember(24)]
        public bool CapitalAccounts;

        [ProtoMember(25)]
        public bool JournalEntries;

        [ProtoMember(26)]
        public bool Emails;

        [ProtoMember(27)]
        public bool Reports;

        /// <summary>
        /// The highest tag here is 28, so a new flag must take an unused number; reusing a tag
        /// would read stored values into the wrong field.
        /// </summary>
        [ProtoMember(28)]
        public bool Settings;
    }
}
