/*
 * Renders a page of several titled panels laid out in two columns. A subclass supplies the page
 * title and an array of DataTable descriptions. Get wraps everything in the page template and
 * draws a title bar. It then renders each description through one shared lambda, putting the first
 * half of the tables (rounded up) in the left cell and the rest in the right cell. The nested
 * classes and enums are plain data holders that describe each panel, its buttons, columns, rows
 * and cells.
 */
using HttpFramework;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    abstract class Tables : HtmlResource
    {
        /// <summary>
        /// The title is read twice: once for the template and once for the header bar.
        /// </summary>
        protected abstract string GetTitle();

        /// <summary>
        /// A DataTable whose Rows is null is drawn as an "empty" placeholder instead of a table. An
        /// empty, non-null array draws a table with headers but no rows.
        /// </summary>
        protected abstract DataTable[] GetDataTables();

        public override void Get()
        {
            using (new Template(this, GetTitle()))
            {
                using (Div(null, null, "border-radius: 3px; border: 1px solid #ddd;"))
                {
                    using (Div(null, null, "padding: 10px 15px; background-color: #F5F5F5; color: #CCCCCC; box-shadow: 1px 1px 0 #FFFFFF inset; font-size: 14px; font-weight: bold; line-height: 28px; text-shadow: 1px 1px 0 #FFFFFF"))
                    {
                        Write(GetTitle());
                    }
                }

                // The lambda is defined once so the left and right cells render panels in exactly
                // the same way.
                Action<DataTable> action = x =>
                    {
                        using (Div(null, "panel panel-default"))
                        {
                            using (Div(null, "panel-heading"))
                            {
                                using (Span(null, "header"))
                                {
                                    Write(x.Title);
                                }

                                // Buttons is enumerated without a null check, so every DataTable
                                // needs an array here, even an empty one.
                                foreach (var button in x.Buttons)
                                {
                                    using (A(href: button.HttpHandler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                                    {
                                        Write(button.Name);
                                    }
                                }
                            }

                            if (x.Rows != null)
                            {
                                using (Table(null, "table table-striped"))
                                {
                                    using (THead())
                                    {
                                        using (Tr())
                                        {
                                            // This header cell sits above the per-row edit
                                            // buttons, so the header row has one more cell than
                                            // Columns.
                                            using (Th(null, null, "text-align: center"))
                                            {
                                                Img("resources/webalys/_16px/edition-35.png", null);
                                            }

                                            foreach (var column in x.Columns)
                                            {
                                                // The style comes from Size and ColumnAlign only.
                                                // For example, Size 80 with Center gives "width:
                                                // 80px; text-align: center; ". Right adds no
                                                // text-align, so the default alignment applies.
                                                var style = "";

                                                if (column.Size != null)
                                                {
                                                    style += "width: " + column.Size.Value + "px; ";
                                                }

                                                if (column.ColumnAlign == TextAlign.Center)
                                                {
                                                    style += "text-align: center; ";
                                                }

                                                if (column.ColumnAlign == TextAlign.Left)
                                                {
                                                    style += "text-align: left; ";
                                                }

                                                using (Th(null, null, style))
                                                {
                                                    Write(column.Name);
                                                }
                                            }
                                        }
                                    }

                                    foreach (var row in x.Rows)
                                    {
                                        using (Tr())
                                        {
                                            // A 1px width with nowrap shrinks the cell to the
                                            // width of its button. When the row has no Edit
                                            // handler, the cell is left empty.
                                            using (Td(null, null, "width: 1px; text-align: center; white-space: nowrap"))
                                            {
                                                if (row.Edit != null)
                                                {
                                                    using (A(row.Edit.ToUrl(), null, "btn-xs btn-default btn"))
                                                    {
                                                        Write(Strings.Edit);
                                                    }
                                                }
                                            }

                                            // The loop is driven by the columns, not the cells. A
                                            // row with fewer cells than columns gets empty cells,
                                            // which keeps the grid aligned. Cells beyond the last
                                            // column are never drawn.
                                            for (int i = 0; i < x.Columns.Length; i++)
                                            {
                                                var column = x.Columns[i];
                                                var style = "";

                                                if (column.Size != null)
                                                {
                                                    style += "width: " + column.Size.Value + "px; ";
                                                }

                                                if (column.ColumnAlign == TextAlign.Center)
                                                {
                                                    style += "text-align: center; ";
                                                }

                                                if (column.ColumnAlign == TextAlign.Left)
                                                {
                                                    style += "text-align: left; ";
                                                }

                                                using (Td(null, null, style))
                                                {
                                                    if (row.Cells.Length > i)
                                                        Write(row.Cells[i].Text);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                using (Div(null, "well", "text-align: center; padding: 50px"))
                                {
                                    using (Span(null, null, "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff"))
                                    {
                                        Write(Strings.Empty);
                                    }
                                }
                            }
                        }
                    };

                var tables = GetDataTables();

                using (Table(style: "width: 100%; margin-top: 20px"))
                {
                    using (Tr())
                    {
                        // mid is the rounded-up half of the count. With 5 tables the remainder is
                        // 1 and mid becomes 3, so the left cell gets 3 and the right gets 2. With
                        // 0 tables both cells stay empty.
                        Math.DivRem(tables.Length, 2, out int rem);

                        var mid = tables.Length / 2;
                        if (rem != 0)
                            mid++;

                        using (Td(null, null, "width: 50%; vertical-align: top; padding: 0px; padding-right: 10px"))
                        {
                            foreach (var table in tables.Take(mid))
                            {
                                action(table);
                            }
                        }

                        using (Td(null, null, "width: 50%; vertical-align: top; padding: 0px; padding-left: 10px"))
                        {
                            foreach (var table in tables.Skip(mid))
                            {
                                action(table);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One panel: its heading, title buttons, column definitions and rows. A null Rows selects
        /// the placeholder.
        /// </summary>
        public sealed class DataTable
        {
            public string Title;
            public Column[] Columns;
            public Row[] Rows;
            public TitleButton[] Buttons;
            public TableAlign Align;
        }

        public sealed class TitleButton
        {
            public HttpHandler HttpHandler;
            public string Name;
        }

        /// <summary>
        /// Size is a width in pixels, and null leaves the width to the browser. ColumnAlign is
        /// applied to both the header and the body cells.
        /// </summary>
        public sealed class Column
        {
            public string Name;
            public int? Size;
            public bool IsBold;
            public bool IsOptional;
            public TextAlign ColumnAlign;
            public TextAlign TextAlign;
        }

        /// <summary>
        /// Edit, when set, produces the Edit button in the first cell of the row.
        /// </summary>
        public sealed class Row
        {
            public HttpHandler Edit;
            public HttpHandler View;
            public Cell[] Cells;
        }

        /// <summary>
        /// Text is the value written into the cell at the same position as its column.
        /// </summary>
        public sealed class Cell
        {
            public HttpHandler HttpHandler;
            public string Text;
        }

        public enum TableAlign
        {
            Left,
            Right
        }

        public enum TextAlign
        {
            Center,
            Left,
            Right
        }
    }
}
