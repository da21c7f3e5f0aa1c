/*
 * User record serialized with protobuf-net, holding name and login strings and a UserType enum.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class User : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Username;

        [ProtoMember(3)]
        public string Password;

        [ProtoMember(4)]
        public string Session;

        [ProtoMember(5)]
        public UserType Type;

        /// <summary>
        /// References.Contain matches any key listed in this array; for example, if Businesses is
        /// [A, B], a search for B returns true.
        /// </summary>
        [ProtoMember(6)]
        public Guid[] Businesses;
    }
}
