/*
 * Runs a paste-in batch update for one model type. GET shows a three-step form: a link to an
 * export of the data, instructions, and a textarea for tab-separated rows. POST parses the pasted
 * text. Its first row names columns, which are mapped onto the type's public fields and onto
 * custom fields, and each later row becomes a new object or a changed clone of an existing one.
 * The first POST, with Import false, only shows a preview and posts the same text back with Import
 * set. That second POST stores every built object and redirects to the page identified by
 * Referrer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    internal sealed class BatchUpdate : HtmlResource
    {
        /// <summary>
        /// Guid resolved through Manager.Serialization.GetTypeByGuid to the model type being
        /// edited; it also filters which custom field definitions apply.
        /// </summary>
        public Guid Type;
        /// <summary>
        /// Guid passed to HttpHandler.UrlFromGuid after a completed import to choose the redirect
        /// target.
        /// </summary>
        public Guid Referrer;

        public override void Get()
        {
            using (new Template(this, Strings.BatchUpdate))
            {
                using (Style())
                {
                    Write("span.step {\n  background: #cccccc;\n  border-radius: 0.8em;\n  -moz-border-radius: 0.8em;\n  -webkit-border-radius: 0.8em;\n  color: #ffffff;\n  display: inline-block;\n  font-weight: bold;\n  line-height: 1.6em;\n  margin-right: 5px;\n  text-align: center;\n  width: 1.6em; \n}");
                }

                var u = this.GetCurrentUser();

                // Only the Restricted user type is turned away; a null user falls through and sees
                // the form.
                if (u != null && u.Type == UserType.Restricted)
                {
                    Write("This section is available to administrators only.");
                    return;
                }

                using (var form = Form(ToUrl(), null, "POST"))
                using (Div(null, "panel panel-default"))
                {
                    using (var panelHeading = Div(null, "panel-heading"))
                    using(Span(null, "header"))
                        Write(Strings.BatchUpdate);

                    using(Div(null, null, "background-color: #ffffee; padding: 5px 10px; font-size: 11px; border-bottom: 1px solid #ddd"))
                        Write(Strings.BackupReminder);


                    using (var step1 = Div(null, "panel-body", "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
                    {
                        using (var form1 = Div(null, "form-group"))
                        using (var label = Label())
                        {
                            using (Span(null, "step"))
                                Write("1");

                            // The export link carries the same FileID and Type, so the spreadsheet
                            // the user opens matches the data this page will accept back.
                            var exportHandler = new Export
                            {
                                FileID = FileID,
                                Type = Type
                            };

                            using (A(exportHandler.ToUrl()))
                                Write(Strings.OpenDataInYourSpreadsheetProgram);
                        }

                        using (var form2 = Div(null, "form-group"))
                        using (var label = Label())
                        {
                            using (Span(null, "step"))
                                Write("2");

                            Write(Strings.UpdateDataInYourSpreadsheetProgram);
                        }

                        using (var form3 = Div(null, "form-group"))
                        using (var label = Label())
                        {
                            using (Span(null, "step"))
                                Write("3");

                            Write(Strings.CopyDataFromSpreadsheatAndPasteBelow);
                        }

                        using (var form4 = Div(null, "form-group"))
                            Textarea(null, "form-control input-sm", "width: 100%; height: 200px", "Content");
                    }

                    using (Div(null, "panel-footer", "padding: 15px 30px"))
                        InputSubmit(null, "btn-primary btn", "font-weight: bold", null, null, Strings.Next, null);
                }
            }
        }

        /// <summary>
        /// Filled by Serialization.Parse from posted form values; Import separates the preview pass
        /// from the committing pass.
        /// </summary>
        public sealed class FormData
        {
            public bool Import;
            public string Content;
        }

        public override void Post()
        {
            var u = this.GetCurrentUser();

            // Restricted users are sent back to this page's URL instead of seeing an error.
            if (u != null && u.Type == UserType.Restricted)
            {
                Response.RedirectLocation = ToUrl();
                return;
            }

            var formData = Serialization.Parse<FormData>(Request.Form);

            if (string.IsNullOrWhiteSpace(formData.Content))
            {
                Response.RedirectLocation = ToUrl();
                return;
            }

            // Removing carriage returns lets CRLF pastes split cleanly, and blank lines are
            // dropped, so "Key\tName\r\n\r\nabc\tX" becomes two lines.
            var lines = formData.Content.Replace("\r", string.Empty).Split('\n').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

            // At least a header line plus one data row is needed; anything less returns to the
            // form.
            if (lines.Length <= 1)
            {
                Response.RedirectLocation = ToUrl();
                return;
            }

            var header = lines[0].Split('\t');

            // The Key column is matched exactly and case-sensitively, and the first match wins;
            // with no such column every row creates a new object.
            int? keyIndex = null;

            for (int i = 0; i < header.Length; i++)
            {
                if (header[i] == "Key")
                {
                    keyIndex = i;
                    break;
                }
            }

            var type = Manager.Serialization.GetTypeByGuid(Type);
            // Fields named with the Obsolete_ prefix are left out, so such columns are ignored.
            // The lookup is by exact field name.
            var fieldsByName = Manager.Serialization.GetTypeByGuid(Type).GetFields().Where(x => !x.Name.StartsWith("Obsolete_")).ToDictionary(x => x.Name);
            // Null when the type has no CustomFields field, which turns off the custom field pass
            // below.
            var customFieldsField = type.GetFields().SingleOrDefault(x => x.Name == "CustomFields");

            // Definitions for this type with a non-blank name are grouped so a repeated name keeps
            // its first definition. Each is keyed by the column header form "CustomField[Name]"
            // and maps to the definition's Key.
            var customFieldsDefinitionsByName = Objects.Get(FileID.Value)
                                                       .OfType<CustomField>()
                                                       .Where(x => x.Type == Type && !string.IsNullOrWhiteSpace(x.Name))
                                                       .GroupBy(x => x.Name)
                                                       .ToDictionary(x => "CustomField[" + x.Key + "]", x => x.First().Key);

            // Holds the stored, unmodified objects, used to find rows to update and later as the
            // "old" side of the preview.
            var objectsByKey = Objects.Get(FileID.Value).ToDictionary(x => x.Key);

            var objectsToWrite = new List<Manager.Model.Object>();

            foreach (var line in lines.Skip(1))
            {
                var parts = line.Split('\t').ToArray();

                Guid key = Guid.Empty;

                // a row with a key updates that object, a row without one adds an object
                {
                    // The key is read only when this row reaches the Key column; a blank or
                    // unparseable cell leaves Guid.Empty, and the row is handled as new.
                    if (keyIndex.HasValue && parts.Length > keyIndex.Value)
                    {
                        var v = parts[keyIndex.Value];

                        if(!string.IsNullOrWhiteSpace(v))
                            Guid.TryParse(v, out key);
                    }

                    // the object
                    {
                        // A row whose key is not in the file is skipped without notice, as is a
                        // key that belongs to an object of a different type.
                        if (key == Guid.Empty || objectsByKey.ContainsKey(key))
                        {
                            if (key == Guid.Empty || objectsByKey[key].GetType() == type)
                            {
                                // Existing objects are deep-cloned so the stored originals in
                                // objectsByKey stay unchanged for the preview comparison. New ones
                                // are made through the type's parameterless constructor.
                                var obj = key == Guid.Empty ? (Manager.Model.Object)Activator.CreateInstance(type) : objectsByKey[key].DeepClone2();

                                for (int i = 0; i < header.Length; i++)
                                {
                                    var name = header[i];
                                    if (string.IsNullOrWhiteSpace(name)) continue;
                                    // A row shorter than the header stops here, leaving the
                                    // remaining fields at their cloned or default values.
                                    if (parts.Length <= i) break;

                                    var v = parts[i];

                                    if (fieldsByName.ContainsKey(name))
                                    {
                                        var fi = fieldsByName[name];

                                        object value = null;

                                        // Strings take the cell as is, so an empty cell writes an
                                        // empty string.
                                        if (fi.FieldType == typeof (string))
                                            value = v;

                                        // Nullable and plain bools both use bool.TryParse, so only
                                        // "true"/"false" in any case take effect.
                                        if (fi.FieldType == typeof (bool) || fi.FieldType == typeof(bool?))
                                        {
                                            bool b;
                                            if (bool.TryParse(v, out b))
                                                value = b;
                                        }

                                        if (fi.FieldType == typeof (int) || fi.FieldType == typeof(int?))
                                        {
                                            int b;
                                            // Only digits, '.' and ',' are kept before parsing
                                            // with the current culture's thousands rule. "$1,234"
                                            // becomes "1,234" and then 1234 under en-US, while
                                            // "12.5" fails because no decimal point is allowed.
                                            if (Int32.TryParse(string.Join("", v.Where(x => Char.IsDigit(x) || x == '.' || x == ',').Select(x => x)), NumberStyles.AllowThousands, Thread.CurrentThread.CurrentCulture, out b))
                                                value = b;
                                        }


                                        if (fi.FieldType == typeof (decimal) || fi.FieldType == typeof(decimal?))
                                        {
                                            decimal b;
                                            // Besides digits and separators, '-' is kept and a
                                            // leading sign is allowed, so "€-1,234.50" becomes
                                            // -1234.50 under en-US.
                                            if (Decimal.TryParse(string.Join("", v.Where(x => Char.IsDigit(x) || x == '.' || x == ',' || x == '-').Select(x => x)), NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowLeadingSign, Thread.CurrentThread.CurrentCulture, out b))
                                                value = b;
                                        }


                                        // A null value means the cell did not parse or the field
                                        // type is not handled, so the field keeps its previous
                                        // value.
                                        if (value != null)
                                            fi.SetValue(obj, value);
                                    }
                                }


                                if (customFieldsField != null && customFieldsDefinitionsByName.Any())
                                {
                                    // An existing dictionary is reused and edited in place, or a
                                    // new one is created. It is assigned back so new objects end
                                    // up holding it.
                                    var customFields = (customFieldsField.GetValue(obj) as Dictionary<Guid, string>) ?? new Dictionary<Guid, string>();

                                    customFieldsField.SetValue(obj, customFields);

                                    for (int i = 0; i < header.Length; i++)
                                    {
                                        var name = header[i];
                                        if (string.IsNullOrWhiteSpace(name)) continue;
                                        if (parts.Length <= i) break;

                                        var v = parts[i];

                                        // Only headers in the "CustomField[Name]" form match; the
                                        // raw cell text overwrites or adds the value under the
                                        // definition's Key.
                                        if (customFieldsDefinitionsByName.ContainsKey(name))
                                        {
                                            var fk = customFieldsDefinitionsByName[name];
                                            if (customFields.ContainsKey(fk))
                                                customFields[fk] = v;
                                            else
                                                customFields.Add(customFieldsDefinitionsByName[name], v);
                                        }
                                    }    
                                }

                                // New rows get a fresh Guid here. The preview and the import each
                                // rerun this parse, so a new object's key in the preview is not
                                // the key it is stored under.
                                if (obj.Key == Guid.Empty)
                                    obj.Key = Guid.NewGuid();
                                objectsToWrite.Add(obj);
                            }
                        }
                    }
                }
            }


            // Preview pass: nothing is stored, and the same text is shown against the current
            // data.
            if (!formData.Import)
            {
                using (new Template(this, Strings.BatchUpdate))
                {
                    using (var td = Form(ToUrl(), null, "POST"))
                    using (Div(null, "panel panel-default"))
                    {
                        using (var panelHeading = Div(null, "panel-heading"))
                            using(Span(null, "header"))
                                Write(Strings.BatchUpdate);

                        using(Div(null, null, "background-color: #ffffee; padding: 5px 10px; font-size: 11px; border-bottom: 1px solid #ddd"))
                            Write(Strings.BackupReminder);


                        new ImportTable(this)
                            {
                                Type = type,
                                Items = objectsToWrite.Select(x => new ImportTable.Item
                                {
                                    OldObject = objectsByKey.ContainsKey(x.Key) ? objectsByKey[x.Key] : null,
                                    NewObject = x
                                }).ToArray()
                            }.Write();

                        using (Div(null, "panel-footer", "padding: 15px 30px"))
                        {
                            Img("resources/webalys/_32px/interface-1.png", "opacity: 0.1; margin-left: -15px; margin-right: 15px");

                            // The original pasted text and Import=true are posted back, so the
                            // next POST rebuilds the same objects from scratch and stores them.
                            InputHidden(null, "Content", formData.Content);
                            InputHidden(null, "Import", true.ToString());

                            InputSubmit(null, "btn btn-success", "font-weight: bold", null, null, Strings.BatchUpdate, null);
                        }
                    }
                }
            }
            else
            {
                foreach (var obj in objectsToWrite)
                {
                    // Objects are stored one at a time in row order; skipped rows never reach this
                    // list.
                    Objects.Put(FileID.Value, obj);
                }

                // After storing, control goes to the page identified by Referrer rather than back
                // to this form.
                Response.RedirectLocation = HttpHandler.UrlFromGuid(Referrer);
            }
        }
    }
}
