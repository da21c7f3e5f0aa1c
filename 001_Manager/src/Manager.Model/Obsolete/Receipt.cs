namespace Manager.Model.Obsolete
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class Receipt : Manager.Model.Object
    {
    }
}
