/*
 * Protobuf-serialized cash account with a name, an optional currency and an optional starting
 * balance that is 0 when unset.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CashAccount : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public Guid? Currency;

        [ProtoMember(3)]
        public bool HasStartingBalance;

        [ProtoMember(4)]
        public decimal StartingBalance;
    }
}
