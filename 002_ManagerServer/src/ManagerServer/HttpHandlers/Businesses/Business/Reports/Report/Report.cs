/*
 * Lays out a report from the view model its subclass supplies. Get calls GetViewModel once, then
 * writes the buttons, the centered title block and the table. Rows go through the recursive
 * WriteRow, and a grand total row appears when any column asks for one. Totals come from the
 * recursive Total, which subtracts groups marked IsLess. Every number goes through Format, which
 * applies rounding, the dash for zero and the column's number style.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using ManagerServer.Extensions;

    // A report page: its view model laid out as a table of named rows (in groups, with totals) and number columns.
    abstract class Report : HtmlResource
    {
        public abstract string Name { get; }

        /// <summary>
        /// The null default hides the Back button; a subclass overrides this to link to the page
        /// the report came from.
        /// </summary>
        public virtual HttpHandler ParentHandler
        {
            get { return null; }
        }

        /// <summary>
        /// The null default hides the Edit button in the same way.
        /// </summary>
        public virtual HttpHandler EditHandler
        {
            get { return null; }
        }

        public abstract ViewModel GetViewModel();

        public override void Get()
        {
            var viewModel = GetViewModel();
            using (new Template(this, Name))
            {
                using (Div(@class: "print-display-none", style: "margin-bottom: 20px"))
                {
                    if (ParentHandler != null)
                        using (A(ParentHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                            Write(Strings.Back);
                    if (EditHandler != null)
                        using (A(EditHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                            Write(Strings.Edit);
                    using (A("javascript:window.print();", @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                        Write(Strings.Print);
                }

                using (Div(style: "text-align: center; margin-bottom: 20px"))
                {
                    using (Div(style: "font-size: 18px; font-weight: bold"))
                        Write(viewModel.Title ?? Name);
                    using (Div(style: "font-weight: bold"))
                        Write(this.GetBusinessName());
                    if (viewModel.Subtitle != null)
                        using (Div())
                            Write(viewModel.Subtitle);
                }

                using (Table(@class: "table", style: "width: 100%"))
                {
                    using (Tr())
                    {
                        // An empty header cell sits above the row names, so each column header
                        // lines up with its numbers.
                        using (Th())
                        {
                        }
                        foreach (var column in viewModel.Columns)
                            using (Th(style: "text-align: right; white-space: nowrap"))
                                Write(column.Name);
                    }

                    foreach (var row in viewModel.Rows)
                        WriteRow(viewModel, row, 0);

                    // The grand total sums only the top-level rows, with IsLess groups negated.
                    // For example, an income group of 1000 and an IsLess expenses group of 300
                    // give 700.
                    if (viewModel.Columns.Any(x => x.Total))
                        using (Tr())
                        {
                            using (Td(style: "font-weight: bold"))
                                Write(Strings.Total);
                            // Columns without Total still get an empty bordered cell, so the row
                            // stays aligned.
                            for (var i = 0; i < viewModel.Columns.Count; i++)
                                using (Td(style: "text-align: right; font-weight: bold; border-top: 2px solid #333"))
                                    if (viewModel.Columns[i].Total)
                                        Write(Format(viewModel, viewModel.Columns[i], viewModel.Rows.Sum(x => Total(x, i) * (x is GroupRow && ((GroupRow)x).IsLess ? -1 : 1))));
                        }
                }

                if (!string.IsNullOrWhiteSpace(viewModel.Footer))
                    using (Div(style: "margin-top: 20px"))
                        Write(viewModel.Footer);
            }
        }

        void WriteRow(ViewModel viewModel, Row row, int level)
        {
            // Each nesting level indents a further 20px: level 0 is 8px and level 2 is 48px.
            var padding = "padding-left: " + (8 + level * 20) + "px; ";
            var group = row as GroupRow;
            if (group == null)
            {
                var emphasis = row.Emphasis ? "font-weight: bold; border-top: 2px solid #333; " : "";
                using (Tr())
                {
                    using (Td(style: padding + emphasis))
                        Write(row.Name);
                    for (var i = 0; i < viewModel.Columns.Count; i++)
                        using (Td(style: "text-align: right; " + emphasis + (viewModel.Columns[i].IsBold ? "font-weight: bold; " : "")))
                            if (i < row.Cells.Count && row.Cells[i].Value.HasValue)
                            {
                                var text = Format(viewModel, viewModel.Columns[i], row.Cells[i].Value.Value);
                                if (row.Cells[i].HttpHandler != null)
                                    using (A(row.Cells[i].HttpHandler.ToUrl()))
                                        Write(text);
                                else
                                    Write(text);
                            }
                }
                return;
            }

            using (Tr())
            using (Td(style: padding + "font-weight: bold", colspan: viewModel.Columns.Count + 1))
                Write(group.Name);
            foreach (var child in group.Rows)
                WriteRow(viewModel, child, level + 1);
            if (group.Total)
                using (Tr())
                {
                    using (Td(style: padding + "font-weight: bold"))
                        Write(group.TotalLabel ?? Strings.Total + " " + group.Name);
                    for (var i = 0; i < viewModel.Columns.Count; i++)
                        using (Td(style: "text-align: right; font-weight: bold; border-top: 1px solid #333"))
                            if (!viewModel.Columns[i].HideGroupTotal)
                                Write(Format(viewModel, viewModel.Columns[i], Total(group, i)));
                }
        }

        // the value of a row in a column: a group's is the sum of its rows, those of a group marked IsLess taken off
        static decimal Total(Row row, int column)
        {
            var group = row as GroupRow;
            if (group == null)
                return column < row.Cells.Count ? row.Cells[column].Value ?? 0 : 0;
            // A group's own IsLess is not applied here, only by its parent. A group's total row
            // therefore shows its sum unnegated.
            return group.Rows.Sum(x => Total(x, column) * (x is GroupRow && ((GroupRow)x).IsLess ? -1 : 1));
        }

        static string Format(ViewModel viewModel, Column column, decimal value)
        {
            // Rounding happens before the zero test, so 0.4 becomes 0 and can show as "-".
            // Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3.
            if (viewModel.WholeNumbers)
                value = Math.Round(value, MidpointRounding.AwayFromZero);
            // Either the report-wide ShowZeroes or the column's ShowZero keeps 0 as a number.
            if (value == 0 && !viewModel.ShowZeroes && !column.ShowZero)
                return "-";
            switch (column.NumberStyle)
            {
                case NumberStyle.CurrencyParentheses:
                    // Negative values are shown positive inside parentheses, so -1234.5 becomes
                    // the formatted 1234.5 in brackets.
                    return value < 0 ? "(" + (-value).ToCurrencyString(null) + ")" : value.ToCurrencyString(null);
                case NumberStyle.DebitCredit:
                    // The absolute value is formatted and the sign only picks the credit or debit
                    // wording; zero takes the debit form.
                    return string.Format(value < 0 ? Strings.XXX_Cr : Strings.XXX_Dr, Math.Abs(value).ToCurrencyString(null));
                case NumberStyle.Quantity:
                    return value.ToNumberString();
                default:
                    return value.ToCurrencyString(null);
            }
        }
    }
}
