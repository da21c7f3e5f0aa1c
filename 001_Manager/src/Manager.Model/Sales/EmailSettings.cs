/*
 * Mail server settings under protobuf tags 1 to 8; Port is nullable, so an unset port reads as
 * null rather than 0, and the other fields are strings or flags.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class EmailSettings : Object
    {
        [ProtoMember(1)]
        public bool UseCustomSmtpServer;

        [ProtoMember(2)]
        public string Host;

        [ProtoMember(3)]
        public int? Port;

        [ProtoMember(4)]
        public bool SSL;

        [ProtoMember(5)]
        public bool RequiresAuthentication;

        [ProtoMember(6)]
        public string Username;

        [ProtoMember(7)]
        public string Password;

        [ProtoMember(8)]
        public string From;
    }
}
