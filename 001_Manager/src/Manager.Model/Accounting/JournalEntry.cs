/*
 * Protobuf-serialized journal entry that turns its lines into ledger transactions through
 * ITransaction, carrying its Key, date, reference and currency.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class JournalEntry : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime? Date;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public string Narration;

        [ProtoMember(4)]
        public TransactionLine[] Lines;

        [ProtoMember(5)]
        public string Notes;

        [ProtoMember(6)]
        public Guid? Currency;

        [ProtoMember(7)]
        public Dictionary<Guid, string> CustomFields;

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // An entry without a date yields null rather than an empty array.
            if (Date == null)
                return null;

            // Each line posts Debit minus Credit, with nulls counted as 0: Debit 100 gives 100 and
            // Credit 40 gives -40. Null Lines yield no transactions.
            var transactions = (Lines ?? new TransactionLine[0]).Select(x => DocumentLines.GetTransaction(x, (x.Debit ?? 0) - (x.Credit ?? 0))).ToArray();
            foreach (var transaction in transactions)
                transaction.Description = string.IsNullOrEmpty(transaction.Description) ? Narration : transaction.Description;
            return DocumentLines.Complete(transactions, Key, Date.Value, TransactionType.JournalEntry, Reference, null, Currency);
        }
    }
}
