/*
 * Profit and loss report settings under protobuf tags 1 to 6, with a Periods array, an
 * AccountingBasis enum, a Rounding value and footer text.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class ProfitAndLossStatement : Object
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
        public Rounding Rounding;

        [ProtoMember(6)]
        public string Footer;

        /// <summary>
        /// Each Period holds two non-nullable dates, so neither end can be null; a new Period has
        /// both set to DateTime.MinValue.
        /// </summary>
        [ProtoContract]
        public sealed class Period
        {
            [ProtoMember(1)]
            public DateTime From;

            [ProtoMember(2)]
            public DateTime To;
        }
    }
}
