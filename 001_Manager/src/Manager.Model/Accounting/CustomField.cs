/*
 * Protobuf-serialized definition of a user-defined field, with its Name, Position, style, size,
 * default and display flags.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CustomField : Object
    {
        [ProtoMember(1)]
        public Guid Type;

        [ProtoMember(2)]
        public string Name;

        [ProtoMember(3)]
        public int? Position;

        /// <summary>
        /// An unset style reads as SingleText, value 0, and the choices of a DropdownList are kept
        /// in DropdownValues as one string.
        /// </summary>
        [ProtoMember(4)]
        public CustomFieldStyle FieldType;

        [ProtoMember(5)]
        public CustomFieldSize FieldSize;

        [ProtoMember(6)]
        public string DropdownValues;

        [ProtoMember(7)]
        public string DefaultValue;

        [ProtoMember(8)]
        public bool DisplayOnList;

        [ProtoMember(9)]
        public bool DisplayOnView;
    }
}
