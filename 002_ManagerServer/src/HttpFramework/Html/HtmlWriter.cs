/*
 * Turns helper calls into HTML text handed to one abstract Write, so a subclass chooses where the
 * text goes. An Element passes its Write back to the writer that opened it, so helpers called on
 * an open element add to the same output in call order. Attribute values are HTML-encoded, and a
 * null value leaves its attribute out, which lets every optional parameter default to null and
 * vanish from the tag. Text handed straight to Write is not encoded.
 */
namespace HttpFramework.Html
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Text;

    // The HTML helpers of handlers and of the elements they open: a container helper writes its start tag and
    // returns an element whose Dispose writes the end tag; the other helpers write a whole tag.
    // An input without a name is posted under its id.
    // attributes are data attributes: ("toggle", "dropdown") writes data-toggle="dropdown".
    public abstract class HtmlWriter
    {
        /// <summary>
        /// Every helper builds one finished fragment and passes it here in a single call, so the
        /// output is exactly the sequence of calls.
        /// </summary>
        public abstract void Write(string text);

        /// <summary>
        /// Each attribute comes out as a leading space, its name and its quoted, encoded value.
        /// Names sit at even positions of pairs with their values right after, so pairs must come
        /// in twos. A null value drops that attribute, which is why Flag, OnOff and Number answer
        /// null for off or absent. The extra tuples follow as data- attributes, skipping null
        /// tuples and null values. For example, (null, "id", "a&amp;b", "class", null) gives '
        /// id="a&amp;amp;b"'.
        /// </summary>
        static string Attributes(Tuple<string, string>[] more, params string[] pairs)
        {
            var html = new StringBuilder();
            for (var i = 0; i < pairs.Length; i += 2)
                if (pairs[i + 1] != null)
                    html.Append(' ').Append(pairs[i]).Append("=\"").Append(WebUtility.HtmlEncode(pairs[i + 1])).Append('"');
            foreach (var attribute in (more ?? new Tuple<string, string>[0]).Where(x => x != null && x.Item2 != null))
                html.Append(" data-").Append(attribute.Item1).Append("=\"").Append(WebUtility.HtmlEncode(attribute.Item2)).Append('"');
            return html.ToString();
        }

        /// <summary>
        /// Boolean attributes repeat their name as their value, as in disabled="disabled", and are
        /// left out entirely when off.
        /// </summary>
        static string Flag(string name, bool on)
        {
            return on ? name : null;
        }

        /// <summary>
        /// Null leaves autocomplete unwritten, so the browser's default holds; true and false
        /// become on and off.
        /// </summary>
        static string OnOff(bool? value)
        {
            return value == null ? null : value.Value ? "on" : "off";
        }

        /// <summary>
        /// Null leaves the attribute out; otherwise the number's text is written, so 3 gives "3".
        /// </summary>
        static string Number(int? value)
        {
            return value == null ? null : value.Value.ToString();
        }

        /// <summary>
        /// Writes the start tag before binding the element to this writer and tag, so its Dispose
        /// can write the matching end tag. Disposing elements in reverse order of opening, as
        /// nested using blocks do, keeps the tags nested correctly.
        /// </summary>
        T Open<T>(T element, string tag, string attributes) where T : Element
        {
            Write("<" + tag + attributes + ">");
            element.Open(this, tag);
            return element;
        }

        /// <summary>
        /// Writes a start tag only, with no end tag, for void elements such as link, img and input.
        /// </summary>
        void Tag(string tag, string attributes)
        {
            Write("<" + tag + attributes + ">");
        }

        /// <summary>
        /// Writes the doctype ahead of the html start tag, so this belongs at the very start of a
        /// page's output.
        /// </summary>
        public Html Html()
        {
            Write("<!DOCTYPE html>");
            return Open(new Html(), "html", "");
        }

        public Head Head()
        {
            return Open(new Head(), "head", "");
        }

        /// <summary>
        /// Takes only a style attribute; a null style writes a bare body tag.
        /// </summary>
        public Body Body(string style = null)
        {
            return Open(new Body(), "body", Attributes(null, "style", style));
        }

        /// <summary>
        /// Encodes the text; a null title gives an empty title element, since the encoded null
        /// joins as nothing.
        /// </summary>
        public void Title(string text)
        {
            Write("<title>" + WebUtility.HtmlEncode(text) + "</title>");
        }

        public void LinkStylesheet(string href)
        {
            Tag("link", Attributes(null, "rel", "stylesheet", "href", href));
        }

        /// <summary>
        /// Script is not a void element, so even an external script gets an explicit end tag; a
        /// null src writes an empty inline script.
        /// </summary>
        public void Script(string src)
        {
            Write("<script" + Attributes(null, "src", src) + "></script>");
        }

        /// <summary>
        /// Text written into the returned element goes out unencoded, as script content must.
        /// </summary>
        public Script Script()
        {
            return Open(new Script(), "script", "");
        }

        public Style Style()
        {
            return Open(new Style(), "style", "");
        }

        /// <summary>
        /// Named attributes come out in the order id, class, style, data-bind, followed by the
        /// extra data- tuples; Span through Li follow the same pattern.
        /// </summary>
        public Div Div(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Div(), "div", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public Span Span(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Span(), "span", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public P P(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new P(), "p", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public Pre Pre(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Pre(), "pre", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public H1 H1(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new H1(), "h1", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public H3 H3(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new H3(), "h3", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public H4 H4(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new H4(), "h4", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public Ul Ul(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Ul(), "ul", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public Li Li(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Li(), "li", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        /// <summary>
        /// forId becomes the for attribute, tying the label to the input with that id.
        /// </summary>
        public Label Label(string id = null, string @class = null, string style = null, string dataBindValue = null, string forId = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Label(), "label", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue, "for", forId));
        }

        public Fieldset Fieldset(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Fieldset(), "fieldset", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        // attributes: "name=value" pairs, written as data-name="value"
        public Button Button(string id = null, string @class = null, string style = null, string dataBindValue = null, string type = null, string onclick = null, string toggle = null, params string[] attributes)
        {
            // Each extra entry is split at its first '=', so any later '=' stays in the value:
            // "target=#a=b" gives data-target="#a=b". An entry with no '=' has no value part and
            // throws.
            var more = attributes.Select(x => x.Split(new[] { '=' }, 2)).Select(x => Tuple.Create(x[0], x[1])).ToArray();
            // Type defaults to button, since a button without a type submits its enclosing form;
            // toggle is written as data-toggle among the named attributes.
            return Open(new Button(), "button", Attributes(more, "id", id, "class", @class, "style", style, "data-bind", dataBindValue, "type", type ?? "button", "onclick", onclick, "data-toggle", toggle));
        }

        public Table Table(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Table(), "table", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public THead THead(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new THead(), "thead", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        /// <summary>
        /// Takes dataBindValue first, unlike its siblings, so a single positional argument sets the
        /// binding rather than the id.
        /// </summary>
        public TBody TBody(string dataBindValue = null, string id = null, string @class = null, string style = null, params Tuple<string, string>[] attributes)
        {
            return Open(new TBody(), "tbody", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        public Tr Tr(string id = null, string @class = null, string style = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Tr(), "tr", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue));
        }

        /// <summary>
        /// Colspan and rowspan pass through Number, so null leaves them out.
        /// </summary>
        public Td Td(string id = null, string @class = null, string style = null, string dataBindValue = null, int? colspan = null, int? rowspan = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Td(), "td", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue, "colspan", Number(colspan), "rowspan", Number(rowspan)));
        }

        public Th Th(string id = null, string @class = null, string style = null, string dataBindValue = null, int? colspan = null, int? rowspan = null, params Tuple<string, string>[] attributes)
        {
            return Open(new Th(), "th", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue, "colspan", Number(colspan), "rowspan", Number(rowspan)));
        }

        /// <summary>
        /// href comes first, so a single positional argument sets the link target.
        /// </summary>
        public A A(string href = null, string id = null, string @class = null, string style = null, string target = null, string dataBindValue = null, string title = null, params Tuple<string, string>[] attributes)
        {
            return Open(new A(), "a", Attributes(attributes, "href", href, "id", id, "class", @class, "style", style, "target", target, "data-bind", dataBindValue, "title", title));
        }

        // A form posts back to its own page unless told otherwise.
        public Form Form(string action = null, string id = null, string method = null, string enctype = null, string @class = null, string target = null, string name = null, string dataBindValue = null, string style = null, bool? autocomplete = null, params Tuple<string, string>[] attributes)
        {
            // Method defaults to POST. A form carrying InputFile fields needs enctype
            // Enctype.MultipartFormData, because only that body type reaches FormParser's
            // multipart branch, which fills Files.
            return Open(new Form(), "form", Attributes(attributes, "autocomplete", OnOff(autocomplete), "action", action, "id", id, "method", method ?? "POST", "enctype", enctype, "class", @class, "target", target, "name", name, "data-bind", dataBindValue, "style", style));
        }

        public Select Select(string id = null, string @class = null, string style = null, string dataBindValue = null, string placeholder = null, string name = null, bool multiple = false, params Tuple<string, string>[] attributes)
        {
            // Name falls back to id; multiple becomes a boolean flag, so the browser posts one
            // value for each selected option.
            return Open(new Select(), "select", Attributes(attributes, "id", id, "class", @class, "style", style, "data-bind", dataBindValue, "placeholder", placeholder, "name", name ?? id, "multiple", Flag("multiple", multiple)));
        }

        /// <summary>
        /// Takes only a label attribute; options written into the group appear under it.
        /// </summary>
        public OptGroup OptGroup(string label = null)
        {
            return Open(new OptGroup(), "optgroup", Attributes(null, "label", label));
        }

        // name is the option's text
        public void Option(string id = null, string @class = null, string style = null, string value = null, bool? selected = null, string name = null, string title = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            // Selected is written only when selected is true, so null and false both omit it; the
            // option text is encoded, and a null name leaves it empty.
            Write("<option" + Attributes(attributes, "id", id, "class", @class, "style", style, "value", value, "selected", Flag("selected", selected == true), "title", title, "data-bind", dataBindValue) + ">" + WebUtility.HtmlEncode(name) + "</option>");
        }

        public void Img(string src = null, string style = null, string @class = null, string id = null, string title = null, string alt = null, string dataBindValue = null, params Tuple<string, string>[] attributes)
        {
            // A void element: attributes only, with src first.
            Tag("img", Attributes(attributes, "src", src, "style", style, "class", @class, "id", id, "title", title, "alt", alt, "data-bind", dataBindValue));
        }

        /// <summary>
        /// The self-closing form of the void line break, written as is.
        /// </summary>
        public void Br()
        {
            Write("<br />");
        }

        public void Hr()
        {
            Write("<hr />");
        }

        public void InputText(string id = null, string @class = null, int? size = null, string style = null, string name = null, string value = null, bool readOnly = false, string placeholder = null, string dataBindValue = null, string title = null, bool disabled = false, int? tabIndex = null, bool required = false, bool autofocus = false, int? maxLength = null, bool? autocomplete = null, params Tuple<string, string>[] attributes)
        {
            // Every attribute is optional, and name falls back to id. For example, InputText(id:
            // "qty", size: 5, required: true) writes <input type="text" id="qty" size="5"
            // name="qty" required="required">.
            Tag("input", Attributes(attributes, "autocomplete", OnOff(autocomplete), "type", "text", "id", id, "class", @class, "size", Number(size), "style", style, "name", name ?? id, "value", value, "readonly", Flag("readonly", readOnly), "placeholder", placeholder, "data-bind", dataBindValue, "title", title, "disabled", Flag("disabled", disabled), "tabindex", Number(tabIndex), "required", Flag("required", required), "autofocus", Flag("autofocus", autofocus), "maxlength", Number(maxLength)));
        }

        public void InputPassword(string id = null, string @class = null, string style = null, string name = null, string placeholder = null, int? tabIndex = null, bool autofocus = false, params Tuple<string, string>[] attributes)
        {
            // There is no value parameter, and extra tuples become data- attributes, so no value
            // is ever written into a password field.
            Tag("input", Attributes(attributes, "type", "password", "id", id, "class", @class, "style", style, "name", name ?? id, "placeholder", placeholder, "tabindex", Number(tabIndex), "autofocus", Flag("autofocus", autofocus)));
        }

        // eValue: a value already HTML-encoded, written as it is
        public void InputHidden(string id, string name, string value, string @class, string dataBindValue, string style, params Tuple<string, string>[] attributes)
        {
            // Forwards with eValue null, so only the encoded value is written.
            InputHidden(id, name, value, @class, dataBindValue, style, null, attributes);
        }

        public void InputHidden(string id = null, string name = null, string value = null, string @class = null, string dataBindValue = null, string style = null, string eValue = null, params Tuple<string, string>[] attributes)
        {
            // eValue is appended raw after the encoded attributes; passing both value and eValue
            // writes two value attributes.
            Tag("input", Attributes(attributes, "type", "hidden", "id", id, "name", name ?? id, "value", value, "class", @class, "data-bind", dataBindValue, "style", style) + (eValue == null ? "" : " value=\"" + eValue + "\""));
        }

        public void InputCheckbox(string id = null, string @class = null, string style = null, string name = null, string value = null, string title = null, bool? @checked = null, string dataBindValue = null, bool disabled = false, params Tuple<string, string>[] attributes)
        {
            // The checked attribute is written only when @checked is true; value sets what is
            // posted when the box is ticked.
            Tag("input", Attributes(attributes, "type", "checkbox", "id", id, "class", @class, "style", style, "name", name ?? id, "value", value, "title", title, "checked", Flag("checked", @checked == true), "data-bind", dataBindValue, "disabled", Flag("disabled", disabled)));
        }

        public void InputSubmit(string id = null, string @class = null, string style = null, string name = null, string dataBindValue = null, string value = null, int? tabIndex = null, string onclick = null, params Tuple<string, string>[] attributes)
        {
            // Name falls back to id, so a clicked submit button posts its value under that name.
            Tag("input", Attributes(attributes, "type", "submit", "id", id, "class", @class, "style", style, "name", name ?? id, "data-bind", dataBindValue, "value", value, "tabindex", Number(tabIndex), "onclick", onclick));
        }

        public void InputButton(string id = null, string @class = null, string style = null, string value = null, string dataBindValue = null, string onclick = null, params Tuple<string, string>[] attributes)
        {
            // There is no name parameter, so this button is never posted with the form.
            Tag("input", Attributes(attributes, "type", "button", "id", id, "class", @class, "style", style, "value", value, "data-bind", dataBindValue, "onclick", onclick));
        }

        public void InputFile(string id = null, string @class = null, string style = null, string name = null, string accept = null, params Tuple<string, string>[] attributes)
        {
            // The upload reaches FormParser as an HttpFile named by name, or by id when name is
            // null.
            Tag("input", Attributes(attributes, "type", "file", "id", id, "class", @class, "style", style, "name", name ?? id, "accept", accept));
        }

        public void Textarea(string id = null, string @class = null, string style = null, string name = null, string placeholder = null, string value = null, string title = null, string dataBindValue = null, bool readOnly = false, bool? spellcheck = null, bool autofocus = false, params Tuple<string, string>[] attributes)
        {
            // The value goes between the tags, encoded, since a textarea has no value attribute;
            // spellcheck is written as true or false, and null leaves it out.
            Write("<textarea" + Attributes(attributes, "id", id, "class", @class, "style", style, "name", name ?? id, "placeholder", placeholder, "title", title, "data-bind", dataBindValue, "readonly", Flag("readonly", readOnly), "spellcheck", spellcheck == null ? null : spellcheck.Value ? "true" : "false", "autofocus", Flag("autofocus", autofocus)) + ">" + WebUtility.HtmlEncode(value) + "</textarea>");
        }
    }
}
