namespace Manager.Model.Obsolete.Obsolete16
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class UnclearedReceipt : Manager.Model.Object
    {
    }
}
