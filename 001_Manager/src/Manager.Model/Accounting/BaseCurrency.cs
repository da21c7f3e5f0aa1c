/*
 * Protobuf-serialized setting holding a nullable Currency key; it is null when none is chosen.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class BaseCurrency : Object
    {
        [ProtoMember(1)]
        public Guid? Currency;
    }
}
