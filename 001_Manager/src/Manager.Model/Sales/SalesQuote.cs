/*
 * Quote serialized with protobuf-net under tags 1 to 12, holding lines, a tax-inclusion flag, a
 * rounding method, notes and an optional custom header.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesQuote : Object
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public Guid? To;

        [ProtoMember(4)]
        public string BillingAddress;

        [ProtoMember(5)]
        public string QuoteSummary;

        [ProtoMember(6)]
        public TransactionLine[] Lines;

        [ProtoMember(7)]
        public bool AmountsIncludeTax;

        [ProtoMember(8)]
        public RoundingMethod RoundingMethod;

        [ProtoMember(9)]
        public string Notes;

        /// <summary>
        /// The flag and DocumentHeader are separate fields, stored independently, so either can be
        /// set without the other.
        /// </summary>
        [ProtoMember(10)]
        public bool CustomDocumentHeader;

        [ProtoMember(11)]
        public string DocumentHeader;

        [ProtoMember(12)]
        public Dictionary<Guid, string> CustomFields;
    }
}
