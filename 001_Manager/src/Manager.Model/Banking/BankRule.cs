/*
 * Protobuf-serialized rule pairing a bank account and Description with a ledger account and tax
 * code, each of them optional.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class BankRule : Object
    {
        [ProtoMember(1)]
        public Guid? BankAccount;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public Guid? GeneralLedgerAccount;

        [ProtoMember(4)]
        public Guid? TaxCode;
    }
}
