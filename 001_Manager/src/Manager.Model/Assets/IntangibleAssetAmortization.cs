namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class IntangibleAssetAmortization : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public Guid? IntangibleAsset;

        [ProtoMember(3)]
        public decimal Amount;

        [ProtoMember(4)]
        public string Description;

        [ProtoMember(5)]
        public Guid? TrackingCode;
    }
}
