namespace Manager.Model.Obsolete.Obsolete3
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class Country : Manager.Model.Object
    {
    }
}
