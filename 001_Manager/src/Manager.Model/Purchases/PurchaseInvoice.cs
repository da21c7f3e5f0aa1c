/*
 * Records a supplier's bill and posts it to the ledger. The lines go through
 * DocumentLines.GetTransactions with sign 1. The negated total then goes to AccountsPayable,
 * tagged with this invoice's Key and the supplier. A DebitNote that names this invoice, and finds
 * it in the context, posts against the same payable.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class PurchaseInvoice : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public DateTime? DueDate;

        [ProtoMember(3)]
        public Guid? From;

        [ProtoMember(4)]
        public string Reference;

        [ProtoMember(5)]
        public string PurchaseOrderNumber;

        [ProtoMember(6)]
        public string Description;

        [ProtoMember(7)]
        public bool AmountsIncludeTax;

        [ProtoMember(8)]
        public TransactionLine[] Lines;

        [ProtoMember(9)]
        public string Notes;

        [ProtoMember(10)]
        public decimal ConversionBalance;

        [ProtoMember(11)]
        public Dictionary<Guid, string> CustomFields;

        /// <summary>
        /// Returns the stored due date unchanged, which is null when none was set.
        /// </summary>
        public DateTime? GetDueDate()
        {
            return this.DueDate;
        }

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // From holds the supplier key; an unknown key leaves supplier, currency and name null.
            var supplier = From.HasValue && context.Suppliers.ContainsKey(From.Value) ? context.Suppliers[From.Value] : null;
            var currency = supplier == null ? null : supplier.Currency;
            decimal total;
            var transactions = DocumentLines.GetTransactions(context, Lines, AmountsIncludeTax, currency, 1, out total);

            // Tagging the line with Key lets debit notes that name this invoice post against the
            // same payable.
            transactions.Add(new Transaction { Account = ChartOfAccounts.AccountsPayable, PurchaseInvoice = Key, Supplier = From, TransactionAmount = -total, Description = Description });
            return DocumentLines.Complete(transactions, Key, IssueDate, TransactionType.PurchaseInvoice, Reference, supplier == null ? null : supplier.Name, currency);
        }
    }
}
