/*
 * Empty protobuf contract type that declares no serialized fields of its own.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class TrackingExceptionReport : Object
    {
    }
}
