namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class BillableTimeEntry : Object
    {
        [ProtoMember(1)]
        public int? Hours;

        [ProtoMember(2)]
        public int? Minutes;
    }
}
