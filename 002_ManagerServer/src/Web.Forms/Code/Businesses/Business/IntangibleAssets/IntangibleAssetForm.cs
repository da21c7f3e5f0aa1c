/*
 * Builds the HTML edit form for an intangible asset: code, name and description inputs, an
 * optional starting balance section, and disposal fields when a Key is present. Each input carries
 * a client-side binding expression such as "value: Code", so values move between the page and a
 * script view model rather than being posted field by field. The starting balance inputs appear
 * only when the file has a start date; without one, a hint is shown in their place.
 */
using HttpFramework;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using ManagerServer.Extensions;
using System;

namespace ManagerServer.HttpHandlers.Businesses.Business.IntangibleAssets
{
    /// <summary>
    /// Typed to IntangibleAsset through the generic Form base, which supplies the element helpers,
    /// Objects, FileID and Key used below.
    /// </summary>
    internal sealed class IntangibleAssetForm : Form<IntangibleAsset>
    {
        /// <summary>
        /// Heading text for the form, read from the localized string table.
        /// </summary>
        protected override string Text
        {
            get { return Strings.IntangibleAsset; }
        }

        /// <summary>
        /// Writes the form body top to bottom; the order of calls is the order of elements in the
        /// page.
        /// </summary>
        protected override void InnerGet()
        {
            // Code
            using (var div = this.Div(null, "form-group pull-right"))
            {
                using (this.Label()) this.Write(Strings.Code);
                this.InputText(null, "form-control input-sm", null, "width: 100px", null, null, false, Strings.Optional, "value: Code");
            }

            // Name
            using (var div = this.Div(null, "form-group"))
            {
                using (this.Label()) this.Write(Strings.Name);
                this.InputText(null, "form-control input-sm", null, "width: 200px", null, null, false, null, "value: Name");
            }

            // Description
            using (var div = this.Div(null, "form-group"))
            {
                using (this.Label()) this.Write(Strings.Description);
                this.Textarea(null, "form-control input-sm", "width: 400px; height: 80px", null, null, null, null, "value: Description");
            }

            // Queried once and reused twice below: to choose the checkbox label text and to decide
            // between the balance inputs and the hint. FileID.Value throws if FileID has no value,
            // so a file must be selected here.
            var startDate = Manager.Query.StartDate.GetStartDate(this.Objects, this.FileID.Value);

            // Starting balance
            using (var div = this.Div(null, "form-group"))
            {
                using (var label = this.Label(null, "checkbox", "margin-bottom: 5px"))
                {
                    this.InputCheckbox(null, null, "margin-top: 3px", null, null, null, null, "checked: HasStartingBalance");
                    // With a start date the label names it, formatted through
                    // ToLocalShortDisplayString into the StartingBalanceAsAt template.
                    if (!startDate.HasValue) this.Write(Strings.StartingBalance);
                    else this.Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                }
                // Only hidden on the client when HasStartingBalance is unchecked; the contents are
                // still rendered here.
                using (var d = this.Div(null, null, null, "visible: HasStartingBalance"))
                {
                    if (!startDate.HasValue)
                    {
                        using (var span = this.Span(null, null, "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            this.Write("You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");
                    }
                    else
                    {
                        using (var table = this.Table())
                        {
                            using (var tr = this.Tr())
                            {
                                // The dot image repeated across the cell draws a leader line to
                                // the input, and the span's background covers the dots behind the
                                // label text.
                                using (var td = this.Td(null, null, "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
                                    using (var span = this.Span(null, null, "background-color: #f9f9f9; padding-right: 5px"))
                                        this.Write(Strings.PurchaseCost);
                                // valueUpdate:'afterkeydown' pushes each keystroke into the model,
                                // so the book value row can follow the cost and amortization while
                                // the user types.
                                using (var td = this.Td(null, null, "padding-left: 5px"))
                                    this.InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, "0", "value: StartingBalanceCost, valueUpdate:'afterkeydown'");
                            }
                            using (var tr = this.Tr())
                            {
                                using (var td = this.Td(null, null, "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
                                    using (var span = this.Span(null, null, "background-color: #f9f9f9; padding-right: 5px"))
                                        this.Write(Strings.AccumulatedAmortization);
                                using (var td = this.Td(null, null, "padding-left: 5px"))
                                    this.InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, "0", "value: StartingBalanceAccumulatedAmortization, valueUpdate:'afterkeydown'");
                            }
                            using (var tr = this.Tr())
                            {
                                using (var td = this.Td(null, null, "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
                                    using (var span = this.Span(null, null, "background-color: #f9f9f9; padding-right: 5px"))
                                        this.Write(Strings.BookValue);
                                // Passes true where the other inputs pass false, and binds to the
                                // StartingBalanceBookValue() expression instead of a field, so the
                                // shown value comes from the view model rather than being typed
                                // in.
                                using (var td = this.Td(null, null, "padding-left: 5px"))
                                    this.InputText(null, "form-control input-sm", null, "width: 100px; text-align: right; font-weight: bold", null, null, true, null, "value: StartingBalanceBookValue()");
                            }
                        }
                    }
                }
            }

            // Disposal fields are emitted only when Key is set; a form with a null Key never
            // offers them.
            if (this.Key != null)
            {
                // IsDisposed
                using (var div = this.Div(null, "form-group"))
                {
                    using (var checkboxDiv = this.Div(null, "checkbox"))
                    using (var label = this.Label())
                    {
                        // Bound to IsDisposed, which also toggles the visibility of the date block
                        // below.
                        this.InputCheckbox(null, null, null, null, "true", null, null, "checked: IsDisposed");
                        this.Write(Strings.Disposed_intangible_asset);
                    }
                }

                // DateOfDisposal
                using(var d = this.Div(null, null, null, "visible: IsDisposed"))
                using (var div = this.Div(null, "form-group"))
                {
                    // Sits inside a wrapper bound to "visible: IsDisposed", so the date shows only
                    // while the disposed box is checked.
                    using (this.Label()) this.Write(Strings.DateOfDisposal);
                    using (this.Div(null, "controls"))
                        this.InputDate("DisposalDate", null);
                }
            }
        }
    }
}
