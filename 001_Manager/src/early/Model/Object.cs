/*
 * Gives each model object a Guid Key, a protobuf deep copy that keeps that Key, and a reference
 * check delegated to References.Contain.
 */
namespace Manager.Model
{
    using System;
    using Manager.Query;
    using ProtoBuf;

    public abstract class Object
    {
        public Guid Key;

        public Object DeepClone2()
        {
            var obj = (Object)ProtoBuf.Serializer.NonGeneric.DeepClone(this);
            obj.Key = this.Key;
            return obj;
        }

        public virtual bool Contains(Guid key)
        {
            return References.Contain(this, key);
        }
    }
}
