/*
 * Three business text fields (name, contact information and identifier) stored under protobuf tags
 * 1 to 3.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class BusinessDetails : Object
    {
        [ProtoMember(1)]
        public string BusinessName;

        [ProtoMember(2)]
        public string BusinessContactInformation;

        [ProtoMember(3)]
        public string BusinessIdentifier;
    }
}
