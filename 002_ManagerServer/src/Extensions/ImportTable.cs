/*
 * Renders an HTML preview table that compares each imported object with the object it would
 * replace. The caller copies a handler's context through the constructor, sets Type and Items,
 * then calls Write. Write picks Type's simple public fields and the file's custom fields defined
 * for that type as columns. It then writes one numbered row per item, where every cell shows
 * either the unchanged value or the old value struck through in red next to the new value in
 * green.
 */
using HttpFramework.Html;
using Manager;
using Manager.Model;
using ManagerServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Res = Manager.Globalization.Strings;

namespace ManagerServer.Extensions
{
    /// <summary>
    /// Derives from HttpHandler so it can use the table, row and cell writers and the file's object
    /// store directly.
    /// </summary>
    internal sealed class ImportTable : HttpHandler
    {
        /// <summary>
        /// Type must be set before Write: it chooses the columns and the custom-field object type.
        /// </summary>
        public Type Type;
        /// <summary>
        /// Items must also be set before Write; each Item becomes one numbered row.
        /// </summary>
        public Item[] Items;

        /// <summary>
        /// Copying Request, Response, Application and FileID makes output go to the calling
        /// handler's response and lookups read the same file.
        /// </summary>
        public ImportTable(HttpHandler httpHandler)
        {
            Request = httpHandler.Request;
            Response = httpHandler.Response;
            Application = httpHandler.Application;
            FileID = httpHandler.FileID;
        }

        public void Write()
        {
            Type[] exportableTypes = new Type[]
            {
                typeof(string),
                typeof(int), typeof(int?), 
                typeof(decimal), typeof(decimal?), 
                typeof(bool), typeof(bool?)
            };

            // Only fields of the listed types not named with the Obsolete_ prefix become columns,
            // in the order GetFields returns them; other fields are not shown.
            FieldInfo[] fields = Type.GetFields().Where(x => !x.Name.StartsWith("Obsolete_")).Where(x => exportableTypes.Contains(x.FieldType)).ToArray();

            // When Type has a field named CustomFields, its values are shown as extra columns;
            // without one, no custom-field columns appear.
            FieldInfo fDictionary = Type.GetFields().SingleOrDefault(x => x.Name == "CustomFields");

            Guid objectType = Serialization.GetGuidByType(Type);
            // Custom fields with blank names are dropped, and those sharing a name are grouped so
            // only the first one's key is used. Headers read CustomField[name], sorted by that
            // text, so fields Size and Colour give CustomField[Colour] then CustomField[Size].
            var customFields = Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == objectType && !string.IsNullOrWhiteSpace(x.Name)).GroupBy(x => x.Name).Select(x => new
            {
                Name = "CustomField[" + x.Key + "]",
                Key = x.First().Key
            }).OrderBy(x => x.Name).ToArray();
            

            using (var table = Table(null, "table table-striped"))
            {
                using (THead())
                {
                    using (var tr = Tr())
                    {
                        // An empty, narrow header cell sits above the row-number column.
                        using (Th(null, null, "width: 1px"))
                        {
                        }

                        foreach (var field in fields)
                        {
                            using (Th())
                            {
                                Write(field.Name);
                            }
                        }

                        if (fDictionary != null)
                        {
                            foreach (var customField in customFields)
                            {
                                using (Th())
                                {
                                    // Custom field names come from stored data, so the header is
                                    // HTML-encoded here.
                                    Write(System.Net.WebUtility.HtmlEncode(customField.Name));
                                }
                            }
                        }
                    }
                }
                using (TBody())
                {
                    // Rows are numbered from 1 in Items order.
                    int i = 1;

                    foreach (var item in Items)
                    {
                        using (var tr = Tr())
                        {
                            using (Td(null, null,
                            "background-color: #f5f5f5; border-bottom-width: 1px; box-shadow: 1px 1px 0 #fff inset; color: #656565; text-shadow: 0 1px 0 #fff; text-align: center; font-weight: bold"))
                            {
                                Write(i.ToString());
                            }
                            foreach (var field in fields)
                            {

                                // A null NewObject or OldObject reads as empty text, so a row with
                                // no old object shows every set value as a green addition only.
                                string text1 = GetText(field, item.NewObject);
                                string text2 = GetText(field, item.OldObject);

                                using (Td())
                                {
                                    // Equal texts, including both empty, print plainly; otherwise
                                    // the non-blank old text is struck through and the non-blank
                                    // new text follows.
                                    if (text1.Equals(text2))
                                        Write(text1); // No change (or not set)
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(text2))
                                        {
                                            using (Span(null, null, "color: red; text-decoration: line-through; margin-right: 5px"))
                                            {
                                                Write(text2);
                                            }
                                        }
                                        if (!string.IsNullOrWhiteSpace(text1))
                                        {
                                            using (Span(null, null, "color: green"))
                                            {
                                                Write(text1);
                                            }
                                        }
                                    }
                                }
                            }

                            if (fDictionary != null)
                            {
                                Dictionary<Guid, string> values1 = new Dictionary<Guid, string>();
                                Dictionary<Guid, string> values2 = new Dictionary<Guid, string>();

                                // The custom-field dictionaries start empty and stay empty when
                                // the object is null or its CustomFields value is not a
                                // Dictionary<Guid, string>.
                                if (item.NewObject != null)
                                {
                                    values1 = fDictionary.GetValue(item.NewObject) as Dictionary<Guid, string> ?? values1;
                                }
                                if (item.OldObject != null)
                                {
                                    values2 = fDictionary.GetValue(item.OldObject) as Dictionary<Guid, string> ?? values2;
                                }
                                foreach (var customField in customFields)
                                {
                                    string text1 = string.Empty;
                                    string text2 = string.Empty;

                                    // A key missing from either dictionary counts as empty text,
                                    // so a value added by the import shows only in green.
                                    if (values1.ContainsKey(customField.Key))
                                    {
                                        text1 = values1[customField.Key];
                                    }
                                    if (values2.ContainsKey(customField.Key))
                                    {
                                        text2 = values2[customField.Key];
                                    }

                                    using (Td())
                                    {
                                        if (text1.Equals(text2))
                                            Write(text1); // No change (or not set)
                                        else
                                        {
                                            if (!string.IsNullOrWhiteSpace(text2))
                                            {
                                                using (Span(null, null, "color: red; text-decoration: line-through; margin-right: 5px"))
                                                {
                                                    Write(text2);
                                                }
                                            }
                                            if (!string.IsNullOrWhiteSpace(text1))
                                            {
                                                using (Span(null, null, "color: green"))
                                                {
                                                    Write(text1);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The counter moves on after every item, so numbering stays consecutive.
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a field's value into cell text; a null object, a null value or any other type
        /// gives the empty string.
        /// </summary>
        private string GetText(FieldInfo field, Manager.Model.Object o)
        {
            if (o == null)
                return string.Empty;

            var value = field.GetValue(o);

            if (value == null)
                return string.Empty;

            // A non-null int? or decimal? field boxes as a plain int or decimal, so these checks
            // cover the nullable column types as well; a bool shows as True or False.
            if (value is string)
                return (string)value;
            else if (value is int)
                return ((int)value).ToString();
            else if (value is decimal)
                return ((decimal)value).ToNumberString();
            else if (value is bool)
                return ((bool)value).ToString();
            else return string.Empty;
        }

        /// <summary>
        /// One row of the preview: the existing object and the object from the import, either of
        /// which may be null.
        /// </summary>
        public sealed class Item
        {
            public Manager.Model.Object OldObject;
            public Manager.Model.Object NewObject;
        }
    }
}
