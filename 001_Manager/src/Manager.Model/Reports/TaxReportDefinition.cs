/*
 * Tax report layout serialized with protobuf-net, holding a title, the tax codes it draws on with
 * two integers each, named columns, and lines that carry a label and up to three formula strings.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class TaxReportDefinition : Object
    {
        [ProtoMember(1)]
        public string Title;

        [ProtoMember(2)]
        public TaxCode[] TaxCodes;

        [ProtoMember(3)]
        public Column[] Columns;

        [ProtoMember(4)]
        public Line[] Lines;

        /// <summary>
        /// TaxCode does not derive from the model's Object, so References.Contain also checks its
        /// Key field, and a definition that lists a tax code's key is reported as referring to it.
        /// </summary>
        [ProtoContract]
        public sealed class TaxCode
        {
            [ProtoMember(1)]
            public Guid Key;

            [ProtoMember(2)]
            public int Sales;

            [ProtoMember(3)]
            public int Purchases;
        }

        [ProtoContract]
        public sealed class Column
        {
            [ProtoMember(1)]
            public string Name;
        }

        [ProtoContract]
        public sealed class Line
        {
            [ProtoMember(1)]
            public LineType Type;

            [ProtoMember(2)]
            public string Label;

            [ProtoMember(3)]
            public string Formula1;

            [ProtoMember(4)]
            public string Formula2;

            [ProtoMember(5)]
            public string Formula3;
        }

        /// <summary>
        /// LineType is stored by its underlying value (Item 0, Group 1), so reordering its members
        /// would change what stored lines mean; a new Line defaults to Item.
        /// </summary>
        public enum LineType { Item, Group }
    }
}
