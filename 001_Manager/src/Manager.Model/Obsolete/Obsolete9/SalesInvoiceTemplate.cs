namespace Manager.Model.Obsolete.Obsolete9
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class SalesInvoiceTemplate : Manager.Model.Object
    {
    }
}
