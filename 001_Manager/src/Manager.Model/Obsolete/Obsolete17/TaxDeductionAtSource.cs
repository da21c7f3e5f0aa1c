namespace Manager.Model.Obsolete.Obsolete17
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class TaxDeductionAtSource : Manager.Model.Object
    {
    }
}
