/*
 * Report settings with a description, an AccountCodes flag and Periods, where each period carries
 * non-nullable From and To dates under protobuf tags 1 and 2.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class TrialBalance : Object
    {
        [ProtoMember(1)]
        public string Description;

        [ProtoMember(2)]
        public Period[] Periods;

        [ProtoMember(3)]
        public bool AccountCodes;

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
