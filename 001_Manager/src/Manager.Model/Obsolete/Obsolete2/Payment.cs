namespace Manager.Model.Obsolete.Obsolete2
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class Payment : Manager.Model.Object
    {
    }
}
