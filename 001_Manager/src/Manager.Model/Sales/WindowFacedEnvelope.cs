/*
 * Two optional padding integers under protobuf tags 1 and 2, each null until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class WindowFacedEnvelope : Object
    {
        [ProtoMember(1)]
        public int? CustomerAddressVerticalPadding;

        [ProtoMember(2)]
        public int? CustomerAddressHorizontalPadding;
    }
}
