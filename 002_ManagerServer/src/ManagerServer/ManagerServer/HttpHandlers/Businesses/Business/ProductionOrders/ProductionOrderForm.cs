/*
 * Builds the create and edit form for a production order: a date, a description, the finished item
 * with its quantity, and a reorderable bill of materials whose lines each hold a quantity and an
 * inventory item. PreGet prepares a new order before the form is drawn. It stamps today's date,
 * copies fields from another order when Source names one, and makes sure at least one input line
 * exists. InnerGet then writes the markup, whose data-bind strings tie each control to a property
 * of the order model. The add-line button and each line's close link are bound to AddInputItems
 * and RemoveInputItems.
 */
using System;
using System.Linq;
using HttpFramework;
using Manager;
using Manager.Model;
using Manager.Globalization;
using ManagerServer.HttpHandlers.Special;
using Model = Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.ProductionOrders
{
    sealed class ProductionOrderForm : Form<Model.ProductionOrder>
    {
        /// <summary>
        /// Key of an existing production order whose description, output item, quantity and input
        /// lines seed a new order; it is ignored when editing, because PreGet reads it only while
        /// Key has no value.
        /// </summary>
        public Guid? Source;

        protected override string Text { get { return Strings.ProductionOrder; } }

        /// <summary>
        /// The order's own Date serves as its transaction date.
        /// </summary>
        protected override DateTime? GetTransactionDate(Manager.Model.ProductionOrder o)
        {
            return o.Date;
        }

        protected override void PreGet(Model.ProductionOrder o)
        {
            // Only a new order, one with no Key, gets defaults; an existing order keeps its stored
            // values.
            if (!Key.HasValue)
            {
                o.Date = DateTimeWithTimeZone.Today;
                if (Source.HasValue)
                {
                    // SingleOrDefault yields null when no object in the file has this key and
                    // throws if more than one does.
                    var source = Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == Source.Value);
                    // A Source key that is missing or belongs to another kind of object leaves the
                    // new order with only today's date and the single empty line added below.
                    if (source != null && source is Model.ProductionOrder)
                    {
                        Model.ProductionOrder copyFrom = (Model.ProductionOrder)source;
                        o.Description = copyFrom.Description;
                        o.OutputInventoryItem = copyFrom.OutputInventoryItem;
                        o.Qty = copyFrom.Qty;
                        // The array reference is assigned, so the new order and the source hold
                        // the same InputItems array instance.
                        o.InputItems = copyFrom.InputItems;
                    }
                }
                // A new order with no input lines, including a clone of an order that had none,
                // gets one line so the bill of materials table has a row to edit.
                if (o.InputItems == null || o.InputItems.Length == 0)
                {
                    // The single element is the default value of Item.
                    o.InputItems = new Model.ProductionOrder.Item[1];
                }
            }
        }

        protected override void InnerGet()
        {
            using (Div(null, "form-group"))
            {
                using (Label()) Write(Strings.Date);
                using (Div(null, "controls"))
                {
                    InputDate("Date");
                }
            }

            using (Div(null, "form-group"))
            {
                using (Label()) Write(Strings.Description);
                using (Div(null, "controls"))
                {
                    // Bound to the order's Description.
                    InputText(null, "form-control input-sm", null, "width: 400px", null, null, false, null, "value: Description");
                }
            }

            using (Div(null, "form-group"))
            {
                using (Label()) Write(Strings.FinishedInventoryItem);
                using (Div(null, "controls"))
                {
                    using (Div(null, null, "float: left"))
                    {
                        // Quantity of the finished item, bound to the order's Qty, placed beside
                        // the item picker.
                        InputText(null, "regular form-control input-sm", null, "width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", null, null, false, "1", "value: Qty");
                    }
                    using (Div(null, null, "float: left; margin-left: 2px"))
                    {
                        // Hidden input that the select2data binding ties to OutputInventoryItem,
                        // with choices fetched from the inventory-on-hand autocomplete handler for
                        // this same file.
                        InputHidden(null, null, null, null, "select2data: OutputInventoryItem", null, new Tuple<string, string>("placeholder", Strings.InventoryItem), new Tuple<string, string>("width", "300px"), new Tuple<string, string>("autocomplete", new InventoryOnHandItemAutocomplete { FileID = FileID }.ToUrl()));
                    }
                    using (Div(null, null, "clear: both"))
                    {
                    }
                }
            }

            using (Div(null, "form-group"))
            {
                using (Table(null, null, "margin-left: -20px"))
                {
                    using (THead())
                    using (var tr = Tr())
                    {
                        using (Th())
                        {
                        }
                        using (Th(null, null, "text-align: left", null, 2))
                        using (Label())
                            Write(Strings.BillOfMaterials);
                        using (Th())
                        {
                        }
                    }
                    // The row below is a template repeated for each element of InputItems; rows
                    // can be dragged into a new order only by cells carrying the sortableHandle
                    // class.
                    using (TBody("sortable: { data: InputItems, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    {
                        using (var tr = Tr())
                        {
                            using (var td = Td(null, "sortableHandle", "cursor: move"))
                            {
                                // The drag handle is faintly visible when there are two or more
                                // lines and fully transparent with just one, since there is
                                // nothing to reorder.
                                Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", dataBindValue: "style: { opacity: ($root.InputItems().length > 1) ? '0.25' : '0' }");
                            }
                            using (var td = Td(null, null, "vertical-align: top"))
                            {
                                // Inside the template these bindings refer to each input line, so
                                // Qty and InventoryItem here are the line's fields, not the
                                // order's.
                                InputText(null, "regular form-control input-sm", null, "width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", null, null, false, "1", "value: Qty");
                            }
                            using (var td = Td(null, null, "vertical-align: top"))
                            {
                                InputHidden(null, null, null, null, "select2data: InventoryItem", null, new Tuple<string, string>("placeholder", Strings.InventoryItem), new Tuple<string, string>("width", "300px"), new Tuple<string, string>("autocomplete", new InventoryOnHandItemAutocomplete { FileID = FileID }.ToUrl()));
                            }
                            using (var td = Td(null, null, "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                            {
                                // The close link is hidden while only one line remains, so the
                                // list can't be emptied from here.
                                using (A("#", null, "close", "font-size: 24px; float: none", null, "click: $root.RemoveInputItems, visible: $root.InputItems().length > 1")) Write("&times;");
                            }
                        }
                    }
                }
                using (Div(null, null, "margin-top: 5px"))
                {
                    // Adds another input line through the AddInputItems binding.
                    using (Button(null, "btn btn-default btn-xs", null, "click: AddInputItems")) Write(Strings.AddLine);
                }
            }
        }
    }
}
