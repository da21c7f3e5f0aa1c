/*
 * Empty protobuf contract type that declares no serialized fields of its own.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class DeliveryNotesDefaultNotes : Object
    {
    }
}
