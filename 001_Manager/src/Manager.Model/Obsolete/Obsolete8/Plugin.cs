namespace Manager.Model.Obsolete.Obsolete8
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class Plugin : Manager.Model.Object
    {
    }
}
