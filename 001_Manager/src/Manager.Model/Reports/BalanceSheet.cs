/*
 * Balance sheet report settings serialized by protobuf-net under tags 1 to 8, with nested Period
 * entries giving the dates listed in Periods.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class BalanceSheet : Object
    {
        [ProtoMember(1)]
        public string Title;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public Period[] Periods;

        [ProtoMember(4)]
        public AccountingBasis AccountingBasis;

        [ProtoMember(5)]
        public BalanceSheetType Type;

        [ProtoMember(6)]
        public Rounding Rounding;

        [ProtoMember(7)]
        public string Footer;

        [ProtoMember(8)]
        public bool AccountCodes;

        /// <summary>
        /// Period has no declared base, so it is not the model's Object, and it holds only Date;
        /// Periods stays null until an array is assigned.
        /// </summary>
        [ProtoContract]
        public sealed class Period
        {
            [ProtoMember(1)]
            public DateTime Date;
        }
    }
}
