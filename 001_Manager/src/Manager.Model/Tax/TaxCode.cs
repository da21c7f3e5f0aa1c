namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class TaxCode : Object
    {
        [ProtoMember(1)]
        public string Name;

        // Used when the code has no components.
        [ProtoMember(2)]
        public decimal Rate;

        [ProtoMember(3)]
        public Component[] Components;

        [ProtoContract]
        public sealed class Component
        {
            [ProtoMember(1)]
            public string Name;

            [ProtoMember(2)]
            public decimal Rate;

            // Tax liability account of the component; null = the built-in tax liability account.
            [ProtoMember(3)]
            public Guid? Account;
        }
    }
}
