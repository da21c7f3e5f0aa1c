/*
 * Builds the server-rendered editor page for a tax report definition, where a user picks tax
 * codes, names up to three amount columns and writes labelled formula lines. PreGet fills a
 * definition that has no Key with sample tax codes, one unnamed column and a set of VAT lines.
 * InnerGet then writes HTML whose Knockout data-bind attributes tie each table to the client view
 * model's TaxCodes, Columns, Lines and Title. A small script function turns the tax code rows into
 * variables A1, B1, A2, B2 and so on. The preview panel evaluates each item formula against those
 * variables in the browser, so the sample amounts drive a live preview, and row order in the tax
 * code table decides which variables a formula refers to.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using ManagerServer;
using Manager;

namespace ManagerServer.HttpHandlers.Misc
{
    /// <summary>
    /// Overrides the form's caption, its pre-render defaults and its body markup for the
    /// TaxReportDefinition model.
    /// </summary>
    sealed class TaxReportDefinitionForm : Form<TaxReportDefinition>
    {
        /// <summary>
        /// Fixed caption handed to the Form base; unlike the labels below that come from Strings,
        /// it is not localised.
        /// </summary>
        protected override string Text
        {
            get { return "Tax Report Definition"; }
        }

        /// <summary>
        /// Runs on the model before the page renders. Only when Key is null does it overwrite o
        /// with a starter definition; with a key set, o is left exactly as given.
        /// </summary>
        protected override void PreGet(TaxReportDefinition o)
        {
            if (Key == null)
            {
                // A new Random per call; the amounts only act as sample figures for the preview,
                // so each fresh form shows different numbers.
                Random random = new Random();

                o.Title = "VAT Return";

				// Five starter rows whose order fixes the variable names: the first row becomes
				// A1/B1 and the fifth A5/B5, which the formulas below depend on. Random.Next
				// excludes its upper bound, so Next(100,999) yields 100 to 998 and Next(10,99)
				// yields 10 to 98.
				o.TaxCodes = new TaxReportDefinition.TaxCode[]
				{
                    new TaxReportDefinition.TaxCode { Key = TaxCodes.UnitedKingdom_VAT_20, Sales = random.Next(100,999), Purchases = random.Next(100,999) },
                    new TaxReportDefinition.TaxCode { Key = TaxCodes.UnitedKingdom_VAT_05, Sales = random.Next(100,999), Purchases = random.Next(100,9999) },
                    new TaxReportDefinition.TaxCode { Key = TaxCodes.UnitedKingdom_VAT_20_ON_IMPORTS, Sales = random.Next(10,99), Purchases = random.Next(10,99) },
                    new TaxReportDefinition.TaxCode { Key = TaxCodes.UnitedKingdom_VAT_05_ON_IMPORTS, Sales = random.Next(10,99), Purchases = random.Next(10,99) },
                    new TaxReportDefinition.TaxCode { Key = TaxCodes.UnitedKingdom_VAT_Exempt, Sales = random.Next(100,999), Purchases = random.Next(100,999) }
				};

                // One column with no name, so the preview heading for it is blank and only
                // Formula1 is edited until more columns are added.
                o.Columns = new TaxReportDefinition.Column[]
                {
                    new TaxReportDefinition.Column()
                };

				// Starter lines in display order. Group lines carry only a label; item lines carry
				// Formula1 written against the A and B variables. For the first item, with A1 =
				// 240 and A2 = 210, (A1/120*20) gives 40 and (A2/105*5) gives 10, so the preview
				// shows 50.00. The empty Formula1 on the second item leaves that preview cell
				// blank. The sales total multiplies A3 by 5 and A4 by 20, so A3 = 10 adds 50.
				o.Lines = new TaxReportDefinition.Line[]
				{
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Group, Label = "VAT Calculations" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "(A1/120*20)+(A2/105*5)", Label = "VAT due this period on sales and other outputs" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "", Label = "VAT due in this period on acquisitions from other EC Member States" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "(A1/120*20)+(A2/105*5)", Label = "Total VAT due (the sum of boxes 1 and 2)" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "(B1/120*20)+(B2/105*5)+B3+B4-A3-A4", Label = "VAT reclaimed in this period on purchases and other inputs (including acquisitions from EC)" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "(A1/120*20)+(A2/105*5)-((B1/120*20)+(B2/105*5)+B3+B4-A3-A4)", Label = "Net VAT to be paid to Customs (or reclaimed by you)" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Group, Label = "Sales and Purchases Excluding VAT" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "A1+A2+(A3*5)+(A4*20)+A5", Label = "Total value of sales and all other outputs excluding VAT (including supplies to EC)" },
					new TaxReportDefinition.Line { Type = TaxReportDefinition.LineType.Item, Formula1 = "B1+B2+(B3*5)+(B4*20)+B5", Label = "Total value of purchases and all other inputs excluding VAT (including acquisitions from EC)" },
				};
            }
        }

        /// <summary>
        /// Writes the page body. It emits the parser script and the getVariables helper, then the
        /// three editing tables for tax codes, columns and lines, with a preview panel beside the
        /// lines table. Row content is Knockout binding text, so the server renders each template
        /// row once and the browser repeats it per array item.
        /// </summary>
        protected override void InnerGet()
        {
            // Loads the expression parser that supplies Parser.evaluate to the preview. The
            // version of the assembly that contains Template is appended as a query string, so the
            // script URL changes whenever that assembly's version changes.
            Script(string.Format("resources/jsexpressioneval/parser.js?v={0}", (System.Reflection.Assembly.GetAssembly(typeof(Template))).GetName().Version.ToString()));

            // Inline script block; the function it defines is global to the page, which lets the
            // preview bindings call getVariables().
            using (Script())
            {

                // getVariables builds a new object on every call. It maps row i of TaxCodes to
                // A(i+1) for sales and B(i+1) for purchases, so three rows give A1 to A3 and B1 to
                // B3.
                Write("function getVariables() {");
                Write("var variables = {};");

                Write("for (i = 0; i < viewModel.TaxCodes().length; i++)");
                Write("{");

                // The bitwise OR coerces the bound value to a 32-bit integer. An empty field or
                // non-numeric text becomes 0, 12.7 becomes 12, and values past 2147483647 wrap
                // around, so formulas only ever see whole numbers.
                Write("    variables['A'+(i+1).toString()] = viewModel.TaxCodes()[i].Sales() | 0;");
                Write("    variables['B'+(i+1).toString()] = viewModel.TaxCodes()[i].Purchases() | 0;");

                Write("}");

                Write("return variables;");
                Write("}");


            }
            
            // Help text is passed to Write as raw markup; the code and u tags render as tags, just
            // as the &times; entities below render as symbols.
            using (P(@class: "help-block"))
            {
                Write("Select all tax codes which will report is based on. You should also enter random amounts into the empty fields in order to test how your formulas behave with different amounts.");
            }

            using (P(@class: "help-block"))
            {
                Write("Column <code>A</code> represents total sales. Column <code>B</code> represents total purchases.");
            }

            using (P(@class: "help-block"))
            {
                Write("If required tax code is not available, please email to <u>support@vendor.example</u>.");
            }

            // Tax code table. The header leaves the handle, select and row-number columns blank
            // and labels only the two amount columns A and B.
            using (Table(style: "margin-left: -20px"))
            {
                using (THead())
                {
                    using (Tr())
                    {
                        using (Th())
                        {
                        }

                        using (Th())
                        {
                        }

                        using (Th())
                        {
                        }

                        using (Th(style: "text-align: center"))
                        {
                            using (Label())
                            {
                                Write("A");
                            }
                        }

                        using (Th(style: "text-align: center"))
                        {
                            using (Label())
                            {
                                Write("B");
                            }
                        }
                    }
                }

                // The sortable binding repeats the single template row for each TaxCodes entry and
                // lets rows be dragged by the sortableHandle cell. Dragging reorders the array,
                // which renumbers the rows and so changes which A and B variables each code's
                // amounts feed.
                using (TBody(dataBindValue: "sortable: { data: TaxCodes, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                {
                    using (Tr())
                    {
                        using (Td(@class: "sortableHandle", style: "cursor: move"))
                        {
                            Img(src: "resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Lines().length > 1) ? '0.25' : '0' }");
                        }

                        using (Td())
                        {
                            // Select bound through select2data to the row's Key, with a
                            // placeholder attribute taken from Strings.TaxCode. The leading empty
                            // Option means no code is preselected, so the placeholder can show.
                            using (Select(null, null, "width: 300px", "select2data: Key", null, null, false, new[] { new Tuple<string, string>("placeholder", Strings.TaxCode) }))
                            {
                                Option();

                                // Offers every master tax code, sorted by the country's display
                                // name and then by code. The option value is the key's string
                                // form, which the client matches against Key.
                                foreach (var i in Manager.Model.TaxCodes.MasterTaxCodes.OrderBy(x => x.Country.ToDisplayName()).ThenBy(x => x.Code))
                                {
                                    Option(value: i.Key.ToString(), name: string.Format("{0} - {1}", i.Country.ToDisplayName(), i.Code));
                                }
                            }
                        }

                        // Shows the one-based row number, which is the digit used in this row's A
                        // and B variable names.
                        using (Td(style: "font-weight: bold; padding-left: 10px; padding-right: 5px", dataBindValue: "text: ($index()+1)"))
                        {
                        }

                        using (Td())
                        {
                            // Sales feeds this row's A variable; the placeholder shows 0, the same
                            // value getVariables substitutes for an empty field.
                            InputText(@class: "form-control input-sm", style: "width: 120px; text-align: right", placeholder: "0", dataBindValue: "value: Sales");
                        }

                        using (Td())
                        {
                            // Purchases feeds this row's B variable under the same integer
                            // coercion.
                            InputText(@class: "form-control input-sm", style: "width: 120px; text-align: right", placeholder: "0", dataBindValue: "value: Purchases");
                        }

                        using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                        {
                            // The remove link calls $root.RemoveTaxCodes and is hidden while only
                            // one row remains, so it cannot empty the table.
                            using (A(href: "#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveTaxCodes, visible: $root.TaxCodes().length > 1"))
                            {
                                Write("&times;");
                            }
                        }
                    }
                }

                // A separate tbody outside the sortable one, so the add-button row is neither
                // repeated per item nor draggable.
                using (TBody())
                {
                    using (Tr())
                    {
                        using (Td())
                        {
                        }

                        using (Td())
                        {
                            // Click handler AddTaxCodes on the view model; a row that ends up last
                            // takes the next number and therefore the next A and B pair.
                            using (Button(@class: "btn btn-default btn-xs", type: "button", dataBindValue: "click: AddTaxCodes"))
                            {
                                Write(Strings.AddLine);
                            }
                        }
                    }
                }
            }

            Hr();

            using (P(@class: "help-block"))
            {
                // Help text ahead of the columns table; the three-column limit it states is
                // enforced by the add button's visibility binding below.
                Write("You can add up to three columns. By default, report will have single column for amounts. If you wish to show column names on report, enter name of the column otherwise leave empty.");
            }

            // Columns table, repeated per Columns entry like the tax code table. Each column's
            // name heads one formula column in the lines table and in the preview.
            using (Table(style: "margin-left: -20px"))
            {
                using (THead())
                {
                    using (Tr())
                    {
                        using (Th())
                        {
                        }

                        using (Th())
                        {
                            using (Label())
                            {
                                Write("Name");
                            }
                        }
                    }
                }

                using (TBody(dataBindValue: "sortable: { data: Columns, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                {
                    using (Tr())
                    {
                        using (Td(@class: "sortableHandle", style: "cursor: move"))
                        {
                            Img(src: "resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Lines().length > 1) ? '0.25' : '0' }");
                        }

                        using (Td())
                        {
                            // Name is optional; leaving it empty leaves that column's heading
                            // blank in both the editor and the preview.
                            InputText(@class: "form-control input-sm", style: "width: 200px; text-align: right", placeholder: Strings.Optional, dataBindValue: "value: Name");
                        }

                        using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                        {
                            // Remove is hidden at one column, so at least one column, and with it
                            // Formula1, stays in place.
                            using (A(href: "#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveColumns, visible: $root.Columns().length > 1"))
                            {
                                Write("&times;");
                            }
                        }
                    }
                }

                using (TBody())
                {
                    using (Tr())
                    {
                        using (Td())
                        {
                        }

                        using (Td())
                        {
                            // The add button disappears once three columns exist, matching the
                            // three formula fields, Formula1 to Formula3, that each line carries.
                            using (Div(dataBindValue: "visible: (Columns().length < 3)"))
                            {
                                using (Button(@class: "btn btn-default btn-xs", type: "button", dataBindValue: "click: AddColumns"))
                                {
                                    Write(Strings.AddLine);
                                }
                            }
                        }
                    }
                }
            }

            Hr();

            using (P(@class: "help-block"))
            {
                Write("Create groups and items which will be shown on report.");
            }

            using (P(@class: "help-block"))
            {
                Write("A formula is an expression which calculates the value of a cell on report. When entering formulas, use expressions such as <code>A1+B1</code> or <code>(A1/117)*17</code> etc.");
            }

            // Layout table: the left cell holds the title and line editor, the right cell the live
            // preview.
            using (Table())
            {
                using (Tr())
                {
                    using (Td(style: "vertical-align: top; padding: 0px; padding-right: 10px"))
                    {
                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                            {
                                Write(Strings.Title);
                            }

                            // Title is also bound to the preview heading, so typing here updates
                            // that heading immediately.
                            InputText(@class: "form-control input-sm", style: "width: 100%", dataBindValue: "value: Title");
                        }

                        using (Table(style: "margin-left: -20px"))
                        {
                            using (THead())
                            {
                                using (Tr())
                                {
                                    using (Th())
                                    {
                                    }

                                    using (Th(style: "text-align: left"))
                                    {
                                        using (Label())
                                        {
                                            Write(Strings.Type);
                                        }
                                    }

                                    using (Th(style: "text-align: left"))
                                    {
                                        using (Label())
                                        {
                                            Write(Strings.Description);
                                        }
                                    }

                                    // Column headings follow Columns by position. The first reads
                                    // Columns()[0] directly, relying on at least one column
                                    // existing. The second and third check the length before
                                    // indexing and are hidden when their column is absent.
                                    using (Th(style: "text-align: center; width: 120px"))
                                    {
                                        using (Label(dataBindValue: "text: Columns()[0].Name()"))
                                        {
                                        }
                                    }

                                    using (Th(style: "text-align: center; width: 120px", dataBindValue: "visible: Columns().length > 1"))
                                    {
                                        using (Label(dataBindValue: "text: (Columns().length > 1 ? Columns()[1].Name() : '')"))
                                        {
                                        }
                                    }

                                    using (Th(style: "text-align: center; width: 120px", dataBindValue: "visible: Columns().length > 2"))
                                    {
                                        using (Label(dataBindValue: "text: (Columns().length > 2 ? Columns()[2].Name() : '')"))
                                        {
                                        }
                                    }

                                    using (Th())
                                    {
                                    }
                                }
                            }

                            // Lines rows, draggable like the other tables; their array order is
                            // the order the preview renders them in.
                            using (TBody(dataBindValue: "sortable: { data: Lines, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                            {
                                using (Tr())
                                {
                                    using (Td(@class: "sortableHandle", style: "cursor: move"))
                                    {
                                        Img(src: "resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Lines().length > 1) ? '0.25' : '0' }");
                                    }

                                    using (Td(style: "vertical-align: top"))
                                    {
                                        // Type options use the enum member names as values. The
                                        // visibility tests below compare Type() against the same
                                        // names, because concatenating
                                        // TaxReportDefinition.LineType.Group into a string calls
                                        // its ToString.
                                        using (Select(style: "width: 100px", dataBindValue: "select2value: Type"))
                                        {
                                            Option(value: TaxReportDefinition.LineType.Item.ToString(), name: Strings.Item);
                                            Option(value: TaxReportDefinition.LineType.Group.ToString(), name: Strings.Group);
                                        }
                                    }

                                    using (Td(style: "vertical-align: top"))
                                    {
                                        // The autosize class and binding let the label box grow
                                        // with its text.
                                        Textarea(@class: "form-control input-sm autosize", style: "width: 300px; height: 40px; resize:none", dataBindValue: "value: Label, autosize: Label");
                                    }

                                    using (Td(style: "vertical-align: top"))
                                    {
                                        // Item lines get an editable Formula1, while group lines
                                        // see an empty read-only box that keeps the grid's shape.
                                        // Hiding only affects display, so a formula typed before
                                        // switching a line to Group stays in the model.
                                        using (Div(dataBindValue: "visible: (Type() != '" + TaxReportDefinition.LineType.Group + "')"))
                                        {
                                            Textarea(@class: "form-control input-sm autosize", style: "width: 120px; height: 40px; text-align: center; resize:none", placeholder: "Formula", dataBindValue: "value: Formula1, autosize: Formula1");
                                        }
                                        using (Div(dataBindValue: "visible: (Type() == '" + TaxReportDefinition.LineType.Group + "')"))
                                        {
                                            Textarea(@class: "form-control input-sm autosize readonly", style: "width: 120px; height: 40px; text-align: center; resize:none", readOnly: true);
                                        }
                                    }

                                    // The second formula cell shows only while there are at least
                                    // two columns; with fewer, any Formula2 text is kept but not
                                    // shown.
                                    using (Td(style: "vertical-align: top", dataBindValue: "visible: $root.Columns().length > 1"))
                                    {
                                        using (Div(dataBindValue: "visible: (Type() != '" + TaxReportDefinition.LineType.Group + "')"))
                                        {
                                            Textarea(@class: "form-control input-sm autosize", style: "width: 120px; height: 40px; text-align: center; resize:none", placeholder: "Formula", dataBindValue: "value: Formula2, autosize: Formula2");
                                        }
                                        using (Div(dataBindValue: "visible: (Type() == '" + TaxReportDefinition.LineType.Group + "')"))
                                        {
                                            Textarea(@class: "form-control input-sm autosize readonly", style: "width: 120px; height: 40px; text-align: center; resize:none", readOnly: true);
                                        }
                                    }

                                    // Third formula cell, shown only while three columns exist;
                                    // otherwise it behaves like the second.
                                    using (Td(style: "vertical-align: top", dataBindValue: "visible: $root.Columns().length > 2"))
                                    {
                                        using (Div(dataBindValue: "visible: (Type() != '" + TaxReportDefinition.LineType.Group + "')"))
                                        {
                                            Textarea(@class: "form-control input-sm autosize", style: "width: 120px; height: 40px; text-align: center; resize:none", placeholder: "Formula", dataBindValue: "value: Formula3, autosize: Formula3");
                                        }
                                        using (Div(dataBindValue: "visible: (Type() == '" + TaxReportDefinition.LineType.Group + "')"))
                                        {
                                            Textarea(@class: "form-control input-sm autosize readonly", style: "width: 120px; height: 40px; text-align: center; resize:none", readOnly: true);
                                        }
                                    }

                                    using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                                    {
                                        // Remove is hidden at one line, so the editor always keeps
                                        // at least one line.
                                        using (A(href: "#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveLines, visible: $root.Lines().length > 1"))
                                        {
                                            Write("&times;");
                                        }
                                    }
                                }
                            }

                            // Footer row: the add button spans the Type and Description columns,
                            // and the trailing empty cells pad the rest of the row.
                            using (TBody())
                            {
                                using (Tr())
                                {
                                    using (Td())
                                    {
                                    }

                                    using (Td(colspan: 2))
                                    {
                                        using (Button(@class: "btn btn-default btn-xs", type: "button", dataBindValue: "click: AddLines"))
                                        {
                                            Write(Strings.AddLine);
                                        }
                                    }

                                    using (Td())
                                    {
                                    }

                                    using (Td())
                                    {
                                    }

                                    using (Td())
                                    {
                                    }
                                }
                            }
                        }
                    }

                    // Preview panel. The inner min-width keeps the rendered report at least 600px
                    // wide inside the panel.
                    using (Td(style: "vertical-align: top; padding: 0px; padding-left: 10px"))
                    {
                        using (Div(@class: "panel panel-default", style: "min-width: 0px; width: 100%"))
                        {
                            using (Div(@class: "panel-heading"))
                            {
                                using (Span(@class: "header"))
                                {
                                    Write(Strings.Preview);
                                }
                            }

                            using (Div(@class: "panel-body well"))
                            {
                                using (Div(@class: "panel", style: "font-size: 12px; padding: 30px; min-width: 600px"))
                                {
                                    using (Table(@class: "report", style: "width: 100%; border-spacing: 3px; border-collapse: separate"))
                                    {
                                        using (THead())
                                        {
                                            using (Tr())
                                            {
                                                // The title heading spans 4 cells: the label column
                                                // plus up to three amount columns.
                                                using (Th(colspan: 4, style: "padding: 0px"))
                                                {
                                                    using (H3(style: "font-weight: bold; text-align: center; padding-bottom: 20px", dataBindValue: "text: Title"))
                                                    {
                                                    }
                                                }
                                            }
                                            // Amount column headings, repeating the editor's
                                            // guards so a missing second or third column is hidden
                                            // and never indexed.
                                            using (Tr())
                                            {
                                                using (Th())
                                                {
                                                }

                                                using (Th(style: "width: 100px; text-align: right", dataBindValue: "text: Columns()[0].Name()"))
                                                {
                                                }

                                                using (Th(style: "width: 100px; text-align: right", dataBindValue: "visible: Columns().length > 1, text: (Columns().length > 1 ? Columns()[1].Name() : '')"))
                                                {
                                                }

                                                using (Th(style: "width: 100px; text-align: right", dataBindValue: "visible: Columns().length > 2, text: (Columns().length > 2 ? Columns()[2].Name() : '')"))
                                                {
                                                }
                                            }
                                        }

                                        // foreach renders two rows per line and shows exactly one
                                        // of them: the item row when Type is not Group, the group
                                        // row when it is.
                                        using (TBody(dataBindValue: "foreach: Lines"))
                                        {
                                            using (Tr(dataBindValue: "visible: Type() != '" + TaxReportDefinition.LineType.Group + "'"))
                                            {
                                                using (Td(dataBindValue: "text: Label"))
                                                {
                                                }

                                                // Each item cell evaluates its formula with
                                                // Parser.evaluate against a fresh getVariables()
                                                // result and formats it with Globalize as 'n2',
                                                // which gives two decimals. Because the binding
                                                // reads the amount observables through getVariables,
                                                // editing an amount or a formula recalculates the
                                                // cell. An empty or missing formula gives an empty
                                                // cell without calling the parser. With Formula1
                                                // A1+A2, A1 = 100 and A2 = 250, the cell shows
                                                // 350.00, using Globalize's current culture for
                                                // separators.
                                                using (Td(style: "text-align: right; white-space: nowrap", dataBindValue: "text: ((Formula1() || '').length > 0 ? Globalize.format(Parser.evaluate(Formula1(), getVariables()),'n2') : '')"))
                                                {
                                                }

                                                // The column count is checked before the formula, so
                                                // Formula2 is not evaluated while only one column
                                                // exists, even if it holds text.
                                                using (Td(style: "text-align: right; white-space: nowrap", dataBindValue: "visible: $root.Columns().length > 1, text: ($root.Columns().length > 1 && (Formula2() || '').length > 0 ? Globalize.format(Parser.evaluate(Formula2(), getVariables()),'n2') : '')"))
                                                {
                                                }

                                                // The same guard for the third column, which
                                                // evaluates Formula3 only when three columns exist.
                                                using (Td(style: "text-align: right; white-space: nowrap", dataBindValue: "visible: $root.Columns().length > 2, text: ($root.Columns().length > 2 && (Formula3() || '').length > 0 ? Globalize.format(Parser.evaluate(Formula3(), getVariables()),'n2') : '')"))
                                                {
                                                }
                                            }

                                            using (Tr(dataBindValue: "visible: Type() == '" + TaxReportDefinition.LineType.Group + "'"))
                                            {
                                                // Group rows span all four cells with a black band
                                                // that shows only the label.
                                                using (Td(style: "background-color: #000; color: #fff; font-weight: bold", dataBindValue: "text: Label", colspan: 4))
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
