/*
 * Writes a tab-separated file for one object type: a header row of column names, then, unless
 * Empty is true, one row per object of that type in the business file. Columns are the type's
 * string, int, decimal and bool fields, nullable or not, whose names lack the Obsolete_ prefix,
 * then one column per named custom field defined for the type, then Key. Empty=true yields only
 * the header, without the Key column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class Export : HtmlResource
    {
        public Guid Type;
        public bool? Empty;

        public override void Get()
        {
            var type = Serialization.GetTypeByGuid(this.Type);
            
            base.Response.ContentDisposition = "attachment;filename=" + type.Name + "Schema.tsv";
            base.Response.ContentType = "text/tab-separated-values";

            var exportableTypes = new[]
            {
                typeof(string),

                typeof(int),
                typeof(int?),

                typeof(decimal),
                typeof(decimal?),

                typeof(bool),
                typeof(bool?)
            };

            // Only fields whose type is exactly one of exportableTypes are kept; fields of any
            // other type get no column.
            var fields = type.GetFields().Where(x => !x.Name.StartsWith("Obsolete_")).Where(x => exportableTypes.Contains(x.FieldType)).ToArray();
            var customFields = this.Objects.Get(base.FileID.Value).OfType<CustomField>().Where(x => x.Type == this.Type).Where(x => !string.IsNullOrWhiteSpace(x.Name)).ToArray();
            var customFieldsField = type.GetFields().SingleOrDefault(x => x.Name == "CustomFields");

            var names = new List<string>();

            for (int i = 0; i < fields.Length; i++)
                names.Add(fields[i].Name);

            foreach (var cf in customFields)
                names.Add("CustomField[" + cf.Name + "]");

            if (this.Empty != true)
                names.Add("Key");

            base.WriteValues(names.ToArray());

            if (this.Empty != true)
                foreach (var o in this.Objects.Get(base.FileID.Value).Where(x => x.GetType().Equals(type)).ToArray())
                {
                    var values = new List<string>();

                    for (int i = 0; i < fields.Length; i++)
                    {
                        // Null fields become empty; line breaks become spaces and tabs are dropped
                        // so a value cannot split a row or shift the columns.
                        var value = (fields[i].GetValue(o) ?? string.Empty).ToString();

                        value = value.Replace("\r\n", " ")
                                     .Replace('\n', ' ')
                                     .Replace('\r', ' ')
                                     .Replace("\t", string.Empty);

                        values.Add(value);
                    }

                    var customFieldValues = new Dictionary<Guid, string>();

                    if (customFieldsField != null)
                        customFieldValues = (Dictionary<Guid, string>)(customFieldsField.GetValue(o) ?? customFieldValues);

                    foreach (var cf in customFields)
                    {
                        var value = customFieldValues.ContainsKey(cf.Key) ? customFieldValues[cf.Key] : string.Empty;

                        values.Add(value);
                    }

                    // Key goes last to match the header, which adds Key after the custom field
                    // names.
                    values.Add(o.Key.ToString());
                    base.WriteValues(values.ToArray());
                }
        }
    }
}
