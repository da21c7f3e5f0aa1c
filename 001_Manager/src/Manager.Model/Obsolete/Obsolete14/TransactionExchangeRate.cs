namespace Manager.Model.Obsolete.Obsolete14
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class TransactionExchangeRate : Manager.Model.Object
    {
    }
}
