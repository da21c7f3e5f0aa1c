/*
 * Turns each claim line into two postings that cancel out: the line's own transaction and an
 * opposite entry on ExpenseClaims tagged with the line's payer. The claim carries no supplier or
 * currency, so Complete receives none.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class ExpenseClaim : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public TransactionLine[] Lines;

        [ProtoMember(3)]
        public Dictionary<Guid, string> CustomFields;

        // each line is an expense paid by its payer, who is owed it back
        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            var transactions = new List<Transaction>();
            // A null Lines array yields an empty list for Complete.
            foreach (var line in Lines ?? new TransactionLine[0])
            {
                // Called with true and null for every line, whatever the line holds.
                var amount = DocumentLines.GetAmount(context, line, true, null);
                transactions.Add(DocumentLines.GetTransaction(line, amount));
                // Negating the amount makes each pair sum to zero.
                transactions.Add(new Transaction { Account = ChartOfAccounts.ExpenseClaims, ExpenseClaimPayer = line.ExpenseClaimPayer, TransactionAmount = -amount, Description = line.Description });
            }

            // No reference, counterparty name or currency is passed.
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.ExpenseClaim, null, null, null);
        }
    }
}
