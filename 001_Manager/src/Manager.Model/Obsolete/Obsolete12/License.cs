/*
 * Holds five integer license values, serialized with protobuf-net as fields one to five.
 */
namespace Manager.Model.Obsolete.Obsolete12
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class License
    {
        [ProtoMember(1)]
        public int Value1;

        [ProtoMember(2)]
        public int Value2;

        [ProtoMember(3)]
        public int Value3;

        [ProtoMember(4)]
        public int Value4;

        [ProtoMember(5)]
        public int Value5;
    }
}
