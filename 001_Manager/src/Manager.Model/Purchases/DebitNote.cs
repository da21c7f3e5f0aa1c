/*
 * Posts a debit note. Its lines go through DocumentLines.GetTransactions with sign −1, and the
 * returned total is booked back with the supplier. That booking goes either against the named
 * purchase invoice or to supplier credits.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class DebitNote : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public Guid? Supplier;

        [ProtoMember(4)]
        public string Description;

        [ProtoMember(5)]
        public bool AmountsIncludeTax;

        [ProtoMember(6)]
        public TransactionLine[] Lines;

        [ProtoMember(7)]
        public Guid? PurchaseInvoice;

        [ProtoMember(8)]
        public Dictionary<Guid, string> CustomFields;

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // A supplier key the context does not hold leaves supplier, currency and name null.
            var supplier = Supplier.HasValue && context.Suppliers.ContainsKey(Supplier.Value) ? context.Suppliers[Supplier.Value] : null;
            var currency = supplier == null ? null : supplier.Currency;
            // Filled through the out parameter. The balancing line posts it unchanged, whereas
            // PurchaseInvoice posts −total.
            decimal total;
            // The −1 argument is where this call differs from PurchaseInvoice, which passes 1.
            var transactions = DocumentLines.GetTransactions(context, Lines, AmountsIncludeTax, currency, -1, out total);

            // against the purchase invoice it names, else a credit with the supplier
            if (PurchaseInvoice.HasValue && context.PurchaseInvoices.ContainsKey(PurchaseInvoice.Value))
                transactions.Add(new Transaction { Account = ChartOfAccounts.AccountsPayable, PurchaseInvoice = PurchaseInvoice, Supplier = Supplier, TransactionAmount = total, Description = Description });
            else
                transactions.Add(new Transaction { Account = ChartOfAccounts.SupplierCredits, Supplier = Supplier, TransactionAmount = total, Description = Description });
            // Passes the issue date, reference, supplier name and currency to Complete.
            return DocumentLines.Complete(transactions, Key, IssueDate, TransactionType.DebitNote, Reference, supplier == null ? null : supplier.Name, currency);
        }
    }
}
