namespace Manager.Model.Obsolete.Obsolete4
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class OutOfPocketExpense : Manager.Model.Object
    {
    }
}
