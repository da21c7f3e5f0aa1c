/*
 * Order serialized with protobuf-net; References.Contain checks Customer and searches each
 * non-null class item in Lines, but skips CustomFields because it is a dictionary.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesOrder : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public Guid? Customer;

        [ProtoMember(4)]
        public string Summary;

        [ProtoMember(5)]
        public TransactionLine[] Lines;

        [ProtoMember(6)]
        public bool AmountsIncludeTax;

        [ProtoMember(7)]
        public Dictionary<Guid, string> CustomFields;
    }
}
