/*
 * Protobuf-serialized contract with no fields of its own.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class WorkInProgressReport : Object
    {
    }
}
