namespace Manager.Model.Obsolete.Obsolete10
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class SampleChartOfAccounts : Manager.Model.Object
    {
    }
}
