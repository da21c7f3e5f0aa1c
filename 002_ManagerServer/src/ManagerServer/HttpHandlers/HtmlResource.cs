/*
 * Renders the shared HTML building blocks that page handlers derive from: term highlighting, bound
 * date and autocomplete inputs, a notice about rows hidden by a search with an undo link, a pager,
 * and JSON output. Each helper writes markup straight to the response through the inherited Write
 * and element helpers such as Div, Span and A, which are disposed to close their elements. The
 * pager builds its links by adding Skip and Take query parameters to a base URL. JSON output comes
 * from one recursive method that handles null, booleans, strings, arrays and public object
 * properties. Put and Delete are sealed as empty, so no derived page can respond to them.
 */
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Linq;
using System.Reflection;

namespace ManagerServer.HttpHandlers
{
    internal abstract class HtmlResource : HttpHandler
    {
        /// <summary>
        /// Highlights only the first case-insensitive match of term, under current culture rules,
        /// in a yellow span. For example, text "Invoice 12" with term "voice" gives i = 2, so "In"
        /// is written plain, "voice" is highlighted and " 12" follows.
        /// </summary>
        internal void WriteMark(string text, string term)
        {
            // A blank term or blank text, or no match, writes the text unchanged.
            if (string.IsNullOrWhiteSpace(term))
            {
                Write(text);
                return;
            }

            if (string.IsNullOrWhiteSpace(text))
            {
                Write(text);
                return;
            }

            var i = text.IndexOf(term, StringComparison.CurrentCultureIgnoreCase);

            if (i == -1)
            {
                Write(text);
                return;
            }

            Write(text.Substring(0, i));

            using (Span(style: "background-color: yellow; color: #000"))
            {
                Write(text.Substring(i, term.Length));
            }

            Write(text.Substring(i + term.Length));
        }

        internal void InputDate(string dataBindValue = null, string placeholder = null)
        {
            // The caller's binding expression is prefixed with "datePicker: ", so dataBindValue
            // should be only the bound property.
            InputText(@class: "form-control input-sm", placeholder: placeholder, dataBindValue: "datePicker: " + dataBindValue, size: null, style: "width: 100px; margin-bottom: 0px; text-align: center");
        }

        internal void InputItemAutocomplete(string dataBindValue = null, string @class = null, string style = null, string autocomplete = null, string placeholder = null)
        {
            // Renders a hidden input whose binding is prefixed with "select2data: " and passes
            // autocomplete and placeholder as extra attributes.
            InputHidden(@class: @class, dataBindValue: "select2data: " + dataBindValue, style: style, attributes: new Tuple<string, string>[] { new Tuple<string, string>("autocomplete", autocomplete), new Tuple<string, string>("placeholder", placeholder) });
        }

        internal void InputStringAutocomplete(string dataBindValue = null, string @class = null, string style = null, string autocomplete = null)
        {
            // The caller's class is put before the Bootstrap classes and trimmed, so a null class
            // yields just "form-control input-sm"; the typeahead source name is quoted inside the
            // binding.
            InputText(@class: (@class + " form-control input-sm").Trim(), dataBindValue: "value: " + dataBindValue + ", typeahead: '" + autocomplete + "'", style: style);
        }

        internal void HiddenRows(string term, int hidden, string undoUrl)
        {
            // The notice appears only when a search term is active and at least one row was hidden
            // by it.
            if (!string.IsNullOrWhiteSpace(term) && hidden > 0)
            {
                using (Div(style: "background-color: #ffffee; padding: 5px 10px; font-size: 11px; border-bottom: 1px solid #ddd"))
                {
                    // The term is HTML-encoded before it goes into the markup; the count is a
                    // number and is inserted bold as is.
                    Write(string.Format(Strings.HiddenRowsCount, "<b>" + hidden + "</b>", "<b>" + System.Net.WebUtility.HtmlEncode(term) + "</b>"));
                    Write(".&nbsp;");

                    using (A(href: undoUrl, style: "font-weight: bold"))
                    {
                        Write(Strings.Undo);
                    }
                }
            }
        }

