namespace Manager.Rpc
{
    using System;

    // The Guid by which ~/rpc?<guid> names a remote procedure.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RpcContractAttribute : Attribute
    {
        public RpcContractAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public Guid Guid { get; private set; }
    }
}
