namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CreditNote : Object
    {
        [ProtoMember(1)]
        public Guid? To;

        [ProtoMember(2)]
        public TransactionLine[] Lines;

        [ProtoMember(3)]
        public Dictionary<Guid, string> CustomFields;
    }
}
