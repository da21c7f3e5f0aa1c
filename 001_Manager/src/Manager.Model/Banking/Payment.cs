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
            var money = DocumentLines.GetMoneyTransaction(context, CreditAccount, 0);
            var transactions = new List<Transaction>();
            foreach (var line in Lines ?? new TransactionLine[0])
            {
                var amount = DocumentLines.GetAmount(context, line, true, money.TransactionCurrency);
                money.TransactionAmount -= amount;
                transactions.Add(DocumentLines.GetTransaction(line, amount));
            }

            transactions.Add(money);
            foreach (var transaction in transactions)
            {
                transaction.Description = transaction.Description ?? Description;
                transaction.IsCashTransaction = true;
            }
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.Payment, Reference, Payee, money.TransactionCurrency);
        }
    }
}
