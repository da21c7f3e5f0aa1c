namespace Manager.Model.Obsolete.Obsolete6
{
    using ProtoBuf;

    // Retired model type: kept registered so that old files still load.
    [ProtoContract]
    public sealed class Wizard : Manager.Model.Object
    {
    }
}
