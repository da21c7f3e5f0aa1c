/*
 * Protobuf-serialized model object holding a single optional date value.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class LockDate : Object
    {
        [ProtoMember(1)]
        public DateTime? Date;
    }
}
