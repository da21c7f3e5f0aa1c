namespace Manager.Model.Obsolete.Obsolete5
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class InPocketIncomePayee : Manager.Model.Object
    {
    }
}
