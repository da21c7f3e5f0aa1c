/*
 * Renders the edit form for an inventory item with these sections: code, name and optional unit;
 * purchase and sale prices; description; a tax-code picker when the file has tax codes; a starting
 * balance; and an Inactive checkbox for saved items. Each input carries a binding expression
 * (value:, checked:, visible:) naming a property of the item, which ties it to the record. The
 * starting-balance quantity and cost inputs are rendered only once the file has a start date.
 * Until then, a note points the user to Settings.
 */
using System;
using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.InventoryItems
{
    sealed class InventoryItemForm : Form<InventoryItem>
    {
        protected override string Text { get { return Strings.InventoryItem; } }

        protected override void InnerGet()
        {
            // Part 1: Item code/name
            using (var table1 = Table())
            using (var tr1 = Tr())
            {
                using (var td1 = Td(null, null, "vertical-align: top"))
                using (var div = Div(null, "form-group"))
                {
                    using (var label = Label())
                        Write(Strings.ItemCode);
                    // The final argument is the binding expression that ties this input to the
                    // item's Code property; every input below follows the same pattern.
                    InputText(null, "form-control input-sm", null, "width: 100px", null, null, false, null, "value: Code");
                }

                using (var td1 = Td(null, null, "padding-left: 10px; vertical-align: top"))
                using (var div = Div(null, "form-group"))
                {
                    using (var label = Label())
                        Write(Strings.ItemName);
                    InputText(null, "form-control input-sm", null, "width: 200px", null, null, false, null, "value: Name");
                }

                using (var td1 = Td(null, null, "padding-left: 10px; vertical-align: top"))
                using (var div = Div(null, "form-group"))
                {
                    using (var label = Label())
                        Write(Strings.UnitName);
                    InputText(null, "form-control input-sm", null, "width: 100px", null, null, false, Strings.Optional, "value: UnitName");
                    // This help text is a fixed English string rather than one taken from Strings.
                    using (P(null, "help-block"))
                        Write("E.g. cm, kg, ltr");
                }
            }

            // Part 2: Price
            using (var table1 = Table())
            using (var tr1 = Tr())
            {
                using (var td1 = Td(null, null, "padding-right: 10px"))
                using (var div = Div(null, "form-group"))
                {
                    using (var label = Label())
                        Write(Strings.PurchasePrice);
                    InputText(null, "form-control input-sm", null, "width: 100px", null, null, false, null, "value: PurchasePrice");
                }

                using (var td1 = Td(null, null, "padding-right: 10px"))
                using (var div = Div(null, "form-group"))
                {
                    using (var label = Label())
                        Write(Strings.SalePrice);
                    InputText(null, "form-control input-sm", null, "width: 100px", null, null, false, null, "value: SalePrice");
                }
            }

            // Part 3: Description
            using (Div(null, "form-group"))
            {
                using (Label())
                    Write(Strings.Description);
                // Spellcheck is turned on only for this free-form description.
                Textarea(@class: "form-control input-sm", style: "width: 400px; height: 80px", dataBindValue: "value: Description", spellcheck: true);
            }

            // Part n: Tax code
            if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
            {
                // This group is rendered only when HasTaxCodes is true, so a file without tax
                // codes shows no picker at all.
                using (Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.TaxCode);

                    using (Div(null, "controls"))
                    using (Select(null, null, "width: 200px", "select2data: TaxCode", null, null, false, new[] { Tuple.Create("placeholder", Strings.NoTax) }))
                    {
                        // An empty first option allows no tax code, with the NoTax text shown as
                        // the placeholder.
                        Option();

                        // Codes are ordered by effective rate, highest first; for example, a 20%
                        // code is listed before a 5% code.
                        foreach (var i in Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                            Option(value: i.Key.ToString(), name: i.Name);
                    }
                }
            }

            // Part n: Starting balance
            var startDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);
            // The start date read just above decides both the checkbox label and whether the
            // quantity and cost inputs are rendered.
            using (Div(null, "form-group"))
            {
                using (Label(null, "checkbox", "margin-bottom: 5px"))
                {
                    // Ticking this sets HasStartingBalance, which the div below uses through its
                    // visible binding to show or hide the starting-balance section.
                    InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");
                    // When a start date exists, the label includes it, formatted with
                    // ToLocalShortDisplayString.
                    if (startDate.HasValue)
                        Write(string.Format(Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                    else
                        Write(Strings.StartingBalance);
                }

                using (Div(dataBindValue: "visible: HasStartingBalance"))
                {
                    // Without a start date no starting-balance inputs are rendered at all, so a
                    // balance cannot be entered until one is set.
                    if (!startDate.HasValue)
                    {
                        using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            Write("You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");
                    }
                    else
                    {
                        using (Table())
                        {
                            using (Tr())
                            {
                                // The dot image repeats across the cell as a leader line; the
                                // span's own background covers it behind the label text.
                                using (Td(null, null, "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
                                using (Span(null, null, "background-color: #f9f9f9; padding-right: 5px"))
                                    Write(Strings.Qty);

                                // valueUpdate 'afterkeydown' pushes each keystroke to the model
                                // instead of waiting for blur; the cost input below does the same.
                                using (Td(null, null, "padding-left: 5px"))
                                    InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, "0", "value: StartingBalanceQty, valueUpdate:'afterkeydown'");
                            }
                            using (Tr())
                            {
                                using (Td(null, null, "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
                                using (Span(null, null, "background-color: #f9f9f9; padding-right: 5px"))
                                    Write(Strings.AveragePurchaseCost);

                                using (Td(null, null, "padding-left: 5px"))
                                    InputText(null, "form-control input-sm", null, "width: 100px; text-align: right", null, null, false, "0", "value: StartingBalanceCost, valueUpdate:'afterkeydown'");
                            }
                            using (Tr())
                            {
                                using (Td(null, null, "font-size: 12px; padding-right: 25px; background: url('/resources/dot.png') repeat-x 0px 18px"))
                                using (Span(null, null, "background-color: #f9f9f9; padding-right: 5px"))
                                    Write(Strings.Total_cost);
                                // The total's value comes from the model's
                                // FormattedStartingBalanceTotal() function, not from a stored
                                // property.
                                using (Td(null, null, "padding-left: 5px"))
                                    InputText(null, "form-control input-sm", null, "width: 100px; text-align: right; font-weight: bold", null, null, true, null, "value: FormattedStartingBalanceTotal()");
                            }
                        }
                    }
                }
            }

            // Inactive is offered only for an existing item (Key set), so an item cannot be
            // created as inactive from this form.
            if (Key.HasValue)
            {
                using (Div(null, "form-group"))
                using (Div(null, "checkbox"))
                using (Label())
                {
                    InputCheckbox(dataBindValue: "checked: Inactive", value: "true");
                    Write(Strings.Inactive);
                }
            }
        }
    }
}
