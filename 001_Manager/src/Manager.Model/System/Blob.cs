namespace Manager.Model
{
    using ProtoBuf;

    // Registered so that files holding blobs load: ApplicationData skips them.
    [ProtoContract]
    public sealed class Blob : Object
    {
    }
}
