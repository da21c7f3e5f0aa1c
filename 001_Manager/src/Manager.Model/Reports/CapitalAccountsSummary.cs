/*
 * Report settings with a non-nullable From date, an optional To date, a title, a footer and a
 * Rounding value, stored under protobuf tags 1 to 5.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CapitalAccountsSummary : Object
    {
        [ProtoMember(1)]
        public string Title;

        [ProtoMember(2)]
        public DateTime From;

        [ProtoMember(3)]
        public DateTime? To;

        [ProtoMember(4)]
        public Rounding Rounding;

        [ProtoMember(5)]
        public string Footer;
    }
}
