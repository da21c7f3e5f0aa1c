/*
 * One line of a document, serialized by protobuf and used by JournalEntry and Payment; which
 * fields are filled depends on the form. The attributes add browser-side computed values.
 * LineTotal is Amount times Qty, taken as 1 when blank, times 100 minus Discount, taken as 0 when
 * blank, divided by 100. So Amount 50, Qty 3 and Discount 10 give 50 × 3 × 90 / 100 = 135. Indexes
 * 1 and 2 place LineTotal after the number parsers and FormattedLineTotal after LineTotal, because
 * each reads the one before.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Attributes;
    using ProtoBuf;

    // The line grid's totals read these numbers of each line (Globalize parses what the user typed).
    [ComputedObservable("AmountAsNumber", "var v = Globalize.parseFloat(String(self.Amount() || '')); return isNaN(v) ? 0 : v;")]
    [ComputedObservable("DebitAsNumber", "var v = Globalize.parseFloat(String(self.Debit() || '')); return isNaN(v) ? 0 : v;")]
    [ComputedObservable("CreditAsNumber", "var v = Globalize.parseFloat(String(self.Credit() || '')); return isNaN(v) ? 0 : v;")]
    [ComputedObservable("LineTotal", "var q = Globalize.parseFloat(String(self.Qty() || '')), d = Globalize.parseFloat(String(self.Discount() || '')); return self.AmountAsNumber() * (isNaN(q) ? 1 : q) * (100 - (isNaN(d) ? 0 : d)) / 100;", 1)]
    [ComputedObservable("FormattedLineTotal", "var t = self.LineTotal(); return Globalize.format(t, 'n' + t.getDecimals());", 2)]
    // Picking an invoice item fills the line from it (the item autocompletes give these fields).
    [Subscription("Item", "var d = data.Description != null ? data.Description : data.description; if (d) self.Description(d); var p = data.UnitPrice || data.unitPrice; if (p) self.Amount(p); var a = data.Account || data.accountId; if (a) self.Account({ id: a }); var t = data.TaxCode || data.taxCode; if (t) self.TaxCode({ id: t }); var i = data.InventoryItem || data.inventoryItemKey; if (i) self.InventoryItem({ id: i, text: data.InventoryItemName || data.inventoryItemText }); if (data.Discount && data.Discount != '0') self.Discount(data.Discount); if (data.TrackingCode) self.TrackingCode({ id: data.TrackingCode, text: data.TrackingCodeName });")]
    [ProtoContract]
    public sealed class TransactionLine
    {
        [ProtoMember(1)]
        public Guid? Account;

        [ProtoMember(2)]
        public string Description;

        /// <summary>
        /// Not nullable, so an unset Amount is 0; the Item subscription fills it from the item's
        /// unit price.
        /// </summary>
        [ProtoMember(3)]
        public decimal Amount;

        [ProtoMember(4)]
        public decimal? Qty;

        /// <summary>
        /// A percentage, since LineTotal subtracts it from 100.
        /// </summary>
        [ProtoMember(5)]
        public decimal? Discount;

        [ProtoMember(6)]
        public Guid? TaxCode;

        /// <summary>
        /// Choosing an Item copies the description, price, account, tax code, inventory item and
        /// tracking code onto the line, and copies a discount only when one is present and not '0'.
        /// </summary>
        [ProtoMember(7)]
        public Guid? Item;

        [ProtoMember(8)]
        public Guid? InventoryItem;

        [ProtoMember(9)]
        public Guid? TrackingCode;

        /// <summary>
        /// Debit and Credit are both nullable; JournalEntry reads these two fields rather than
        /// Amount.
        /// </summary>
        [ProtoMember(10)]
        public decimal? Debit;

        [ProtoMember(11)]
        public decimal? Credit;

        [ProtoMember(12)]
        public Guid? BankAccount;

        [ProtoMember(13)]
        public Guid? CashAccount;

        [ProtoMember(14)]
        public Guid? Customer;

        [ProtoMember(15)]
        public Guid? Supplier;

        [ProtoMember(16)]
        public Guid? Employee;

        [ProtoMember(17)]
        public Guid? SalesInvoice;

        [ProtoMember(18)]
        public Guid? PurchaseInvoice;

        [ProtoMember(19)]
        public Guid? Disbursement;

        [ProtoMember(20)]
        public Guid? FixedAsset;

        [ProtoMember(21)]
        public Guid? IntangibleAsset;

        [ProtoMember(22)]
        public Guid? Member;

        [ProtoMember(23)]
        public Guid? MemberAccount;

        [ProtoMember(24)]
        public Guid? ExpenseClaimPayer;

        [ProtoMember(25)]
        public decimal? ProposedAccountAmount;
    }
}