        /// <summary>
        /// Draws first, previous, "page X of Y", next and last buttons; take must be nonzero, since
        /// it is used as a divisor.
        /// </summary>
        internal void Pagination(int skip, int take, int total, string url, bool footer)
        {
            // Chooses the separator so that Skip and Take can be appended whether or not the URL
            // already has a query string.
            if (url.Contains("?"))
            {
                url += "&";
            }
            else
            {
                url += "?";
            }

            // No pager is drawn when everything fits on one page and we are on the first page.
            if (total > take || skip > 0)
            {
                int y;
                // count is the number of pages rounded up; for total 45 and take 20, DivRem gives
                // 2 with y = 5, so count becomes 3.
                int count = Math.DivRem(total, take, out y);

                if (y > 0)
                {
                    count++;
                }

                // y becomes the size of the last page: for total 40 and take 20, y is 0 and is set
                // to 20, so the last page starts at Skip 20.
                if (y == 0)
                {
                    y = take;
                }

                int page = 1;

                if (skip > 0)
                {
                    // The current page is 1-based; skip 40 with take 20 gives page 3.
                    page = (skip / take) + 1;
                }

                // The footer flag picks the panel-footer class, otherwise an inline-styled panel
                // body.
                using (Div(@class: footer ? "panel-footer" : "panel-body", style: footer ? "text-align: center" : "background-color: #f5f5f5; padding: 10px 15px; box-shadow: inset 0px 1px 0px #fff; text-align: center"))
                {
                    using (Div(@class: "btn-group"))
                    {
                        using (A(href: url + "Skip=0&Take=" + take, @class: "btn btn-default btn-sm" + ((page <= 1) ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                        {
                            Img(src: "resources/webalys/_16px/multimedia-70.png", style: "margin-top: -2px");
                        }

                        // On page 1 this Skip would be negative, but the button is then disabled.
                        using (A(href: url + "Skip=" + ((page - 2) * take) + "&Take=" + take, @class: "btn btn-default btn-sm" + ((page <= 1) ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                        {
                            Img(src: "resources/webalys/_16px/multimedia-71.png", style: "margin-top: -2px");
                        }
                    }

                    using (Span(style: "font-size: 12px; color: #ccc; font-weight: bold; text-shadow: 1px 1px 0 #FFFFFF; margin-left: 10px; margin-right: 10px"))
                    {
                        Write(string.Format(Strings.Page_XXX_of_XXX, page, count));
                    }

                    using (Div(@class: "btn-group"))
                    {
                        using (A(href: url + "Skip=" + (page * take) + "&Take=" + take, @class: "btn btn-default btn-sm" + ((page >= count) ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                        {
                            Img(src: "resources/webalys/_16px/multimedia-74.png", style: "margin-top: -2px");
                        }

                        // Jumps to the start of the last page, total minus its size: 45 - 5 = 40
                        // in the example above.
                        using (A(href: url + "Skip=" + (total - y) + "&Take=" + take, @class: "btn btn-default btn-sm" + ((page >= count) ? " disabled" : ""), style: "font-weight: bold; min-width: 60px"))
                        {
                            Img(src: "resources/webalys/_16px/multimedia-75.png", style: "margin-top: -2px");
                        }
                    }
                }
            }
        }

        internal void WriteJson(object o)
        {
            Write(GetJson(o));
        }

        /// <summary>
        /// Converts values recursively; only arrays, not other collections, become JSON arrays, and
        /// any other non-null, non-bool, non-string value is written as an object of its public
        /// properties.
        /// </summary>
        private string GetJson(object o)
        {
            if (o == null)
            {
                return "null";
            }
            else if (o is bool && ((bool)o) == true)
            {
                return "true";
            }
            else if (o is bool && ((bool)o) == false)
            {
                return "false";
            }
            else if (o is string)
            {
                return ((string)o).EncodeJsString();
            }
            else if (o is Array)
            {
                return "[ " + string.Join(", ", ((Array)o).OfType<object>().Select(x => GetJson(x)).ToArray()) + " ]";
            }
            else
            {
                return "{ " + string.Join(", ", o.GetType().GetProperties().Select(x => "\"" + x.Name + "\": " + GetJson(x.GetValue(o, null))).ToArray()) + " }";
            }
        }

        /// <summary>
        /// Sealed and empty, so Put and Delete on any HTML resource do nothing and cannot be
        /// overridden further.
        /// </summary>
        public sealed override void Put()
        {
        }

        public sealed override void Delete()
        {
        }
    }
}
