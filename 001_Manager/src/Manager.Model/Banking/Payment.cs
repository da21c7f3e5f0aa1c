/*
 * Protobuf-serialized payment from one money account, which posts its lines plus one balancing
 * money line through ITransaction.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model.Enums;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Payment : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public Guid? CreditAccount;

        [ProtoMember(4)]
        public BankClearStatus BankClearStatus;

        [ProtoMember(5)]
        public DateTime? BankClearDate;

        [ProtoMember(6)]
        public string Payee;

        [ProtoMember(7)]
        public string Description;

        [ProtoMember(8)]
        public TransactionLine[] Lines;

        [ProtoMember(9)]
        public string Notes;

        [ProtoMember(10)]
        public Dictionary<Guid, string> CustomFields;

        [ProtoMember(11)]
        public JournalEntry Obsolete_JournalEntry;

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // The money line is built first, with amount 0, because its currency decides how the
            // lines are totaled.
            var money = DocumentLines.GetMoneyTransaction(context, CreditAccount, 0);
            decimal total;
            var transactions = DocumentLines.GetTransactions(context, Lines, true, money.TransactionCurrency, 1, out total);
            // The money line takes the negated total so that the entry balances: lines totaling
            // 150 give -150.
            money.TransactionAmount = -total;

            transactions.Add(money);
            // Every line, the money line included, falls back to the payment's Description and is
            // marked as a cash transaction.
            foreach (var transaction in transactions)
            {
                transaction.Description = string.IsNullOrEmpty(transaction.Description) ? Description : transaction.Description;
                transaction.IsCashTransaction = true;
            }
            // The money account's currency, not a field of the payment, is passed as the currency
            // of the entry.
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.Payment, Reference, Payee, money.TransactionCurrency);
        }
    }
}
