namespace Manager.Model.Obsolete.Obsolete11
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class GeneralSettings : Manager.Model.Object
    {
    }
}
