/*
 * Report settings serialized with protobuf-net, where Periods holds from-to ranges and
 * AccountCodes is a plain flag.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CashSummary : Object
    {
        [ProtoMember(1)]
        public string Title;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public Period[] Periods;

        [ProtoMember(4)]
        public string Footer;

        [ProtoMember(5)]
        public bool AccountCodes;

        /// <summary>
        /// From and To are both non-nullable here, so each period always carries two dates, even if
        /// they were never set.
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
