namespace Manager.Model.Obsolete
{
    using ProtoBuf;

    // Type of the retired registry GUIDs: ApplicationData skips objects stored under them.
    [ProtoContract]
    public sealed class ObsoleteObject : Object
    {
    }
}
