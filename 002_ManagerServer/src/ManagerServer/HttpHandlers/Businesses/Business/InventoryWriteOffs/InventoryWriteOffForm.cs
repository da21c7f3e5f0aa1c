/*
 * Renders the edit form for an inventory write-off as HTML whose data-bind attributes tie each
 * control to a property of the object being edited. It has a date, a description, a sortable table
 * of item lines with quantities, an allocation account select, and tax code and tracking code
 * fields that appear only when the file has such records. The PreGet and GetTransactionDate
 * overrides feed the base form the defaults for a new record and the write-off's date.
 */
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Special;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using System;
using System.Linq;

#pragma warning disable 1591

namespace ManagerServer.HttpHandlers.Businesses.Business.InventoryWriteOffs
{
    sealed class InventoryWriteOffForm : Form<InventoryWriteOff>
    {
        protected override string Text
        {
            get { return Strings.InventoryWriteOff; }
        }

        /// <summary>
        /// A write-off without a Key is new, so it gets today's date and a one-slot Items array;
        /// the empty slot makes the item table start with one editable row.
        /// </summary>
        protected override void PreGet(InventoryWriteOff o)
        {
            if (!Key.HasValue)
            {
                o.Date = DateTimeWithTimeZone.Today;
                o.Items = new InventoryWriteOff.Item[1];
            }
        }

        /// <summary>
        /// Hands the base form the write-off's own Date, which is null if no date was set.
        /// </summary>
        protected override DateTime? GetTransactionDate(InventoryWriteOff o)
        {
            return o.Date;
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Date);
                using (Div(@class: "controls"))
                    InputDate("Date");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Description);
                using (Div(@class: "controls"))
                    InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: Description");
            }

            using (Div(@class: "form-group"))
            {
                using (Table(style: "margin-left: -20px"))
                {
                    using (THead())
                    using (Tr())
                    {
                        using (Th()) { }
                        using (Th(style: "text-align: left"))
                            using (Label())
                                Write(Strings.InventoryItem);
                        using (Th(style: "text-align: center"))
                            using (Label())
                                Write(Strings.Qty);
                        using (Th()) { }
                    }

                    // The single row inside this body is the template repeated for every entry in
                    // Items. The sortable binding lets the user drag a row by any element with the
                    // sortableHandle class, which here is the first cell.
                    using (TBody(dataBindValue: "sortable: { data: Items, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    {
                        using (Tr())
                        {
                            // The drag icon's opacity is 0 when there is only one line, because
                            // there is nothing to reorder.
                            using (Td(@class: "sortableHandle", style: "cursor: move"))
                                Img(src: "resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Items().length > 1) ? '0.25' : '0' }");
                            // The item picker gets its suggestions from the on-hand inventory
                            // autocomplete for the same FileID, so choices are limited to this
                            // file.
                            using (Td(style: "vertical-align: top"))
                                InputHidden(dataBindValue: "select2data: InventoryItem", attributes: new[]
                                {
                                    Tuple.Create("placeholder", Strings.InventoryItem), Tuple.Create("width", "300px"), Tuple.Create("autocomplete", new InventoryOnHandItemAutocomplete { FileID = FileID }.ToUrl())
                                });
                            using (Td(style: "vertical-align: top"))
                                InputText(@class: "regular form-control input-sm", style: "width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", placeholder: "1", dataBindValue: "value: Qty");
                            // The remove link shows only while there are two or more lines, so the
                            // user cannot delete the last line.
                            using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                                using (A("#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveItems, visible: $root.Items().length > 1"))
                                    Write("&times;");
                        }
                    }
                }

                using (Div(style: "margin-top: 5px"))
                    using (Button(@class: "btn btn-default btn-xs", dataBindValue: "click: AddItems"))
                        Write("New line");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Allocation);
                using (Div(@class: "controls"))
                using (var select = Select(dataBindValue: "select2data: Account", attributes: new[]
                {
                    Tuple.Create("placeholder", Strings.Suspense), Tuple.Create("width", "300px")
                }))
                {
                    // The empty first option leaves Account unset, and the select then shows the
                    // Suspense placeholder.
                    Option();
                    // Accounts are grouped by Category. Sorting descending on the boolean puts the
                    // Expense group first, and the other groups follow in the numeric order of
                    // their category values.
                    var accounts = Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>().GroupBy(x => x.Category).ToArray().OrderByDescending(x => x.Key == ChartOfAccountsCategory.Expense).ThenBy(x => (int)x.Key).ToArray();
                    foreach (var group in accounts)
                    {
                        // Accounts without a Code sort as Int32.MaxValue, so they come after coded
                        // ones, and ties are ordered by name. For example, codes 500, none and 100
                        // list as 100, 500, then the uncoded account.
                        var items = group.OrderBy(x => x.Code ?? Int32.MaxValue).ThenBy(x => x.Name).ToArray();
                        if (items.Length > 0)
                        {
                            using (OptGroup(group.Key.ToDisplayString()))
                            {
                                foreach (var account in items) Option(value: account.Key.ToString(), name: account.Name);
                            }
                        }
                    }
                }
            }

            // The tax field is rendered only when the file has tax codes, so files that don't use
            // tax never see it.
            if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.Tax);
                    using (Div(@class: "controls"))
                    using (var select = Select(dataBindValue: "select2data: TaxCode", attributes: new[]
                    {
                        Tuple.Create("placeholder", Strings.NoTax)
                    }, style: "width: 200px"))
                    {
                        Option();
                        // Tax codes are listed highest effective rate first, after the empty "no
                        // tax" option.
                        foreach (var item in Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                            Option(value: item.Key.ToString(), name: item.Name);
                    }
                }
            }

            // The tracking code field appears only if the file holds at least one TrackingCode,
            // and its autocomplete URL is scoped to the same FileID.
            if (Objects.Get(FileID.Value).OfType<TrackingCode>().Any())
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.TrackingCode);
                    using (Div(@class: "controls"))
                    {
                        var url = new TrackingCodesAutocomplete { FileID = FileID }.ToUrl();
                        InputItemAutocomplete("TrackingCode", style: "width: 300px", autocomplete: url);
                    }
                }
            }
        }
    }
}
