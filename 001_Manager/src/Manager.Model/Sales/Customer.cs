/*
 * Customer record serialized with protobuf-net; CreditNote looks a customer up by key and reads
 * its Name and Currency for the note's transactions.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Customer : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Code;

        [ProtoMember(3)]
        public string BillingAddress;

        [ProtoMember(4)]
        public string Email;

        [ProtoMember(5)]
        public string Telephone;

        [ProtoMember(6)]
        public string Mobile;

        [ProtoMember(7)]
        public string Fax;

        [ProtoMember(8)]
        public string BusinessIdentifier;

        [ProtoMember(9)]
        public string Notes;

        /// <summary>
        /// When this is null, CreditNote passes null as the currency to
        /// DocumentLines.GetTransactions and DocumentLines.Complete.
        /// </summary>
        [ProtoMember(10)]
        public Guid? Currency;

        [ProtoMember(11)]
        public decimal? CreditLimit;

        [ProtoMember(12)]
        public bool HasStartingBalance;

        [ProtoMember(13)]
        public decimal StartingBalance;

        [ProtoMember(14)]
        public StartingBalanceType StartingBalanceType;

        [ProtoMember(15)]
        public bool Inactive;

        /// <summary>
        /// References.Contain skips this field because it is a dictionary, so keys stored only here
        /// are not found.
        /// </summary>
        [ProtoMember(16)]
        public Dictionary<Guid, string> CustomFields;
    }
}
