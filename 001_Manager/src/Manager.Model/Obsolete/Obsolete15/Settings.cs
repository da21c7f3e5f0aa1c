namespace Manager.Model.Obsolete.Obsolete15
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class Settings : Manager.Model.Object
    {
    }
}
