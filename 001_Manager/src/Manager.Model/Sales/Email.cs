/*
 * Sent message record holding a date, one sender string, an array of recipient strings, a subject
 * and a body under protobuf tags 1 to 5.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Email : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string From;

        [ProtoMember(3)]
        public string[] To;

        [ProtoMember(4)]
        public string Subject;

        [ProtoMember(5)]
        public string Body;
    }
}
