namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class JournalEntry : Object
    {
        [ProtoMember(1)]
        public DateTime? Date;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public string Narration;

        [ProtoMember(4)]
        public TransactionLine[] Lines;

        [ProtoMember(5)]
        public string Notes;

        [ProtoMember(6)]
        public Guid? Currency;
    }
}
