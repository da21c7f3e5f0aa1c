/*
 * Protobuf-serialized closing balance of one account on one date; none of the three fields is
 * nullable.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class AccountReconciliationBalance : Object
    {
        [ProtoMember(1)]
        public Guid Account;

        [ProtoMember(2)]
        public DateTime Date;

        [ProtoMember(3)]
        public decimal ClosingBalance;
    }
}
