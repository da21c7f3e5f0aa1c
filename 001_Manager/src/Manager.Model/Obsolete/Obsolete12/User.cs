/*
 * Stores a user's name, username, password and session as protobuf-net string fields one to four.
 */
namespace Manager.Model.Obsolete.Obsolete12
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class User
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Username;

        [ProtoMember(3)]
        public string Password;

        [ProtoMember(4)]
        public string Session;
    }
}
