/*
 * Protobuf-serialized transfer between two money accounts, which posts one outgoing and one
 * incoming line through ITransaction. Each side has its own amount, clear status and clear date.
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
    public sealed class Transfer : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public string Description;

        [ProtoMember(4)]
        public Guid? CreditAccount;

        [ProtoMember(5)]
        public decimal CreditAmount;

        [ProtoMember(6)]
        public BankClearStatus CreditClearStatus;

        [ProtoMember(7)]
        public DateTime? CreditClearDate;

        [ProtoMember(8)]
        public Guid? DebitAccount;

        [ProtoMember(9)]
        public decimal DebitAmount;

        [ProtoMember(10)]
        public BankClearStatus DebitClearStatus;

        [ProtoMember(11)]
        public DateTime? DebitClearDate;

        [ProtoMember(12)]
        public JournalEntry Obsolete_JournalEntry;

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // the amount received is the amount sent, unless the two accounts are in different currencies
            var transactions = new[] { DocumentLines.GetMoneyTransaction(context, CreditAccount, -CreditAmount), DocumentLines.GetMoneyTransaction(context, DebitAccount, CreditAmount) };
            // A null account currency counts as the base currency. Sending 100 from a USD account
            // to a EUR account with DebitAmount 92 posts -100 and +92. Between two accounts of one
            // currency, DebitAmount is ignored and both lines use 100.
            if ((transactions[0].TransactionCurrency ?? context.BaseCurrency) != (transactions[1].TransactionCurrency ?? context.BaseCurrency))
                transactions[1].TransactionAmount = DebitAmount;
            foreach (var transaction in transactions)
            {
                // Unlike Payment, each line description is replaced by the transfer's Description.
                transaction.Description = Description;
                transaction.IsCashTransaction = true;
            }
            // No single currency is passed for the entry; each line keeps its own.
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.Transfer, Reference, null, null);
        }
    }
}
