/*
 * Renders the settings form for the payment advice cut-away: a set of checkboxes on the left and,
 * on the right, a static mock-up of the tear-off payment slip that those checkboxes control. The
 * only state shared across requests is the scissors image, read once from an embedded resource by
 * the static constructor and inlined into every page as a base64 data URI. InnerGet writes the
 * whole markup in one pass through nested using blocks, so each element closes when its block
 * ends. The checkboxes and the preview are linked only through the binding strings passed as
 * dataBindValue, which name Enabled, Visa, Mastercard, AmericanExpress and Diners.
 */
using System;
using System.Linq;
using HttpFramework.Html;
using Manager.Model;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PaymentAdviceCutaway
{
    /// <summary>
    /// Form specialised for the Manager.Model.PaymentAdviceCutaway type; the fully qualified name
    /// is needed because this namespace's last segment is also PaymentAdviceCutaway.
    /// </summary>
    sealed class PaymentAdviceCutawayForm : Form<Manager.Model.PaymentAdviceCutaway>
    {
        /// <summary>
        /// Raw PNG bytes of the scissors icon, filled once by the static constructor and shared by
        /// every instance and request.
        /// </summary>
        public static byte[] scissors;

        /// <summary>
        /// Runs once, before the first use of the type, so the resource is read a single time per
        /// process rather than on each render.
        /// </summary>
        static PaymentAdviceCutawayForm()
        {
            // The name must match the embedded resource exactly; if it does not,
            // GetManifestResourceStream returns null, the next line throws, and the exception
            // surfaces as a TypeInitializationException on any later use of this form.
            System.IO.Stream stream = typeof(PaymentAdviceCutawayForm).Assembly.GetManifestResourceStream("ManagerServer.Resources.scissors.png");
            // The buffer is sized from the stream length so that it can hold the entire image in
            // one array.
            scissors = new byte[stream.Length];
            stream.Read(scissors, 0, scissors.Length);
        }

        /// <summary>
        /// Fixed English heading for the form; unlike the field labels below it does not come from
        /// Strings.
        /// </summary>
        protected override string Text
        {
            get
            {
                return "Payment Advice Cut-away";
            }
        }

        /// <summary>
        /// Always true for this form; what the base class does differently for update-only forms is
        /// decided there, not here.
        /// </summary>
        protected override bool IsUpdateOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Writes a one-row, two-cell table: the left cell holds the checkboxes and the right cell
        /// holds the slip preview. Each using block opens an element and closes it on dispose, so
        /// the nesting of the blocks is the nesting of the HTML; moving a statement out of its
        /// block moves the element.
        /// </summary>
        protected override void InnerGet()
        {
            using (this.Table())
            {
                using (this.Tr())
                {
                    // The 50px right padding keeps the checkbox column apart from the preview, and
                    // top alignment stops the short column from being centred against the tall
                    // preview.
                    using (this.Td(style: "vertical-align: top; padding-right: 50px"))
                    {
                        using (this.Div(null, "form-group"))
                        {
                            // The outer form-group and inner checkbox divs wrap the master switch;
                            // the card checkboxes below use only the inner checkbox wrapper.
                            using (this.Div(null, "checkbox"))
                            {
                                using (this.Label())
                                {
                                    // The positional arguments are all null except the value
                                    // "true" and the final binding string, which ties the checked
                                    // state to Enabled in both directions. Every checkbox in this
                                    // column follows this same pattern, changing only the bound
                                    // property.
                                    this.InputCheckbox(null, null, null, null, "true", null, null, "checked: Enabled");
                                    // The label text is localised through Strings, while the card
                                    // names below are written literally because brand names are
                                    // the same in every language.
                                    Write(Strings.Visible);
                                }
                            }
                        }

                        // The card choices sit inside a block bound to visible: Enabled, so they
                        // are hidden whenever the master switch is cleared; their own checked
                        // values are not reset by hiding them.
                        using (this.Div(dataBindValue: "visible: Enabled"))
                        {
                            using (this.Div(null, "checkbox"))
                            {
                                using (this.Label())
                                {
                                    // Each card checkbox binds to its own property; the same
                                    // property names are reused by the preview on the right, so
                                    // renaming one means changing both places.
                                    this.InputCheckbox(null, null, null, null, "true", null, null, "checked: Visa");
                                    Write("Visa");
                                }
                            }

                            using (this.Div(null, "checkbox"))
                            {
                                using (this.Label())
                                {
                                    this.InputCheckbox(null, null, null, null, "true", null, null, "checked: Mastercard");
                                    Write("Mastercard");
                                }
                            }

                            using (this.Div(null, "checkbox"))
                            {
                                using (this.Label())
                                {
                                    this.InputCheckbox(null, null, null, null, "true", null, null, "checked: AmericanExpress");
                                    // The option reads American Express here, while the preview
                                    // shortens it to AMEX to save width on the slip.
                                    Write("American Express");
                                }
                            }

                            using (this.Div(null, "checkbox"))
                            {
                                using (this.Label())
                                {
                                    this.InputCheckbox(null, null, null, null, "true", null, null, "checked: Diners");
                                    Write("Diners");
                                }
                            }
                        }
                    }

                    using (this.Td(style: "verical-align: top"))
                    {
                        // The whole preview panel is bound to visible: Enabled too, so turning the
                        // cut-away off hides both the card options and the slip. The fixed 600px
                        // width lets the boxed fields below lay out the same way on every screen.
                        using (this.Div(style: "background-color: #fff; border: 1px solid #ccc; padding: 20px; box-shadow: 0px 0px 5px #ccc inset; width: 600px; border-radius: 5px", dataBindValue: "visible: Enabled"))
                        {
                            // A full-width single-cell table holds the cut line and the slip
                            // contents stacked vertically.
                            using (this.Table(style: "width: 100%"))
                            {
                                using (this.Tr())
                                {
                                    using (this.Td(style: "padding-top: 10px"))
                                    {
                                        // The 42px container reserves space for the 32px icon plus
                                        // the dashed line drawn over it.
                                        using (this.Div(style: "height: 42px"))
                                        {
                                            // The image is inlined as a data URI, so the page
                                            // needs no separate request for it; the encoding is
                                            // repeated on every render from the bytes cached in
                                            // scissors.
                                            Write(String.Concat("<img src=\"data:image/png;base64,", Convert.ToBase64String(scissors), "\" style=\"height: 32px\" />"));

                                            // This empty div draws the cut line with its dashed
                                            // top border. The -20px top margin pulls it back up
                                            // into the band occupied by the 32px-tall icon, and
                                            // the 32px left margin starts the line past the icon.
                                            using (this.Div(style: "margin-top: -20px; margin-left: 32px; border-top: 2px dashed #000"))
                                            {
                                            }
                                        }

                                        // Everything from here down is the slip body, set at 11px
                                        // so the mock-up stays compact.
                                        using (this.Div(style: "font-size: 11px"))
                                        {
                                            // The floated title sits at the top right and the
                                            // field table below flows beside it.
                                            using (this.Div(style: "float: right"))
                                            {
                                                // Two font-size declarations appear; in CSS the
                                                // later 16px replaces the earlier 150%.
                                                using (this.Div(style: "font-weight: bold; font-size: 150%; text-transform: uppercase; text-align: right; font-size: 16px"))
                                                {
                                                    Write(Strings.Payment_slip);
                                                }
                                            }

                                            // The slip table uses four columns; every row below
                                            // adds up to four, through colspan or separate cells,
                                            // so adding or removing a cell in one row needs a
                                            // matching change elsewhere.
                                            using (this.Table())
                                            {
                                                using (this.Tr())
                                                {
                                                    // The first row spans all four columns and carries a
                                                    // nested table of tick boxes for the card types.
                                                    using (this.Td(style: "padding: 5px; padding-top: 10px; padding-bottom: 10px", colspan: 4))
                                                    {
                                                        using (this.Table())
                                                        {
                                                            using (this.Tr())
                                                            {
                                                                // Each card contributes two cells, an empty 16 by
                                                                // 24px bordered box to tick and its name, and both
                                                                // cells are bound to that card's property so a
                                                                // cleared card drops out of the slip completely.
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px", dataBindValue: "visible: Visa"))
                                                                {
                                                                }
                                                                using (this.Td(style: "padding-left: 10px; padding-right: 20px", dataBindValue: "visible: Visa"))
                                                                {
                                                                    Write("Visa");
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px", dataBindValue: "visible: Mastercard"))
                                                                {
                                                                }
                                                                using (this.Td(style: "padding-left: 10px; padding-right: 20px", dataBindValue: "visible: Mastercard"))
                                                                {
                                                                    Write("Mastercard");
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px", dataBindValue: "visible: AmericanExpress"))
                                                                {
                                                                }
                                                                using (this.Td(style: "padding-left: 10px; padding-right: 20px", dataBindValue: "visible: AmericanExpress"))
                                                                {
                                                                    // Abbreviated form of American Express, used to keep
                                                                    // the tick-box row short.
                                                                    Write("AMEX");
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px", dataBindValue: "visible: Diners"))
                                                                {
                                                                }
                                                                using (this.Td(style: "padding-left: 10px; padding-right: 20px", dataBindValue: "visible: Diners"))
                                                                {
                                                                    Write("Diners");
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Card number row: a label cell that stays one pixel
                                                // wide but cannot wrap, so it sizes to its text,
                                                // followed by the digit boxes spanning the other
                                                // three columns.
                                                using (this.Tr())
                                                {
                                                    // The shorthand padding: 5px comes after
                                                    // padding-right: 0px, so in CSS the right padding
                                                    // ends up at 5px like the other sides.
                                                    using (this.Td(style: "padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap"))
                                                    {
                                                        Write("Card number");
                                                    }
                                                    using (this.Td(style: "padding: 5px 0px", colspan: 3))
                                                    {
                                                        // border-collapse makes adjacent boxes share a
                                                        // single 1px border instead of doubling it.
                                                        using (this.Table(style: "border-collapse: collapse"))
                                                        {
                                                            using (this.Tr())
                                                            {
                                                                // Sixteen bordered boxes are written in four groups
                                                                // of four, with three borderless cells of the same
                                                                // size between the groups, giving nineteen cells in
                                                                // total.
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                // A borderless spacer of the same width as a box, so
                                                                // the gap between groups is exactly one box wide.
                                                                using (this.Td(style: "border: none; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                // Second spacer, between the second and third groups
                                                                // of four.
                                                                using (this.Td(style: "border: none; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                // Third and last spacer, before the final group of
                                                                // four boxes.
                                                                using (this.Td(style: "border: none; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Expiry row: label, a date box table in one column,
                                                // and the CVV field across the remaining two, which
                                                // makes four columns in total.
                                                using (this.Tr())
                                                {
                                                    using (this.Td(style: "padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap"))
                                                    {
                                                        Write("Expiry date");
                                                    }

                                                    using (this.Td(style: "padding: 5px 0px"))
                                                    {
                                                        using (this.Table(style: "border-collapse: collapse"))
                                                        {
                                                            using (this.Tr())
                                                            {
                                                                // The date is laid out as two boxes, a slash, then
                                                                // two more boxes.
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }

                                                                // The slash cell has no border and centres its text,
                                                                // so it sits between the two pairs of boxes as a
                                                                // separator.
                                                                using (this.Td(style: "border: none; width: 16px; height: 24px; text-align: center; vertical-align: middle"))
                                                                {
                                                                    Write("/");
                                                                }

                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // The CVV group spans the last two columns and
                                                    // floats right so that it lines up with the right
                                                    // edge of the card number boxes.
                                                    using (this.Td(style: "padding: 5px 0px", colspan: 2))
                                                    {
                                                        using (this.Table(style: "border-collapse: collapse; float: right"))
                                                        {
                                                            using (this.Tr())
                                                            {
                                                                // The line height equals the 24px box height, so the
                                                                // label is vertically level with the boxes.
                                                                using (this.Td(style: "height: 24px; line-height: 24px; padding-right: 5px"))
                                                                {
                                                                    Write("CVV number");
                                                                }
                                                                // Three CVV boxes are always shown.
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px"))
                                                                {
                                                                }
                                                                // The fourth CVV box appears only while
                                                                // AmericanExpress is checked, so the preview shows
                                                                // three or four boxes depending on the selected
                                                                // cards.
                                                                using (this.Td(style: "border: 1px solid #000; width: 16px; height: 24px", dataBindValue: "visible: AmericanExpress"))
                                                                {
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Cardholder name row: label plus a single cell
                                                // across the other three columns.
                                                using (this.Tr())
                                                {
                                                    using (this.Td(style: "padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap"))
                                                    {
                                                        Write("Cardholder name");
                                                    }
                                                    // The cell is left empty; its bottom border is the
                                                    // line to write the name on.
                                                    using (this.Td(style: "padding: 5px; border-bottom: 1px solid #000", colspan: 3))
                                                    {
                                                        Write("");
                                                    }
                                                }

                                                // Last row: amount paid and signature, each a label
                                                // followed by a bordered blank, four cells in all.
                                                using (this.Tr())
                                                {
                                                    using (this.Td(style: "padding-right: 0px; padding: 5px; padding-top: 10px; width: 1px; white-space: nowrap"))
                                                    {
                                                        Write(Strings.Amount_paid);
                                                    }
                                                    // The amount blank is held at 100px so that the
                                                    // signature blank gets the rest of the width.
                                                    using (this.Td(style: "padding: 5px 0px; border-bottom: 1px solid #000; width: 100px; padding-top: 10px"))
                                                    {
                                                        Write("");
                                                    }
                                                    // The one-pixel width with right alignment keeps the
                                                    // signature label tight against its blank, and the
                                                    // 20px left padding separates it from the amount
                                                    // field.
                                                    using (this.Td(style: "padding: 5px; text-align: right; width: 1px; padding-left: 20px; padding-top: 10px"))
                                                    {
                                                        Write(Strings.Signature);
                                                    }
                                                    // Having no fixed width, this blank takes whatever
                                                    // width is left in the row.
                                                    using (this.Td(style: "padding: 5px; border-bottom: 1px solid #000; padding-top: 10px"))
                                                    {
                                                        Write("");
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
}
