/*
 * Supplier record serialized with protobuf-net, with each field bound to its tag number, so
 * renumbering a tag would misread stored suppliers.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Supplier : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Code;

        [ProtoMember(3)]
        public string Address;

        [ProtoMember(4)]
        public string Email;

        [ProtoMember(5)]
        public string Telephone;

        [ProtoMember(6)]
        public string Fax;

        [ProtoMember(7)]
        public string Mobile;

        [ProtoMember(8)]
        public string Notes;

        /// <summary>
        /// When set, References.Contain matches this key; a null value boxes to null and never
        /// matches.
        /// </summary>
        [ProtoMember(9)]
        public Guid? Currency;

        [ProtoMember(10)]
        public decimal? CreditLimit;

        [ProtoMember(11)]
        public bool HasStartingBalance;

        /// <summary>
        /// Type is tag 12 and balance is tag 13 here, while Customer puts balance at 13 and type at
        /// 14.
        /// </summary>
        [ProtoMember(12)]
        public StartingBalanceType StartingBalanceType;

        [ProtoMember(13)]
        public decimal StartingBalance;

        [ProtoMember(14)]
        public bool Inactive;

        [ProtoMember(15)]
        public Dictionary<Guid, string> CustomFields;
    }
}
