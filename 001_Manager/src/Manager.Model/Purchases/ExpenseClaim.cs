namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class ExpenseClaim : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public TransactionLine[] Lines;

        [ProtoMember(3)]
        public Dictionary<Guid, string> CustomFields;
    }
}
