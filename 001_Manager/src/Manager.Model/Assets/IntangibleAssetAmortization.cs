/*
 * Protobuf-serialized amortization of one intangible asset, which posts two balancing ledger lines
 * through ITransaction.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class IntangibleAssetAmortization : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public Guid? IntangibleAsset;

        [ProtoMember(3)]
        public decimal Amount;

        [ProtoMember(4)]
        public string Description;

        [ProtoMember(5)]
        public Guid? TrackingCode;

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // An Amount of 500 posts +500 to IntangibleAssetsAmortization and -500 to
            // IntangibleAssetsAccumulatedAmortization, summing to 0. Only the first line carries
            // the TrackingCode, while both carry the asset and the Description.
            var transactions = new[]
            {
                new Transaction { Account = ChartOfAccounts.IntangibleAssetsAmortization, IntangibleAsset = IntangibleAsset, TransactionAmount = Amount, TrackingCode = TrackingCode, Description = Description },
                new Transaction { Account = ChartOfAccounts.IntangibleAssetsAccumulatedAmortization, IntangibleAsset = IntangibleAsset, TransactionAmount = -Amount, Description = Description }
            };
            // No reference, payee or currency is passed, and Date is non-nullable here.
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.IntangibleAssetAmortization, null, null, null);
        }
    }
}
