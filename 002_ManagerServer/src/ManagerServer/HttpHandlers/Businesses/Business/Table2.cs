/*
 * Renders a list page in one pass. Subclasses supply the title, columns, rows and buttons. Get
 * fetches them once, filters rows by Term, sorts by the SortBy column, and hides optional columns
 * left empty. It then writes the panel, sortable headers, rows, totals row and footer. Cell values
 * are plain objects: Text turns them into display text, Compare orders them and Sum totals them. A
 * cell can therefore hold a number, date, flag, currency amount, label or button. Table2Url
 * rebuilds this page's address to change the sort or drop the search.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using ManagerServer.Extensions;

    // A list page of a business: its title and buttons, a search box, a table of rows with their Edit and View
    // buttons, the sums of summed columns, and for a list of one type of object export, batch update and batch delete.
    abstract class Table2 : HtmlResource
    {
        // search: rows holding this text
        public string Term;

        // the index of the column the rows are sorted by
        public int? SortBy;

        /// <summary>
        /// Called twice per render: once for the template title and once for the panel heading.
        /// </summary>
        protected abstract string GetTitle();

        protected virtual Column[] GetColumns()
        {
            return new Column[0];
        }

        protected virtual Row[] GetRows()
        {
            return new Row[0];
        }

        protected virtual TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[0];
        }

        protected virtual TitleButton[] GetSecondaryButtons()
        {
            return new TitleButton[0];
        }

        protected virtual TitleButton[] GetFooterButtons()
        {
            return new TitleButton[0];
        }

        /// <summary>
        /// A non-null type turns on batch update and delete for users with full access.
        /// </summary>
        protected virtual Type GetExportableType()
        {
            return null;
        }

        /// <summary>
        /// Returning false only hides the search box; a Term already in the address still filters
        /// rows.
        /// </summary>
        protected virtual bool Searchable()
        {
            return true;
        }

        /// <summary>
        /// Runs inside the template before columns and rows are fetched, so a subclass can set up
        /// state or write content above the panel.
        /// </summary>
        protected virtual void PreGet()
        {
        }

        public override void Get()
        {
            using (new Template(this, GetTitle()))
            {
                PreGet();
                var columns = GetColumns();
                var rows = GetRows();
                // Row count before filtering; subtracting the filtered count gives how many the
                // search hid.
                var all = rows.Length;
                // A row matches when any cell's display text from Text contains the term, ignoring
                // case in the current culture. It therefore matches numbers and dates as
                // formatted, not their raw values.
                if (!string.IsNullOrWhiteSpace(Term))
                    rows = rows.Where(x => x.Cells.Any(y => Text(y.Value).IndexOf(Term, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToArray();
                // A SortBy past the last column is ignored. A row with too few cells sorts by
                // null, whose empty text comes first. OrderBy is stable, so ties keep GetRows
                // order, and there is no descending sort.
                if (SortBy.HasValue && SortBy.Value < columns.Length)
                    rows = rows.OrderBy(x => x.Cells.Length > SortBy.Value ? x.Cells[SortBy.Value].Value : null, Comparer<object>.Create(Compare)).ToArray();
                // A column is shown if it is required, or if at least one remaining row has
                // non-empty text in that cell. This runs after filtering, so a search can hide an
                // optional column.
                var shown = columns.Select((x, i) => !x.IsOptional || rows.Any(y => y.Cells.Length > i && !string.IsNullOrEmpty(Text(y.Cells[i].Value)))).ToArray();
                // The Edit and View columns appear only if some row has that handler; rows without
                // one get an empty cell.
                var edit = rows.Any(x => x.Edit != null);
                var view = rows.Any(x => x.View != null);

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                            Write(GetTitle());

                        Buttons(GetPrimaryButtons(), "btn btn-default btn-sm");

                        // A GET form submits only FileID and Term, so searching drops SortBy and
                        // any other query fields.
                        if (Searchable())
                            using (Form(method: "GET", style: "float: right"))
                            {
                                InputHidden(name: "FileID", value: FileID.ToString());
                                InputText(@class: "form-control input-sm", name: "Term", value: Term, placeholder: Strings.Search, style: "width: 200px; display: inline-block");
                            }

                        var type = GetExportableType();
                        // Batch buttons need both an exportable type and full access for the
                        // current user.
                        if (type != null && this.GetCurrentUserPermissions().AccessType == Manager.Model.AccessType.FullAccess)
                        {
                            var key = Serialization.GetGuidByType(type);
                            Buttons(new[]
                            {
                                new TitleButton { Name = Strings.BatchUpdate, HttpHandler = new BatchUpdate { FileID = FileID, Type = key, Referrer = ToReferrer() } },
                                new TitleButton { Name = Strings.BatchDelete, HttpHandler = new BatchDelete { FileID = FileID, Type = key, Referrer = ToReferrer() } }
                            }, "btn btn-default btn-xs");
                        }

                        Buttons(GetSecondaryButtons(), "btn btn-default btn-xs");
                    }

                    // Passes the term, the number of rows it removed, and a link to this page
                    // without Term.
                    HiddenRows(Term, all - rows.Length, new Table2Url(this).Without("Term"));

                    using (Table(@class: "table table-striped", style: "margin-bottom: 0px"))
                    {
                        using (THead())
                        using (Tr())
                        {
                            if (edit)
                                using (Th(style: "width: 1px"))
                                    Img("resources/webalys/_16px/edition-35.png");
                            if (view)
                                using (Th(style: "width: 1px"))
                                    Img("resources/webalys/_16px/edition-29.png");
                            // Each header links to the current address with SortBy set to that
                            // column's index, keeping Term and the other fields.
                            for (var i = 0; i < columns.Length; i++)
                                if (shown[i])
                                    using (Th(style: Align(columns[i]) + "white-space: nowrap"))
                                    using (A(new Table2Url(this).With("SortBy", i.ToString()), style: "color: inherit"))
                                        Write(columns[i].Name);
                        }

                        foreach (var row in rows)
                            using (Tr(id: row.ID, style: row.Inactive ? "color: #999" : null))
                            {
                                if (edit)
                                    using (Td(style: "width: 1px"))
                                        if (row.Edit != null)
                                            using (A(row.Edit.ToUrl(), @class: "btn-xs btn-default btn"))
                                                Write(Strings.Edit);
                                if (view)
                                    using (Td(style: "width: 1px"))
                                        if (row.View != null)
                                            using (A(row.View.ToUrl(), @class: "btn-xs btn-default btn"))
                                                Write(Strings.View);
                                for (var i = 0; i < columns.Length; i++)
                                    if (shown[i])
                                        using (Td(style: Align(columns[i]) + (columns[i].IsBold ? "font-weight: bold; " : "") + (i < row.Cells.Length && row.Cells[i].IsFlagged ? "color: red; " : "")))
                                            if (i < row.Cells.Length)
                                                WriteCell(row.Cells[i]);
                            }

                        // The totals row appears only if some column sets Sum; the blank cells
                        // keep it aligned under the Edit and View columns.
                        if (columns.Any(x => x.Sum))
                            using (Tr())
                            {
                                if (edit)
                                    using (Td()) { }
                                if (view)
                                    using (Td()) { }
                                for (var i = 0; i < columns.Length; i++)
                                    if (shown[i])
                                        using (Td(style: Align(columns[i]) + "font-weight: bold; border-top: 2px solid #ddd"))
                                            if (columns[i].Sum)
                                                WriteCell(new Cell { Value = Sum(rows.Where(x => i < x.Cells.Length).Select(x => x.Cells[i].Value)), HttpHandler = columns[i].SumHttpHandler });
                            }
                    }

                    // Checks the filtered rows, so a search with no matches also shows the empty
                    // message.
                    if (rows.Length == 0)
                        using (Div(@class: "panel-body", style: "text-align: center; padding: 30px; color: #ccc; font-size: 18px; font-weight: bold"))
                            Write(Strings.Empty);

                    var footer = GetFooterButtons();
                    if (footer.Length > 0)
                        using (Div(@class: "panel-footer"))
                            Buttons(footer, "btn btn-default btn-sm");
                }

                Script("resources/jquery/jquery-1-8-2-min.js");
                Script("resources/bootstrap/js/bootstrap-min.js");
            }
        }

        // buttons: none where a page returns null
        void Buttons(IEnumerable<TitleButton> buttons, string @class)
        {
            foreach (var button in buttons ?? new TitleButton[0])
                using (A(button.HttpHandler.ToUrl(), @class: @class, style: "font-weight: bold; margin-left: 10px"))
                    Write(button.Name);
        }

        void WriteCell(Cell cell)
        {
            if (cell.HttpHandler != null)
                using (A(cell.HttpHandler.ToUrl()))
                    WriteValue(cell.Value);
            else
                WriteValue(cell.Value);
        }

        void WriteValue(object value)
        {
            // Labels and small buttons become markup, and strings go to WriteMark with the search
            // term. Every other value is written as its Text.
            if (value is SpanLabel)
                using (Span(@class: "label label-" + ((SpanLabel)value).Style.ToString().ToLowerInvariant()))
                    Write(((SpanLabel)value).Text);
            else if (value is SmallButton)
                using (A(((SmallButton)value).HttpHandler.ToUrl(), @class: "btn btn-default btn-xs"))
                    Write(((SmallButton)value).Text);
            else if (value is string)
                WriteMark((string)value, Term);
            else
                Write(Text(value));
        }

        /// <summary>
        /// Formats a value for display, search, text sorting and the optional-column test. Null and
        /// a false bool both give empty text, so a column of false flags counts as empty.
        /// </summary>
        static string Text(object value)
        {
            if (value == null)
                return "";
            if (value is DateTime)
                return ((DateTime)value).ToLocalShortDisplayString();
            if (value is decimal)
                return ((decimal)value).ToNumberString();
            if (value is int)
                return ((int)value).ToLocalString();
            if (value is bool)
                return (bool)value ? "&#10003;" : "";
            if (value is CurrencyAmount)
                return ((CurrencyAmount)value).Amount.ToCurrencyString(((CurrencyAmount)value).Currency);
            // An array, which Sum returns for mixed currencies, is written as one formatted amount
            // per line.
            if (value is CurrencyAmount[])
                return string.Join("<br />", ((CurrencyAmount[])value).Select(Text));
            if (value is SpanLabel)
                return ((SpanLabel)value).Text;
            if (value is SmallButton)
                return ((SmallButton)value).Text;
            return value.ToString();
        }

        /// <summary>
        /// Currency amounts compare by Amount alone, ignoring currency. Two values of the same
        /// comparable type compare natively, so decimals 9 and 10 order 9 first. Anything else,
        /// including null or mixed types, compares by display text ignoring case.
        /// </summary>
        static int Compare(object x, object y)
        {
            if (x is CurrencyAmount)
                x = ((CurrencyAmount)x).Amount;
            if (y is CurrencyAmount)
                y = ((CurrencyAmount)y).Amount;
            if (x is IComparable && y != null && x.GetType() == y.GetType())
                return ((IComparable)x).CompareTo(y);
            return string.Compare(Text(x), Text(y), StringComparison.CurrentCultureIgnoreCase);
        }

        static object Sum(IEnumerable<object> values)
        {
            // one total a currency: amounts of different currencies are never added
            var amounts = values.OfType<CurrencyAmount>().GroupBy(x => x.Currency).Select(x => new CurrencyAmount(x.Sum(y => y.Amount), x.Key)).ToArray();
            // A single currency gives one CurrencyAmount, several give an array; values that are
            // not currency amounts are then left out.
            if (amounts.Length > 0)
                return amounts.Length == 1 ? (object)amounts[0] : amounts;
            // Otherwise ints and decimals are added as decimal and any other value counts as zero:
            // 2 and 1.5m give 3.5. An int column's total therefore comes back decimal and is
            // formatted by ToNumberString.
            return values.Select(x => x is int ? (int)x : x is decimal ? (decimal)x : 0m).Sum();
        }

        static string Align(Column column)
        {
            // Unwraps a nullable type such as int? to int; a missing Type counts as string.
            var type = Nullable.GetUnderlyingType(column.Type ?? typeof(string)) ?? column.Type ?? typeof(string);
            if (type == typeof(decimal) || type == typeof(int) || type == typeof(CurrencyAmount))
                return "text-align: right; ";
            if (type == typeof(DateTime) || type == typeof(bool))
                return "text-align: center; white-space: nowrap; ";
            return "";
        }

        // this page's address with one query field changed or left out
        sealed class Table2Url
        {
            readonly Table2 table;

            public Table2Url(Table2 table)
            {
                this.table = table;
            }

            public string With(string name, string value)
            {
                // Other query fields are kept and escaped, then name=value is appended unescaped.
                var query = table.Request.QueryString.Where(x => x.Key != name).Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value ?? "")).Concat(new[] { name + "=" + value });
                return GetName(table.GetType()) + "?" + string.Join("&", query);
            }

            public string Without(string name)
            {
                return GetName(table.GetType()) + "?" + string.Join("&", table.Request.QueryString.Where(x => x.Key != name).Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value ?? "")));
            }
        }

        /// <summary>
        /// Type only sets alignment. Sum adds a totals cell linked to SumHttpHandler, and
        /// IsOptional lets the column hide when empty.
        /// </summary>
        public sealed class Column
        {
            public string Name;
            public Type Type;
            public bool IsBold;
            public bool IsOptional;
            public bool Sum;
            public HttpHandler SumHttpHandler;
        }

        /// <summary>
        /// Cells match columns by index; ID becomes the row element's id.
        /// </summary>
        public class Row
        {
            public string ID;
            public HttpHandler Edit;
            public HttpHandler View;
            public Cell[] Cells = new Cell[0];
            public bool Inactive;
        }

        /// <summary>
        /// IsFlagged turns the cell red; HttpHandler wraps its value in a link.
        /// </summary>
        public sealed class Cell
        {
            public object Value;
            public bool IsFlagged;
            public HttpHandler HttpHandler;
        }

        public sealed class TitleButton
        {
            public string Name;
            public HttpHandler HttpHandler;
        }

        /// <summary>
        /// Currency may be null; Sum groups by it, so null amounts total together as their own
        /// currency.
        /// </summary>
        public sealed class CurrencyAmount
        {
            public CurrencyAmount(decimal amount, Guid? currency)
            {
                Amount = amount;
                Currency = currency;
            }

            public decimal Amount;
            public Guid? Currency;
        }

        public sealed class SpanLabel
        {
            public string Text;
            public SpanLabelStyle Style;
        }

        /// <summary>
        /// WriteValue lower-cases the name into a label-success, label-warning or label-danger
        /// class.
        /// </summary>
        public enum SpanLabelStyle
        {
            Success,
            Warning,
            Danger
        }

        public sealed class SmallButton
        {
            public string Text;
            public HttpHandler HttpHandler;
        }
    }
}
