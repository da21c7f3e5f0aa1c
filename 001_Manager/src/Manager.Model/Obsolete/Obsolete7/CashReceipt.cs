namespace Manager.Model.Obsolete.Obsolete7
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class CashReceipt : Manager.Model.Object
    {
    }
}
