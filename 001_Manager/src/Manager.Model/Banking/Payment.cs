namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Payment : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public Guid? CreditAccount;

        [ProtoMember(4)]
        public BankClearStatus BankClearStatus;

        [ProtoMember(5)]
        public DateTime? BankClearDate;

        [ProtoMember(6)]
        public string Payee;

        [ProtoMember(7)]
        public string Description;

        [ProtoMember(8)]
        public TransactionLine[] Lines;

        [ProtoMember(9)]
        public string Notes;

        [ProtoMember(10)]
        public Dictionary<Guid, string> CustomFields;

        [ProtoMember(11)]
        public JournalEntry Obsolete_JournalEntry;
    }
}
