/*
 * Renders and saves an editing form for one model object type kept in a business file's object
 * store. Get loads or creates the object, writes script and stylesheet tags, culture-specific
 * JavaScript setup, the Knockout view model and the panel markup, then hidden inputs mirroring the
 * object's public fields and buttons that post those inputs back by AJAX. Post parses the same
 * inputs into a new object, refuses dates on or before the business's lock date, assigns a key to
 * new objects and stores them, answering with the key. Subclasses supply the title, body markup
 * and optional hooks for the transaction date and for adjustments before rendering or saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using HttpFramework;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using ManagerServer.HttpHandlers.Businesses;
using HttpFramework.Html;
using System.Reflection;
using ManagerServer.HttpHandlers.Businesses.Business;

namespace ManagerServer.HttpHandlers
{
    /// <summary>
    /// Generic form handler for one stored object type; the new() constraint lets Get build a blank
    /// T when no key is given or none matches, and Get and Post are sealed so subclasses change
    /// behaviour only through the virtual hooks below.
    /// </summary>
    abstract class Form<T> : Form where T : Manager.Model.Object, new()
    {
        /// <summary>
        /// Title shown both by the page template and in the panel heading.
        /// </summary>
        protected abstract string Text { get; }

        /// <summary>
        /// When true, the footer shows a single Update button, with no Create or Delete buttons,
        /// whether or not a key is present.
        /// </summary>
        protected virtual bool IsUpdateOnly { get { return false; } }

        /// <summary>
        /// Date checked against the business lock date; returning null (the default) means the
        /// object is never blocked by the lock date, in Get or in Post.
        /// </summary>
        protected virtual DateTime? GetTransactionDate(T o) { return null; }

        /// <summary>
        /// Hook run after the object is loaded or created and before anything is rendered, so
        /// changes made here reach the view model.
        /// </summary>
        protected virtual void PreGet(T o) { }

        /// <summary>
        /// Builds the whole page in order: resolve where to go after saving, load the object, then
        /// emit scripts, markup and the client handlers that post back to this same URL.
        /// </summary>
        public sealed override void Get()
        {
           // Default return target is the business start page; with no business file it becomes
           // the businesses list instead.
           var referrer = new Businesses.Business.Start { FileID = this.FileID }.ToUrl();
           if (FileID == null || FileID == Guid.Empty) referrer = new Businesses.Businesses().ToUrl();
           // An explicit Referrer guid is turned into a URL, with the computed default passed as
           // the replacement when that lookup yields an empty string.
           if (Referrer != null)
           {
               referrer = HttpHandler.UrlFromGuid(Referrer.Value).IfEmptyReplaceWith(referrer);
           }

            T o = null;

            // With a key, the object is looked up among objects of type T in the file's store;
            // SingleOrDefault throws if two stored objects of that type share the key.
            if (Key.HasValue)
            {
                o = this.Objects.Get(FileID ?? Guid.Empty).OfType<T>().SingleOrDefault(x => x.Key == Key.Value);
                // OfType also matches subclasses, so an object whose runtime type is derived from
                // T is rejected here instead of being edited through the base form.
                if (o != null && !o.GetType().Equals(typeof(T))) throw new Exception(o.GetType().FullName + "!=" + typeof(T).FullName);
                // An unknown key does not fail: a blank object carrying that key is shown, and
                // Post will then store it under the same key.
                if (o == null) o = new T { Key = Key.Value };
            }
            else
            {
                o = new T();
            }

            this.PreGet(o);

            var businessGuid = FileID ?? Guid.Empty;

            // The lock date is a single object stored under a fixed key in the business file; it
            // may be absent, in which case no lock applies.
            var lockDate = this.Objects.Get(businessGuid).OfType<Manager.Model.LockDate>().SingleOrDefault(x => x.Key == Manager.Serialization.LockDate);
            // Worked out once from the loaded object and used in the footer to decide between the
            // lock notice and the buttons.
            var businessTransactionDate = GetTransactionDate(o);

            using (new Template(this, Text))
            {
                // Each script URL carries the assembly version in its query string, so the URL
                // changes whenever the assembly version changes.
                this.Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/jquery/jquery-ui-1-9-2-custom-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/knockoutjs/knockout-3-0-0.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/knockoutjs/knockout-sortable.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/jquery/globalize.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/bootstrap/js/bootstrap-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/select2/select2.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/datepicker/bootstrap-datepicker.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/typeahead/typeahead-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());
                this.Script("resources/autosize/jquery-autosize-min.js?v=" + typeof(Template).Assembly.GetName().Version.ToString());

                // Stylesheets get the version the same way, but as a bare query string without a
                // name.
                this.LinkStylesheet("resources/select2/select2.css?" + typeof(Template).Assembly.GetName().Version.ToString());
                this.LinkStylesheet("resources/typeahead/typeahead.css?" + typeof(Template).Assembly.GetName().Version.ToString());
                this.LinkStylesheet("resources/datepicker/bootstrap-datepicker3.css?" + typeof(Template).Assembly.GetName().Version.ToString());

                // The thread culture of this request drives every number and date format written
                // into the page.
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;

                using (Script())
                {
                    string format = "";

                    // Maps the culture's currency negative pattern index onto one of Globalize's
                    // three negative shapes: parentheses, leading minus or trailing minus; an
                    // index outside these cases leaves the pattern as an empty string.
                    switch(culture.NumberFormat.CurrencyNegativePattern)
                    {
                        case 0:
                        case 4:
                        case 14:
                        case 15:
                        {
                            format = "(n)";
                            break;
                        }
                        case 1:
                        case 2:
                        case 5:
                        case 8:
                        case 9:
                        case 12:
                        {
                            format = "-n";
                            break;
                        }
                        case 3:
                        case 6:
                        case 7:
                        case 10:
                        case 11:
                        case 13:
                        {
                            format = "n-";
                            break;
                        }
                    }

                    // Group sizes come from the culture's currency settings and are written as a
                    // JavaScript array.
                    var groupSizes = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyGroupSizes;

                    // For this culture the sizes are replaced with 3 then 2, so 1234567 is grouped
                    // as 12,34,567 instead of in threes.
                    if (culture.Name == "hi-IN")
                    {
                        groupSizes = new int[] { 3, 2 };
                    }

                    // Registers a Globalize culture named "default" using the current culture's
                    // separators and signs, always with two decimals, then makes it active so
                    // client-side number formatting matches the server culture.
                    Write(
                        "Globalize.addCultureInfo(\"default\", { numberFormat: { pattern: [ \"" + format + "\" ], decimals: \"2\", \",\": \"" + 
                        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyGroupSeparator +
                        "\", \".\": \"" + 
                        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator +
                        "\", groupSizes: [" + 
                        string.Join(",", groupSizes.Select(x => x.ToString()).ToArray())+
                        "], \"+\": \"" +
                        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.PositiveSign +
                        "\", \"-\": \"" +
                        System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign +
                        "\" } });");

                    Write("Globalize.culture(\"default\");");
                }

                using (Script())
                {
                    // Overwrites the datepicker's built-in English names with the current
                    // culture's; ShortestDayNames has seven entries and MonthNames and
                    // AbbreviatedMonthNames have thirteen (the last empty), so Take keeps exactly
                    // the 7 and 12 the picker expects.
                    Write("$.fn.datepicker.dates['en'].daysMin = [" +
                    string.Join(",", culture.DateTimeFormat.ShortestDayNames.Take(7).Select(x => x.EncodeJsString()).ToArray()) +
                    "];");

                    Write("$.fn.datepicker.dates['en'].months = [" +
                    string.Join(",", culture.DateTimeFormat.MonthNames.Take(12).Select(x => x.EncodeJsString()).ToArray()) +
                    "];");

                    Write("$.fn.datepicker.dates['en'].monthsShort = [" +
                    string.Join(",", culture.DateTimeFormat.AbbreviatedMonthNames.Take(12).Select(x => x.EncodeJsString()).ToArray()) +
                    "];");

                    // The Today button label comes from the localized resource strings.
                    Write("$.fn.datepicker.dates['en'].today = " + Strings.Today.EncodeJsString() + ";");
                }

                using (Script())
                {
                    // Adds getDecimals to numbers if missing: it counts fraction digits minus the
                    // exponent, so 1.25 gives 2 and 1e-7 gives 0 - (-7) = 7, never below 0;
                    // precision is capped at 10 significant digits first.
                    Write(
                    "if (!Number.prototype.getDecimals) {\n" +
                    "    Number.prototype.getDecimals = function() {\n" +
                    "        var num = parseFloat(this.toPrecision(10)),\n" +
                    "            match = ('' + num).match(/(?:\\.(\\d+))?(?:[eE]([+-]?\\d+))?$/);\n" +
                    "        if (!match)\n" +
                    "            return 0;\n" +
                    "        return Math.max(0, (match[1] ? match[1].length : 0) - (match[2] ? +match[2] : 0));\n" +
                    "    }\n" +
                    "}");
                }

                using (Script())
                {
                    // Emits the Knockout view model for the loaded object; the data-bind
                    // expressions written later refer to its members by field name.
                    this.WriteKnockoutViewModelWithData(o);
                }

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using(Span(@class: "header"))
                        {
                            Write(Text);
                        }
                    }

                    using (Div(@class: "panel-body", style: "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
                    {
                        // Subclass body markup goes here, inside the panel and before the custom
                        // field inputs.
                        this.InnerGet();

                        // Everything inside a hiddenForm div is collected by the button handlers
                        // and posted, so the custom field inputs here are sent with the form.
                        using (Div(@class: "hiddenForm"))
                        {
                            // Custom fields are offered only when T has a public field named
                            // CustomFields of exactly Dictionary<Guid, string>; any other type or
                            // name renders no custom fields.
                            var customFieldsAttribute = typeof(T).GetField("CustomFields");
                            if (customFieldsAttribute != null && customFieldsAttribute.FieldType == typeof(Dictionary<Guid, string>))
                            {
                                // A null dictionary on the object is treated as empty, so every
                                // field falls back to its default or to blank.
                                var customFields = (Dictionary<Guid, string>)(customFieldsAttribute.GetValue(o) ?? new Dictionary<Guid, string>());

                                // Definitions are those whose Type matches T's registered type
                                // guid, ordered by Position with unpositioned ones last, then by
                                // name; positions 2, none and 1 come out as 1, 2, none.
                                foreach (var customField in this.Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.GetGuidByType(typeof(T))).OrderBy(x => x.Position ?? int.MaxValue).ThenBy(x => x.Name))
                                {
                                    var value = "";

                                    // Defaults apply only when creating; an existing object with
                                    // no stored value shows an empty field.
                                    if (!Key.HasValue)
                                    {
                                        value = customField.DefaultValue;
                                    }

                                    // A stored value always wins over the default.
                                    if (customFields.ContainsKey(customField.Key))
                                    {
                                        value = customFields[customField.Key];
                                    }

                                    using (Div(@class: "form-group"))
                                    {
                                        using (Label())
                                        {
                                            Write(System.Net.WebUtility.HtmlEncode(customField.Name));
                                        }

                                        // Inputs are named CustomFields.<field key> so the posted
                                        // form can be parsed back into the dictionary by key.
                                        var inputML = "CustomFields." + customField.Key;

                                        if (customField.FieldType == CustomFieldStyle.SingleText)
                                        {
                                            // Single-line widths: 100px unless the size is Medium
                                            // (300px) or Large (500px).
                                            var width = "100px";
                                            if (customField.FieldSize == CustomFieldSize.Medium) width = "300px";
                                            if (customField.FieldSize == CustomFieldSize.Large) width = "500px";
                                            InputText(@class: "form-control input-sm", style: "width: " + width, name: inputML, value: value);
                                        }

                                        if (customField.FieldType == CustomFieldStyle.MultiText)
                                        {
                                            // Multi-line widths: 300px unless the size is Medium
                                            // (500px) or Large (700px); the height is fixed at
                                            // 100px.
                                            var width = "300px";
                                            if (customField.FieldSize == CustomFieldSize.Medium) width = "500px";
                                            if (customField.FieldSize == CustomFieldSize.Large) width = "700px";
                                            Textarea(@class: "form-control input-sm", style: "width: " + width + "; height: 100px", name: inputML, value: value);
                                        }

                                        if(customField.FieldType == CustomFieldStyle.DropdownList)
                                        {
                                            using (Select(@class: "form-control input-sm", style: "width: auto", name: inputML))
                                            {
                                                var selected = false;
                                                // Options are the non-blank lines of DropdownValues;
                                                // a null list yields an empty dropdown.
                                                foreach (var item in (customField.DropdownValues ?? string.Empty).Split(new char[] { '\n' }).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray())
                                                {
                                                    var s = item == value;
                                                    if (s) selected = true;
                                                    Option(value: item, selected: s, name: item);
                                                }
                                                // A stored value that is no longer among the options
                                                // is added as an extra selected option, so saving
                                                // the form keeps it.
                                                if (!selected && !string.IsNullOrWhiteSpace(value))
                                                {
                                                    Option(value: value, selected: true, name: value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    using (Div(@class: "panel-footer", style: "padding: 15px 30px"))
                    {
                        // Only an existing record is locked: when a transaction date exists and
                        // the lock date is on or after it, the notice replaces the hidden inputs
                        // and all buttons, so nothing can be posted. A lock on the 31st blocks a
                        // record dated the 31st but not one dated the next day.
                        if (Key.HasValue && lockDate != null && lockDate.Date.HasValue && businessTransactionDate.HasValue && lockDate.Date.Value >= businessTransactionDate.Value)
                        {
                            using (Span(style: "font-weight: bold; text-shadow: 1px 1px 0px #fff; color: #999; font-size: 12px"))
                            {
                                Write("Lock date is in place as at " + lockDate.Date.Value.ToLocalShortDisplayString() + ". You can only update or delete transactions dated after this date.");
                            }
                        }
                        else
                        {
                            using (Div(@class: "hiddenForm"))
                            {         
                                // Hidden inputs for T's public fields are built from T's own type,
                                // not the runtime object, and start with no name prefix.
                                DisplayHiddenFields(typeof(T), "");
                                DisplayTempFieldIfApplicable();
                            }

                            Img("resources/ajax-loader.gif", style: "display: none; margin-right: 10px", id: "ajaxIndicator");

                            // All actions start allowed and are narrowed only for restricted users
                            // below.
                            var canCreateAndAdd = true;
                            var canUpdate = true;
                            var canDelete = true;

                            var currentUser = this.GetCurrentUser();
                            if (currentUser != null && currentUser.Type == Manager.Model.UserType.Restricted)
                            {
                                // Permissions are kept in the store under Guid.Empty and matched
                                // on business and user; with no match a full-access record with
                                // default actions is used in their place.
                                var permissions = this.Objects.Get(Guid.Empty).OfType<UserPermissions>().FirstOrDefault(x => x.Business == FileID && x.User == currentUser.Key) ?? new UserPermissions { AccessType = AccessType.FullAccess, PermittedActions = default(PermittedActions) };
                                if (permissions != null)
                                {
                                    // View removes every action, ViewCreate keeps only creation,
                                    // ViewCreateUpdate removes only deletion; any other value
                                    // leaves all three allowed.
                                    switch (permissions.PermittedActions)
                                    {
                                        case PermittedActions.View: 
                                            {
                                                canCreateAndAdd = false;
                                                canUpdate = false;
                                                canDelete = false;
                                                break;
                                            }
                                        case PermittedActions.ViewCreate: 
                                            {
                                                canUpdate = false;
                                                canDelete = false;
                                                break;
                                            }
                                        case PermittedActions.ViewCreateUpdate: 
                                            {
                                                canDelete = false;
                                                break;
                                            }
                                    }
                                }
                            }


                            if (!IsUpdateOnly)
                            {
                                // No key means creation: a split button with Create and a dropdown
                                // entry to create and start another.
                                if (!Key.HasValue)
                                {
                                    if (canCreateAndAdd)
                                    {
                                        using (Div(@class: "btn-group"))
                                        {
                                            InputButton(id: "btnCreate", @class: "btn btn-primary", style: "font-weight: bold", value: Strings.Create);
                                            using (Button(@class: "btn btn-primary dropdown-toggle", toggle: "dropdown"))
                                            {
                                                using (Span(@class: "caret")) { }
                                            }
                                            using (Ul(@class: "dropdown-menu"))
                                            {
                                                using (Li())
                                                {
                                                    InputButton(id: "btnCreateAndAddAnother", @class: "btn btn-link", value: Strings.CreateAndAddAnother);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The disabled Create button has no id, so none of the
                                        // click handlers written later attach to it.
                                        InputButton(@class: "btn btn-primary disabled", style: "font-weight: bold", value: Strings.Create);
                                        using (Span(style: "margin-left: 20px; font-weight: bold; text-shadow: 1px 1px 0px #fff; color: #999; font-size: 12px"))
                                        {
                                            Write("Administrator has disabled \"Create\" button");
                                        }
                                    }
                                }
                                else
                                {
                                    // Existing records get Update and Delete; lacking permission
                                    // only adds the disabled class, and the id is kept.
                                    InputButton(id: "btnUpdate", 
                                        @class: "btn btn-success" + (canUpdate ? "" : " disabled"), 
                                        style: "font-weight: bold", 
                                        value: Strings.Update);

                                    Write("&nbsp;&nbsp;");

                                    InputButton(id: "btnDelete", 
                                        @class: "btn btn-danger" + (canDelete ? "" : " disabled"), 
                                        style: "font-weight: bold", 
                                        value: Strings.Delete);

                                    // The notice names both buttons when both are off and only
                                    // Delete when just that one is off; no notice is shown for
                                    // Update alone being off.
                                    if (!canUpdate && !canDelete)
                                    {
                                        using (Span(style: "margin-left: 20px; font-weight: bold; text-shadow: 1px 1px 0px #fff; color: #999; font-size: 12px"))
                                        {
                                            Write("Administrator has disabled \"Update\" and \"Delete\" buttons");
                                        }
                                    }
                                    else if (!canDelete)
                                    {
                                        using (Span(style: "margin-left: 20px; font-weight: bold; text-shadow: 1px 1px 0px #fff; color: #999; font-size: 12px"))
                                        {
                                            Write("Administrator has disabled \"Delete\" button");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                InputButton(id: "btnUpdate",
                                        @class: "btn btn-primary" + (canUpdate ? "" : " disabled"),
                                        style: "font-weight: bold",
                                        value: Strings.Update);

                                if (!canUpdate)
                                {
                                    using (Span(style: "margin-left: 20px; font-weight: bold; text-shadow: 1px 1px 0px #fff; color: #999; font-size: 12px"))
                                    {
                                        Write("Administrator has disabled \"Update\" button");
                                    }
                                }
                            }
                        }
                    }
                }

                using (Script())
                {
                    // Before Knockout binds each node, textareas marked autosize get autosize
                    // attached on the next tick; its callback resizes the row's regular text
                    // inputs and select2 boxes to match the textarea height plus 12px.
                    Write("ko.bindingProvider.instance.preprocessNode = function(node) {");
                        Write("if ($(node).is('textarea') && $(node).hasClass('autosize')) {");
                            Write("setTimeout(function() {");
                                Write("$(node).autosize({ append: '\\n', callback: function() { var height = $(this).height(); var tr = $(this).parent().parent(); tr.find('input[type=text].regular').css('height', (height+12)+'px'); tr.find('input[type=text].regular').css('padding-bottom', (height-12)+'px'); $.each(tr.find('input[type=text].regular'), function() { /* Riddiculous but fixes rendering bug on IE */ var value = $(this).val(); $(this).val(''); $(this).val(value); }); tr.find('.select2-choice').css('height', (height+12)+'px'); } });");
                            Write("}, 0);");
                        Write("}");
                    Write("}");

                    // select2data keeps an object in the observable: selects use the data-width
                    // and data-placeholder attributes, inputs with data-autocomplete page results
                    // from that URL sending Term and Page. On change it deep-copies the selection,
                    // adds the selected option's TaxCode, currency and type attributes, and
                    // removes element, disabled and locked so only plain data is stored; update
                    // pushes the observable back, selecting by its id.
                    Write(
    "\nko.bindingHandlers.select2data = {\n" +
    "    init: function(element, valueAccessor, allBindingsAccessor) {\n" +
    "\n" +
    "        var select2options = {};\n" +
    "        if ($(element).is('select'))\n" +
    "        {\n" +
    "            select2options.width = $(element).attr('data-width');\n" +
    "            select2options.allowClear = ($(element).attr('data-placeholder'));\n" +
    "            select2options.formatNoMatches = function() { return " + Strings.NoMatchesFound.EncodeJsString() + "; };\n" +
    "            if (select2options.allowClear) select2options.placeholder = $(element).attr('data-placeholder');\n" +
    "        }\n" +
    "\n" +
    "        if ($(element).is('input') && $(element).attr('data-autocomplete'))\n" +
    "        {\n" +
    "            var select2options = {\n" +
    "                allowClear: true,\n" +
    "                placeholder: ' ',\n" +
    "                formatNoMatches: function() { return " + Strings.NoMatchesFound.EncodeJsString() + "; },\n" +
    "                formatSearching: function() { return " + Strings.Searching.EncodeJsString() + "; },\n" +
    "                ajax:\n" +
    "                {\n" +
    "                    url: $(element).attr('data-autocomplete'),\n" +
    "                    dataType: 'json',\n" +
    "                    width: 'copy',\n" +
    "                    data: function (term, page) { return { Term: term, Page: page } },\n" +
    "                    results: function(data, page) { return { results: data['results'], more: data['more'] } }\n" +
    "                }};\n" +
    "            select2options.width = $(element).attr('data-width');\n" +
    "        }\n" +
    "        $(element).select2(select2options);\n" +
    "\n" +
    "        ko.utils.registerEventHandler(element, 'change', function ()\n" +
    "        {\n" +
    "            var observable = valueAccessor();\n" +
    "            var data = $(element).select2('data');\n" +
    "            if (data != null)\n" +
    "            {\n" +
    "                data = jQuery.extend(true, {}, data);\n" +
    "                if ($(element).is('select'))\n" +
    "                {\n" +
    "                    data.TaxCode = $(element).find('option:selected').attr('data-TaxCode');\n" +
    "                    data.currency = $(element).find('option:selected').attr('data-currency');\n" +
    "                    data.type = $(element).find('option:selected').attr('data-type');\n" +
    "                }\n" +
    "                delete data.element;\n" +
    "                delete data.disabled;\n" +
    "                delete data.locked;\n" +
    "            }\n" +  
    "            observable(data);\n" +
    "        });\n" +
    "\n" +
    "        ko.utils.domNodeDisposal.addDisposeCallback(element, function() {\n" +
    "            $(element).select2('destroy');\n" +
    "        });\n" +
    "    },\n" +
    "    update: function(element, valueAccessor) {\n" +
    "        var data = ko.utils.unwrapObservable(valueAccessor());\n" +
    "        if ($(element).is('input'))\n" +
    "        {\n" +
    "            $(element).select2('data', data);\n" +
    "        }\n" +
    "        if ($(element).is('select'))\n" +
    "        {\n" +
    "            if (data == null) $(element).select2('val', '');\n" +
    "            else $(element).select2('val', data.id);\n" +
    "        }\n" +
    "    }\n" +
    "};");

                    // select2value keeps only the selected value string in the observable; update
                    // converts null or undefined to an empty string before selecting.
                    Write(
    "\nko.bindingHandlers.select2value = {\n" +
    "    init: function(element, valueAccessor, allBindingsAccessor) {\n" +
    "\n" +
    "        var select2options = {};\n" +
    "        if ($(element).is('select'))\n" +
    "        {\n" +
    "            select2options.width = $(element).attr('data-width');\n" +
    "            select2options.allowClear = ($(element).attr('data-placeholder'));\n" +
    "            select2options.formatNoMatches = function() { return " + Strings.NoMatchesFound.EncodeJsString() + "; };\n" +
    "            if (select2options.allowClear) select2options.placeholder = $(element).attr('data-placeholder');\n" +
    "        }\n" +
    "\n" + 
    "        $(element).select2(select2options);\n" +
    "\n" +
    "        ko.utils.registerEventHandler(element, 'change', function ()\n" +
    "        {\n" +
    "            var observable = valueAccessor();\n" +
    "            var value = $(element).select2('val');\n" +
    "            observable(value);\n" +
    "        });\n" +
    "\n" +
    "        ko.utils.domNodeDisposal.addDisposeCallback(element, function() {\n" +
    "            $(element).select2('destroy');\n" +
    "        });\n" +
    "    },\n" +
    "    update: function(element, valueAccessor) {\n" +
    "        var value = ko.utils.unwrapObservable(valueAccessor());\n" +
    "        $(element).select2('val', (value || '').toString());\n" +
    "    }\n" +
    "};");

                    // Reading the observable makes Knockout re-run update whenever it changes,
                    // which then asks autosize to recompute the textarea height.
                    Write(
    "ko.bindingHandlers.autosize = {\n" +
    "                            update: function (element, valueAccessor) {\n" +
    "                                ko.utils.unwrapObservable(valueAccessor());\n" +
    "                                $(element).trigger('autosize.resize');\n" +
    "                            }\n" +
    "                        };");

                    // Shows or hides instantly at bind time, then slides on later changes.
                    Write(
    "\nko.bindingHandlers.fadeVisible = {\n" +
    "    init: function(element, valueAccessor) {\n" +
    "        var value = valueAccessor();\n" +
    "        $(element).toggle(ko.unwrap(value));\n" +
    "    },\n" +
    "    update: function(element, valueAccessor) {\n" +
    "        var value = valueAccessor();\n" +
    "        ko.unwrap(value) ? $(element).slideDown() : $(element).slideUp();\n" +
    "    }\n" +
    "};");

                    // The bound value must be a URL that already has a query string, because the
                    // search term is appended with an ampersand; choosing a suggestion writes its
                    // value into the element's value binding if one exists.
                    Write(
    "\nko.bindingHandlers.typeahead = {\n" +
    "    init: function(element, valueAccessor, allBindingsAccessor) {\n" +
    "        var value = valueAccessor();\n" +
    "        var allBindings = allBindingsAccessor();\n" +
    "        $(element).typeahead({\n" +
    "            remote: {\n" +
    "                url: ko.unwrap(value)+'&query=%QUERY'\n" +
    "            }\n" +
    "        });\n" +
    "        if (allBindings.value)\n" +
    "        {\n" +
    "            $(element).on('typeahead:selected', function (object, datum) {\n" +
    "                allBindings.value(datum.value);\n" +
    "            });\n" +
    "        }\n" +
    "    }\n" +
    "};");
                    // Backspace is blocked everywhere except in editable text-like inputs and
                    // textareas; readonly or disabled ones block it too.
                    Write(
    "// Prevent the backspace key from navigating back.\n" +
    "$(document).unbind('keydown').bind('keydown', function (event) {\n" +
    "    var doPrevent = false;\n" +
    "    if (event.keyCode === 8) {\n" +
    "        var d = event.srcElement || event.target;\n" +
    "        if ((d.tagName.toUpperCase() === 'INPUT' && \n" +
    "             (\n" +
    "                 d.type.toUpperCase() === 'TEXT' ||\n" +
    "                 d.type.toUpperCase() === 'PASSWORD' || \n" +
    "                 d.type.toUpperCase() === 'FILE' || \n" +
    "                 d.type.toUpperCase() === 'EMAIL' || \n" +
    "                 d.type.toUpperCase() === 'SEARCH' || \n" +
    "                 d.type.toUpperCase() === 'DATE' )\n" +
    "             ) || \n" +
    "             d.tagName.toUpperCase() === 'TEXTAREA') {\n" +
    "            doPrevent = d.readOnly || d.disabled;\n" +
    "        }\n" +
    "        else {\n" +
    "            doPrevent = true;\n" +
    "        }\n" +
    "    }\n" +
    "\n" +
    "    if (doPrevent) {\n" +
    "        event.preventDefault();\n" +
    "    }\n" +
    "});");

                    // Builds the datepicker format from the culture's short date pattern by
                    // keeping d, m and y in first-seen order: dd/MM/yyyy gives dd/mm/yyyy and
                    // M/d/yyyy gives mm/dd/yyyy, joined with the culture's date separator.
                    var dateFormat = "";
                    var dateFormatParts = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLowerInvariant().Where(x => x == 'd' || x == 'm' || x == 'y').GroupBy(x => x);
                    // Unless exactly three distinct letters are found, ISO order is used as the
                    // fallback.
                    if (dateFormatParts.Count() != 3)
                    {
                        dateFormat = "yyyy-mm-dd";
                    }
                    else
                    {
                        var dateFormatPartStrings = new List<string>();

                        foreach(var dateFormatPart in dateFormatParts)
                        {
                            if (dateFormatPart.Key == 'y') { dateFormatPartStrings.Add("yyyy"); continue; }
                            if (dateFormatPart.Key == 'm') { dateFormatPartStrings.Add("mm"); continue; }
                            if (dateFormatPart.Key == 'd') { dateFormatPartStrings.Add("dd"); continue; }
                        }

                        dateFormat = string.Join(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, dateFormatPartStrings.ToArray());
                    }

                    // datePicker binds to an object with Year, Month and Day observables; Month is
                    // one-based on the server side, so one is added or subtracted against
                    // JavaScript's zero-based months, and clearing sets all three to null. The
                    // week starts on the culture's first day of week as a number.
                    Write(
    "\nko.bindingHandlers.datePicker = {\n" +
    "    init: function(element, valueAccessor, allBindingsAccessor) {\n" +
    "        var value = valueAccessor();\n" +
    "        $(element).datepicker({ todayBtn: 'linked', todayHighlight: true, autoclose: true, format: '" + dateFormat + "', weekStart: " + (int)culture.DateTimeFormat.FirstDayOfWeek + " });\n" +
    "        if (typeof(value.Year()) === 'number' && typeof(value.Month()) === 'number' && typeof(value.Day()) === 'number')\n"+
    "        {\n"+
    "            var date = new Date(value.Year(), value.Month()-1, value.Day());\n" +
    "            $(element).datepicker('update', date);\n" +
    "        }\n" +
    "        $(element).datepicker().on('changeDate', function(e){\n" +
    "            value.Day(e.date.getDate());\n" +
    "            value.Month(e.date.getMonth()+1);\n" +
    "            value.Year(e.date.getFullYear());\n" +
    "        });\n" +
    "        $(element).datepicker().on('clearDate', function(e){\n" +
    "            value.Day(null);\n" +
    "            value.Month(null);\n" +
    "            value.Year(null);\n" +
    "        });\n" +
    "    }\n" +
    "};");
                }

                using (Script())
                {
                    // Opens a document-ready function; every following write up to the closing
                    // brace at the end of this block lands inside it, so these writes must stay in
                    // order.
                    Write(
    "\n$(function(){\n");

                    // Bindings are applied before the button handlers are attached, after every
                    // custom binding handler above has been registered.
                    Write(
    "\nko.applyBindings(viewModel);\n");

                    Write(
    "\n$('.ajax-typeahead').on('typeahead:selected', function (object, datum) {\n" +
    "    console.log(datum.value);\n" +
    "});\n" +
    "\n" +
    "$('.tt-query').css('background-color','#fff');\n" +
    "$('span[title]').tooltip();\n" +
    "$('textarea.autosize').trigger('autosize.resize');");

                    // All three handlers post every select, textarea and input inside hiddenForm
                    // divs back to this page's URL, show the spinner and disable the clicked
                    // button, and on error restore the button and alert the server's response
                    // text.
                    Write(

    "\n$('#btnCreate').click(function() {\n" +
    "    $('#ajaxIndicator').show();\n\t$('#btnCreate').attr('disabled', 'disabled');\n" +
    "    $.ajax({\n" +
    "           type: 'POST',\n" +
    "           url: " + ToUrl().EncodeJsString() + ",\n" +
    "           data: $('div.hiddenForm').find('select, textarea, input').serialize(),\n" +
    "           success: function(data)\n" +
    "           {\n" +
    "               var referrer = " + referrer.EncodeJsString() + ";\n" +
    "               if (" + (AppendKeyToReferrer.ToString().ToLowerInvariant()) + ") referrer = referrer + '&Key='+data;\n"+
    "               $(location).attr('href',referrer);\n" +
    "           },\n" +
    "           error: function(XMLHttpRequest, textStatus, errorThrown)\n" +
    "           {\n" +
    "                $('#ajaxIndicator').hide();\n" +
    "                $('#btnCreate').removeAttr('disabled');\n" +
    "                alert(XMLHttpRequest.responseText);\n" +
    "           }\n" +
    "         });\n" +
    "});\n" +
    "\n" +
    "$('#btnCreateAndAddAnother').click(function() {\n" +
    "    $('#ajaxIndicator').show();\n\t$('#btnCreateAndAddAnother').attr('disabled', 'disabled');\n" +
    "    $.ajax({\n" +
    "           type: 'POST',\n" +
    "           url: " + ToUrl().EncodeJsString() + ",\n" +
    "           data: $('div.hiddenForm').find('select, textarea, input').serialize(),\n" +
    "           success: function(data)\n" +
    "           {\n" +
    "               $(location).attr('href', " + ToUrl().EncodeJsString() + ");\n" +
    "           },\n" +
    "           error: function(XMLHttpRequest, textStatus, errorThrown)\n" +
    "           {\n" +
    "                $('#ajaxIndicator').hide();\n" +
    "                $('#btnCreateAndAddAnother').removeAttr('disabled');\n" +
    "                alert(XMLHttpRequest.responseText);\n" +
    "           }\n" +
    "         });\n" +
    "});\n" +
    "\n" +
    "$('#btnUpdate').click(function() {\n" +
    "    $('#ajaxIndicator').show();\n\t$('#btnUpdate').attr('disabled', 'disabled');\n" +
    "    $.ajax({\n" +
    "           type: 'POST',\n" +
    "           url: " + ToUrl().EncodeJsString() + ",\n" +
    "           data: $('div.hiddenForm').find('select, textarea, input').serialize(),\n" +
    "           success: function(data)\n" +
    "           {\n" +
    "               $(location).attr('href'," + referrer.EncodeJsString() + ");\n" +
    "           },\n" +
    "           error: function(XMLHttpRequest, textStatus, errorThrown)\n" +
    "           {\n" +
    "                $('#ajaxIndicator').hide();\n" +
    "                $('#btnUpdate').removeAttr('disabled');\n" +
    "                alert(XMLHttpRequest.responseText);\n" +
    "           }\n" +
    "         });\n" +
    "});\n");

                    // Delete is wired only for existing records and asks for confirmation before
                    // posting to the delete handler for this file and key.
                    if (Key.HasValue)
                    {
                        Write(
    "\n$('#btnDelete').click(function() {\n" +
    "    if (!confirm(" + Strings.Are_you_sure.EncodeJsString() + ")) return;\n" +
    "\n" +
    "    $('#ajaxIndicator').show();\n\t$('#btnDelete').attr('disabled', 'disabled');\n" +
    "    $.ajax({\n" +
    "           type: 'POST',\n" +
    "           url: '" + new FormDelete { FileID = this.FileID, Key = this.Key.Value }.ToUrl() + "',\n" +
    "           success: function(data)\n" +
    "           {\n" +
    "               $(location).attr('href'," + referrer.EncodeJsString() + ");\n" +
    "           },\n" +
    "           error: function(XMLHttpRequest, textStatus, errorThrown)\n" +
    "           {\n" +
    "               $('#ajaxIndicator').hide();\n" +
    "               $('#btnDelete').removeAttr('disabled');\n" +
    "               alert(XMLHttpRequest.responseText);\n" +
    "           }\n" +
    "         });\n" +
    "});\n");
                    }

                    Write(
     "});");
                }

            }
        }

        /// <summary>
        /// Hook for subclass markup inside the panel body; empty by default.
        /// </summary>
        protected virtual void InnerGet() { }

        /// <summary>
        /// Hook run after the key is settled and before storing, so changes made here are saved.
        /// </summary>
        protected virtual void BeforeCreateOrUpdate(T o) { }

        /// <summary>
        /// Handles the AJAX post from the form buttons; failures other than the lock date surface
        /// as exceptions, which the client shows through its error handler.
        /// </summary>
        public sealed override void Post()
        {
            // The object is built entirely from the posted form fields, whose names come from
            // DisplayHiddenFields and the custom field inputs.
            T o = HttpFramework.Serialization.Parse<T>(this.Request.Form);

            var lockDate = this.Objects.Get(FileID ?? Guid.Empty).OfType<Manager.Model.LockDate>().SingleOrDefault(x => x.Key == Manager.Serialization.LockDate);
            // Unlike the page, this check runs for new and existing objects alike, with the same
            // on-or-before rule; a refusal answers 400 with the message the client alerts.
            if (lockDate != null && lockDate.Date.HasValue)
            {
                var businessTransactionDate = GetTransactionDate(o);
                if (businessTransactionDate.HasValue && lockDate.Date.Value >= businessTransactionDate.Value)
                {
                    this.Response.StatusCode = 400;
                    this.Response.Write("No transaction dated before lock date (" + lockDate.Date.Value.ToLocalShortDisplayString() + ") can be created or updated.");
                    return;
                }
            }

            // Without a key in the request a fresh guid always replaces whatever key was posted;
            // with one, the posted key is kept and an empty guid there throws.
            if (!Key.HasValue) o.Key = Guid.NewGuid();
            if (o.Key == Guid.Empty) throw new InvalidOperationException();
            
            this.BeforeCreateOrUpdate(o);

            // Stored in the same store Get reads from, keyed by file or by Guid.Empty when there
            // is none.
            this.Objects.Put(FileID ?? Guid.Empty, o);

            // The key is the whole response body, read by the Create handler's success callback.
            this.Write(o.Key.ToString());
        }

        /// <summary>
        /// Walks public instance fields of the type and writes one hidden input per field of a
        /// supported type, each bound to the view model member of the same name with its form name
        /// computed on the client; fields of other types, such as the CustomFields dictionary, get
        /// no input.
        /// </summary>
        private void DisplayHiddenFields(Type t, string prefix)
        {
            foreach (var fieldInfo in t.GetFields(BindingFlags.Instance | BindingFlags.Public).ToArray())
            {
                if (fieldInfo.FieldType == typeof(string))
                {
                    // The name goes through Knockout's attr binding so it can include a JavaScript
                    // expression supplied in the prefix.
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name);
                }
                else if (fieldInfo.FieldType == typeof(Guid) || fieldInfo.FieldType == typeof(Guid?))
                {
                    // Guid fields are bound to select2data objects, so the posted value is the
                    // selection's id, or empty when nothing is chosen.
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: (" + fieldInfo.Name + "() == null ? '' : " + fieldInfo.Name + "().id)");
                }
                else if (fieldInfo.FieldType == typeof(DateTime) || fieldInfo.FieldType == typeof(DateTime?))
                {
                    // Dates post as Year-Month-Day without padding, so month 3 and day 5 end in
                    // -3-5; missing parts come out as null text.
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: (" + fieldInfo.Name + ".Year()+'-'+" + fieldInfo.Name + ".Month()+'-'+" + fieldInfo.Name + ".Day())");
                }
                else if (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(int?))
                {
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name);
                }
                else if (fieldInfo.FieldType == typeof(long) || fieldInfo.FieldType == typeof(long?))
                {
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name);
                }
                else if (fieldInfo.FieldType == typeof(decimal) || fieldInfo.FieldType == typeof(decimal?))
                {
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name);
                }
                else if (fieldInfo.FieldType == typeof(bool) || fieldInfo.FieldType == typeof(bool?))
                {
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name);
                }
                else if (fieldInfo.FieldType.IsEnum || fieldInfo.FieldType.IsNullableEnum())
                {
                    this.InputHidden(@class: null, id: null, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name);
                }
                else if (fieldInfo.FieldType.IsArray)
                {
                    // We just pass through the length then rebuild the array on the server.
                    this.InputHidden(@class: null, id: prefix + fieldInfo.Name, value: null, eValue: null, dataBindValue: "attr: { name: '" + prefix + fieldInfo.Name + "' }, value: " + fieldInfo.Name + "().length");

                    var itemType = fieldInfo.FieldType.GetElementType();

                    // Each array element gets its inputs from the foreach template, recursing on
                    // the element type with a prefix holding a $index() expression, so the second
                    // item's Amount field is named Lines[1].Amount for an array field Lines.
                    using (Div(@class: null, id: null, style: null, dataBindValue: "foreach: " + fieldInfo.Name))
                    {
                        DisplayHiddenFields(itemType, prefix + fieldInfo.Name + "['+$index()+'].");
                    }
                }
            }
        }

        /// <summary>
        /// Only for the server edition under overload, adds a hidden input named temp inside
        /// hiddenForm, so its content is sent with every post.
        /// </summary>
        private void DisplayTempFieldIfApplicable()
        {
            var application = (HttpApplication)this.Application;
            if (application.Edition == Edition.Server && application.Overload)
            {
                // 10000 random bytes become 13336 Base64 characters, since each 3 bytes map to 4
                // characters and 10000 bytes round up to 3334 groups.
                var rnd = new Random();
                var buffer = new byte[10000];
                rnd.NextBytes(buffer);

                this.InputHidden(@class: null, id: "temp", value: Convert.ToBase64String(buffer), eValue: null);
            }
        }
    }
}
