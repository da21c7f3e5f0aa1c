namespace Manager.Model.Obsolete.Obsolete13
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class CapitalControlAccount : Manager.Model.Object
    {
    }
}
