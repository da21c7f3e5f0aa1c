/*
 * Renders a Knockout-driven HTML form page for a type T and turns the posted form back into a T.
 * On GET, a default T is built and passed to PreGet, then serialised into the page's view model.
 * The page wraps the subclass's InnerGet output with custom-field inputs and hidden inputs that
 * mirror T's public fields. Culture-specific number and date settings and several Knockout binding
 * handlers are also written out. Bindings are applied only on DOM ready, after every handler
 * script has run. On POST, the request form is parsed into a new T and handed to the Post(T) hook.
 */
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ManagerServer.HttpHandlers
{
    /// <summary>
    /// T needs a parameterless constructor because Get builds the default instance that seeds the
    /// view model. Subclasses supply Text and may override PreGet, InnerGet and Post(T); both Get
    /// and Post are sealed.
    /// </summary>
    internal abstract class SimpleForm<T> : SimpleForm
        where T : new()
    {
        /// <summary>
        /// Used both as the page template title and as the panel heading text.
        /// </summary>
        protected abstract string Text { get; }
        /// <summary>
        /// Runs on the freshly constructed default object before it is written into the view model,
        /// so values set here appear as the form's initial state.
        /// </summary>
        protected virtual void PreGet(T o) { }

        public sealed override void Get()
        {
            var defaultObject = new T();
            PreGet(defaultObject);

            using (new Template(this, this.Text))
            {
                // Each asset URL carries the assembly version as a query string, so the URL
                // changes whenever the version does.
                Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/knockoutjs/knockout-3-0-0.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/jquery/globalize.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/bootstrap/js/bootstrap-min.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/select2/select2.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/datepicker/bootstrap-datepicker.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/typeahead/typeahead-min.js?v=" + typeof(Template).Assembly.GetName().Version);
                Script("resources/autosize/jquery-autosize-min.js?v=" + typeof(Template).Assembly.GetName().Version);
                LinkStylesheet("resources/select2/select2.css?" + typeof(Template).Assembly.GetName().Version);
                LinkStylesheet("resources/typeahead/typeahead.css?" + typeof(Template).Assembly.GetName().Version);
                LinkStylesheet("resources/datepicker/bootstrap-datepicker3.css?" + typeof(Template).Assembly.GetName().Version);

                // The current thread's culture drives all the number and date settings written
                // below.
                var culture = Thread.CurrentThread.CurrentCulture;
                using (Script())
                {
                    var pattern = "";
                    // Maps the .NET NumberNegativePattern values 0 to 4 to Globalize pattern
                    // strings; for example 1 gives "-n" and 0 gives "(n)". Any other value leaves
                    // the pattern empty.
                    switch (culture.NumberFormat.NumberNegativePattern)
                    {
                        case 0: pattern = "(n)"; break;
                        case 1: pattern = "-n"; break;
                        case 2: pattern = "- n"; break;
                        case 3: pattern = "n-"; break;
                        case 4: pattern = "n -"; break;
                    }

                    // Group sizes come from the currency format; for hi-IN they are replaced by
                    // {3, 2}, so 1234567 is grouped as 12,34,567.
                    var groups = Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyGroupSizes;
                    if (culture.Name == "hi-IN")
                        groups = new int[] { 3, 2 };

                    // Registers a Globalize culture named "default" from the currency separators
                    // and the sign characters, with decimals fixed at "2". Group sizes are joined
                    // with commas, so {3, 2} becomes "groupSizes: [3,2]".
                    Write("Globalize.addCultureInfo(\"default\", { numberFormat: { pattern: [ \"" + pattern + "\" ], decimals: \"2\", \",\": \"" + Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyGroupSeparator + "\", \".\": \"" + Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "\", groupSizes: [" + String.Join(",", groups.Select(x => x.ToString()).ToArray()) + "], \"+\": \"" + Thread.CurrentThread.CurrentCulture.NumberFormat.PositiveSign + "\", \"-\": \"" + Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign + "\" } });");
                    // Makes "default" the active Globalize culture for every later Globalize call
                    // on the page.
                    Write("Globalize.culture(\"default\");");
                }

                using (Script())
                {
                    // Overwrites the datepicker's 'en' entries with the current culture's names,
                    // each encoded as a JavaScript string. Take(12) is needed on month names
                    // because .NET returns 13 entries there, the last one empty for 12-month
                    // calendars.
                    Write("$.fn.datepicker.dates['en'].daysMin = [" + String.Join(",", (culture.DateTimeFormat.ShortestDayNames.Take(7).Select(x => x.EncodeJsString())).ToArray()) + "];");
                    Write("$.fn.datepicker.dates['en'].months = [" + String.Join(",", (culture.DateTimeFormat.MonthNames.Take(12).Select(x => x.EncodeJsString())).ToArray()) + "];");
                    Write("$.fn.datepicker.dates['en'].monthsShort = [" + String.Join(",", (culture.DateTimeFormat.AbbreviatedMonthNames.Take(12).Select(x => x.EncodeJsString())).ToArray()) + "];");
                    Write("$.fn.datepicker.dates['en'].today = " + Strings.Today.EncodeJsString() + ";");
                }

                using (Script())
                {
                    // Writes the default object as view-model data; the DOM-ready script further
                    // down calls ko.applyBindings on a global viewModel.
                    this.WriteKnockoutViewModelWithData(defaultObject);
                }

                // A submission of this form reaches the parameterless Post override below.
                using (Form(method: "POST"))
                {
                    using (Div(@class: "panel panel-default"))
                    {
                        using (Div(@class: "panel-heading"))
                        {
                            using (Span(@class: "header"))
                            {
                                Write(this.Text);
                            }
                        }

                        using (Div(@class: "panel-body", style: "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
                        {
                            // Subclass-specific fields render first inside the panel body, ahead
                            // of any custom fields.
                            InnerGet();

                            // Custom fields are shown only when T has a public field named
                            // CustomFields of exactly Dictionary<Guid, string>. A property, or a
                            // field of any other type, skips this whole block.
                            var customFieldsField = typeof(T).GetField("CustomFields");
                            if (customFieldsField != null && customFieldsField.FieldType == typeof(Dictionary<Guid, string>))
                            {
                                // A null dictionary is treated as empty, so every custom field
                                // still renders, each with a blank value.
                                var customFields = (Dictionary<Guid, string>)(customFieldsField.GetValue(defaultObject) ?? new Dictionary<Guid, string>());

                                // Takes the CustomField objects of the current file whose Type
                                // equals the GUID that Manager.Serialization maps to T, ordered by
                                // name.
                                var result = from o in this.Objects.Get(FileID.Value).OfType<CustomField>() where o.Type == Manager.Serialization.GetGuidByType(typeof(T)) orderby o.Name select o;

                                foreach (var o in result)
                                {
                                    // A field without an entry in the dictionary starts empty.
                                    var value = "";
                                    if (customFields.ContainsKey(o.Key))
                                        value = customFields[o.Key];

                                    using (Div(@class: "form-group"))
                                    {
                                        using (Label())
                                        {
                                            Write(o.Name);
                                        }
                                        // The name "CustomFields.<key>" ties each posted value to
                                        // its custom field. The value is written statically rather
                                        // than through a Knockout binding.
                                        InputText(@class: "form-control input-sm", name: "CustomFields." + o.Key.ToString(), value: value, style: "width: 300px");
                                    }
                                }
                            }
                        }

                        using (Div(@class: "panel-footer", style: "padding: 15px 30px"))
                        {
                            // Starts the hidden-field mirror at the top level with an empty
                            // prefix, so the view model's current state is posted on submit.
                            DisplayHiddenFields(typeof(T), "");
                            InputSubmit(@class: "btn btn-primary", value: Strings.Next, style: "font-weight: bold");
                        }
                    }
                }

                using (Script())
                {
                    // Knockout's preprocessNode hook applies autosize to each textarea with class
                    // autosize. The callback resizes the row's text inputs of class regular, and
                    // its select2 boxes, to the textarea height plus 12. For example, a 40px
                    // textarea gives 52px inputs with 28px bottom padding.
                    Write("ko.bindingProvider.instance.preprocessNode = function(node) {");
                    Write("if ($(node).is('textarea') && $(node).hasClass('autosize')) {");
                    Write("setTimeout(function() {");//'window' gets wrecked after 'autosize' call, need to turn back to valid window context
                    Write("$(node).autosize({ append: '\\n', callback: function() { var height = $(this).height(); var tr = $(this).parent().parent(); tr.find('input[type=text].regular').css('height', (height+12)+'px'); tr.find('input[type=text].regular').css('padding-bottom', (height-12)+'px'); $.each(tr.find('input[type=text].regular'), function() { /* Riddiculous but fixes rendering bug on IE */ var value = $(this).val(); $(this).val(''); $(this).val(value); }); tr.find('.select2-choice').css('height', (height+12)+'px'); } });");
                    Write("}, 0);");
                    Write("}");
                    Write("}");
                    // select2data keeps the whole selected object in the observable. A select
                    // takes its width from data-width and allows clearing when data-placeholder is
                    // set. An input with data-autocomplete queries that URL, sending Term and Page
                    // and reading results and more. On change, a deep copy of the data without
                    // element, disabled and locked is stored. Update writes the object back to
                    // inputs, or its id to selects, clearing on null.
                    Write(
@"
ko.bindingHandlers.select2data = {
    init: function(element, valueAccessor, allBindingsAccessor) {

        var select2options = {};
        if ($(element).is('select'))
        {
            select2options.width = $(element).attr('data-width');
            select2options.allowClear = ($(element).attr('data-placeholder'));
            select2options.formatNoMatches = function() { return " + Strings.NoMatchesFound.EncodeJsString() + @"; };
            if (select2options.allowClear) select2options.placeholder = $(element).attr('data-placeholder');
        }

        if ($(element).is('input') && $(element).attr('data-autocomplete'))
        {
            var select2options = {
                allowClear: true,
                placeholder: ' ',
                formatNoMatches: function() { return " + Strings.NoMatchesFound.EncodeJsString() + @"; },
                formatSearching: function() { return " + Strings.Searching.EncodeJsString() + @"; },
                ajax:
                {
                    url: $(element).attr('data-autocomplete'),
                    dataType: 'json',
                    width: 'copy',
                    data: function (term, page) { return { Term: term, Page: page } },
                    results: function(data, page) { return { results: data['results'], more: data['more'] } }
                }};
            select2options.width = $(element).attr('data-width');
        }
        $(element).select2(select2options);

        ko.utils.registerEventHandler(element, 'change', function ()
        {
            var observable = valueAccessor();
            var data = $(element).select2('data');
            if (data != null)
            {
                data = jQuery.extend(true, {}, data);
                delete data.element;
                delete data.disabled;
                delete data.locked;
            }
            observable(data);
        });

        ko.utils.domNodeDisposal.addDisposeCallback(element, function() {
            $(element).select2('destroy');
        });
    },
    update: function(element, valueAccessor) {
        var data = ko.utils.unwrapObservable(valueAccessor());
        if ($(element).is('input'))
        {
            $(element).select2('data', data);
        }
        if ($(element).is('select'))
        {
            if (data == null) $(element).select2('val', '');
            else $(element).select2('val', data.id);
        }
    }
};");
                    // select2value stores only the selected value string; update turns null or
                    // undefined into '' before setting it.
                    Write(@"
ko.bindingHandlers.select2value = {
    init: function(element, valueAccessor, allBindingsAccessor) {

        var select2options = {};
        if ($(element).is('select'))
        {
            select2options.width = $(element).attr('data-width');
            select2options.allowClear = ($(element).attr('data-placeholder'));
            select2options.formatNoMatches = function() { return " + Strings.NoMatchesFound.EncodeJsString() + @"; };
            if (select2options.allowClear) select2options.placeholder = $(element).attr('data-placeholder');
        }

        $(element).select2(select2options);

        ko.utils.registerEventHandler(element, 'change', function ()
        {
            var observable = valueAccessor();
            var value = $(element).select2('val');
            observable(value);
        });

        ko.utils.domNodeDisposal.addDisposeCallback(element, function() {
            $(element).select2('destroy');
        });
    },
    update: function(element, valueAccessor) {
        var value = ko.utils.unwrapObservable(valueAccessor());
        $(element).select2('val', (value || '').toString());
    }
};");
                    // Reading the observable inside update subscribes to it, so each change
                    // retriggers the autosize resize.
                    Write(@"ko.bindingHandlers.autosize = {
                            update: function (element, valueAccessor) {
                                ko.utils.unwrapObservable(valueAccessor());
                                $(element).trigger('autosize.resize');
                            }
                        };");
                    // Init sets visibility without animation; later changes slide the element down
                    // or up.
                    Write(@"
ko.bindingHandlers.fadeVisible = {
    init: function(element, valueAccessor) {
        var value = valueAccessor();
        $(element).toggle(ko.unwrap(value));
    },
    update: function(element, valueAccessor) {
        var value = valueAccessor();
        ko.unwrap(value) ? $(element).slideDown() : $(element).slideUp();
    }
};");
                    // The remote URL is the bound value with '&query=%QUERY' appended, so the
                    // bound URL must already contain a query string. When a value binding exists,
                    // choosing a suggestion writes datum.value into it.
                    Write(@"
ko.bindingHandlers.typeahead = {
    init: function(element, valueAccessor, allBindingsAccessor) {
        var value = valueAccessor();
        var allBindings = allBindingsAccessor();
        $(element).typeahead({
            remote: {
                url: ko.unwrap(value)+'&query=%QUERY'
            }
        });
        if (allBindings.value)
        {
            $(element).on('typeahead:selected', function (object, datum) {
                allBindings.value(datum.value);
            });
        }
    }
};");

                    var dateFormat = "";
                    // Keeps only the d, m and y characters of the lowercased short date pattern
                    // and groups them, so order follows their first appearance.
                    var groups = from x in Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLowerInvariant() where x == 'd' || x == 'm' || x == 'y' group x by x;
                    // Unless exactly three distinct letters are present, the picker falls back to
                    // "yyyy-mm-dd".
                    if (groups.Count() != 3)
                    {
                        dateFormat = "yyyy-mm-dd";
                    }
                    else
                    {
                        var items = new List<string>();
                        foreach (var group in groups)
                        {
                            if (group.Key == 'y') items.Add("yyyy");
                            else if (group.Key == 'm') items.Add("mm");
                            else if (group.Key == 'd') items.Add("dd");
                        }
                        // Joins the parts with the culture's date separator. For example
                        // "dd/MM/yyyy" yields "dd/mm/yyyy", and "M/d/yyyy" yields "mm/dd/yyyy".
                        dateFormat = String.Join(Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator, items.ToArray());
                    }

                    // The bound value is an object with Year, Month and Day observables. The
                    // picker is preset only when all three hold numbers. Months are shifted by one
                    // because JavaScript months start at 0, and clearing the date sets all three
                    // to null.
                    Write(@"
ko.bindingHandlers.datePicker = {
    init: function(element, valueAccessor, allBindingsAccessor) {
        var value = valueAccessor();
        $(element).datepicker({ todayBtn: 'linked', todayHighlight: true, autoclose: true, format: '" + dateFormat + @"' });
        if (typeof(value.Year()) === 'number' && typeof(value.Month()) === 'number' && typeof(value.Day()) === 'number')
        {
            var date = new Date();
            date.setFullYear(value.Year());
            date.setMonth(value.Month()-1);
            date.setDate(value.Day());
            $(element).datepicker('update', date);
        }
        $(element).datepicker().on('changeDate', function(e){
            value.Day(e.date.getDate());
            value.Month(e.date.getMonth()+1);
            value.Year(e.date.getFullYear());
        });
        $(element).datepicker().on('clearDate', function(e){
            value.Day(null);
            value.Month(null);
            value.Year(null);
        });
    }
};");
                }

                using (Script())
                {
                    // Runs on DOM ready, after all handler scripts above have registered, then
                    // triggers an initial resize of autosize textareas.
                    Write(@"
$(function(){

ko.applyBindings(viewModel);

$('.ajax-typeahead').on('typeahead:selected', function (object, datum) {
    console.log(datum.value);
});

$('.tt-query').css('background-color','#fff');

    $('span[title]').tooltip();
    $('textarea.autosize').trigger('autosize.resize');
});
");
                }

                using (Script())
                {
                    // Defined only if absent, getDecimals counts decimal places after rounding to
                    // 10 significant digits and corrects for any exponent. For example 1.5e-7
                    // gives 1 - (-7) = 8, and 0.1 + 0.2 gives 1.
                    Write(@"if (!Number.prototype.getDecimals) {
    Number.prototype.getDecimals = function() {
        var num = parseFloat(this.toPrecision(10)),
            match = ('' + num).match(/(?:\.(\d+))?(?:[eE]([+-]?\d+))?$/);
        if (!match)
            return 0;
        return Math.max(0, (match[1] ? match[1].length : 0) - (match[2] ? +match[2] : 0));
    }
}");
                }
            }
        }

        /// <summary>
        /// Hook for subclass-specific fields inside the panel body; the default renders nothing.
        /// </summary>
        protected virtual void InnerGet() { }
        /// <summary>
        /// Receives the parsed form; the default does nothing.
        /// </summary>
        protected virtual void Post(T form) { }

        public sealed override void Post()
        {
            // Builds a new T from the posted form through HttpFramework.Serialization.Parse before
            // handing it to the hook.
            var o = HttpFramework.Serialization.Parse<T>(Request.Form);
            Post(o);
        }

        /// <summary>
        /// Emits one hidden input per public instance field of t whose type is handled here; fields
        /// of any other type emit nothing. The name is set through Knockout's attr binding as
        /// prefix plus field name, and the value comes from the matching observable.
        /// </summary>
        void DisplayHiddenFields(Type t, string prefix)
        {
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public).ToArray())
            {
                if (field.FieldType == typeof(string))
                {
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name);
                }
                else if (field.FieldType == typeof(Guid) || field.FieldType == typeof(Guid?))
                {
                    // Guid fields hold an object in the view model, so the posted value is its id,
                    // or '' when it is null.
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: (" + field.Name + "() == null ? '' : " + field.Name + "().id)");
                }
                else if (field.FieldType == typeof(DateTime) || field.FieldType == typeof(DateTime?))
                {
                    // Posts the date as Year-Month-Day built from the three observables, with the
                    // month already 1-based.
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: (" + field.Name + ".Year()+'-'+" + field.Name + ".Month()+'-'+" + field.Name + ".Day())");
                }
                else if (field.FieldType == typeof(int) || field.FieldType == typeof(int?))
                {
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name);
                }
                else if (field.FieldType == typeof(long) || field.FieldType == typeof(long?))
                {
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name);
                }
                else if (field.FieldType == typeof(decimal) || field.FieldType == typeof(decimal?))
                {
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name);
                }
                else if (field.FieldType == typeof(bool) || field.FieldType == typeof(bool?))
                {
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name);
                }
                else if (field.FieldType.IsEnum || field.FieldType.IsNullableEnum())
                {
                    InputHidden(dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name);
                }
                else if (field.FieldType.IsArray)
                {
                    // Posts the array length, then repeats the hidden fields once per element. The
                    // nested prefix "Lines['+$index()+']." sits inside the quoted name, so for the
                    // first row JavaScript concatenation yields "Lines[0].Amount".
                    InputHidden(name: prefix + field.Name, dataBindValue: "attr: { name: '" + prefix + field.Name + "' }, value: " + field.Name + "().length");
                    var elementType = field.FieldType.GetElementType();
                    using (Div(dataBindValue: "foreach: " + field.Name))
                    {
                        DisplayHiddenFields(elementType, prefix + field.Name + "['+$index()+'].");
                    }
                }
            }
        }
    }
}
