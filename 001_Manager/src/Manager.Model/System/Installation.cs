/*
 * Installation record holding a Guid and a timestamp under protobuf tags 1 and 2.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Installation : Object
    {
        [ProtoMember(1)]
        public Guid UUID;

        [ProtoMember(2)]
        public DateTime Timestamp;
    }
}
