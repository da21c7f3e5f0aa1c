/*
 * Report settings with a non-nullable From date, an optional To date and one flag, under protobuf
 * tags 1 to 3.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class GeneralLedgerSummary : Object
    {
        [ProtoMember(1)]
        public DateTime From;

        [ProtoMember(2)]
        public DateTime? To;

        [ProtoMember(3)]
        public bool AccountCodes;
    }
}
