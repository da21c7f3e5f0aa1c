/*
 * Five booleans under protobuf tags 1 to 5 (Enabled plus four card-brand flags), all false until
 * set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class PaymentAdviceCutaway : Object
    {
        [ProtoMember(1)]
        public bool Enabled;

        [ProtoMember(2)]
        public bool Visa;

        [ProtoMember(3)]
        public bool Mastercard;

        [ProtoMember(4)]
        public bool AmericanExpress;

        [ProtoMember(5)]
        public bool Diners;
    }
}
