/*
 * Turns a credit note into ledger transactions: its lines go through
 * DocumentLines.GetTransactions, a customer-credits entry for the negated total is added, and the
 * list is passed to DocumentLines.Complete with the note's key, issue date, reference, customer
 * name and currency.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CreditNote : Object, ITransaction
    {
        [ProtoMember(1)]
        public Guid? To;

        [ProtoMember(2)]
        public TransactionLine[] Lines;

        [ProtoMember(3)]
        public Dictionary<Guid, string> CustomFields;

        [ProtoMember(4)]
        public DateTime IssueDate;

        [ProtoMember(5)]
        public string Reference;

        [ProtoMember(6)]
        public bool AmountsIncludeTax;

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // The customer is null when To is null or is not in context.Customers, and the
            // currency and name then go on as null.
            var customer = To.HasValue && context.Customers.ContainsKey(To.Value) ? context.Customers[To.Value] : null;
            var currency = customer == null ? null : customer.Currency;
            decimal total;
            var transactions = DocumentLines.GetTransactions(context, Lines, AmountsIncludeTax, currency, 1, out total);

            // For example, if the lines give a total of 110, this adds -110 on CustomerCredits for
            // the To customer.
            transactions.Add(new Transaction { Account = ChartOfAccounts.CustomerCredits, Customer = To, TransactionAmount = -total });
            return DocumentLines.Complete(transactions, Key, IssueDate, TransactionType.CreditNote, Reference, customer == null ? null : customer.Name, currency);
        }
    }
}
