/*
 * Renders the edit form for a tax reconciliation report: a description, an ordered list of from/to
 * periods and, when the business has sales or purchase invoices, a choice between accrual and cash
 * basis. PreGet seeds a new report with one period, and InnerGet writes HTML whose data-bind
 * attributes tie each input to the report's Description, AccountingBasis and Periods on the
 * client. The first period is the main column of the view, and later periods are comparative
 * columns added with the button.
 */
using System.Linq;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    internal sealed class TaxReconciliationForm : Form<Manager.Model.TaxReconciliation>
    {
        protected override string Text { get { return Strings.TaxReconciliation; } }

        /// <summary>
        /// This only runs when Key has no value, meaning the form is for a new report rather than
        /// an existing one. The object then gets a single period from today to today, so the period
        /// table starts with one editable row instead of none.
        /// </summary>
        protected override void PreGet(Manager.Model.TaxReconciliation o)
        {
            if (!Key.HasValue && !Key.HasValue)
            {
                o.Periods = new[] {
                    new Manager.Model.TaxReconciliation.Period
                    {
                        From = DateTimeWithTimeZone.Today,
                        To = DateTimeWithTimeZone.Today
                    }
                };
            }
        }

        protected override void InnerGet()
        {
            // The accounting method selector is written only when the file holds at least one
            // sales or purchase invoice. Otherwise this form offers no control bound to
            // AccountingBasis.
            if (Objects.Get(FileID.Value).OfType<SalesInvoice>().Any() || Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Any())
            {
                using (Div(@class: "form-group pull-right"))
                {
                    using (Label())
                        Write(Strings.Accounting_Method);
                    using (Div(@class: "controls"))
                    using (var select = Select(dataBindValue: "select2value: AccountingBasis"))
                    {
                        // Option values are the enum names from ToString(), which the select2value
                        // binding writes into AccountingBasis.
                        Option(value: AccountingBasis.Accrual.ToString(), name: Strings.Accrual_basis);
                        Option(value: AccountingBasis.Cash.ToString(), name: Strings.Cash_basis);
                    }
                }
            }
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Description);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: Description");
            }
            using (Div(@class: "form-group"))
            {
                using (var table = Table(style: "margin-left: -20px"))
                {
                    using (THead())
                    using (var tr = Tr())
                    {
                        // The two empty header cells sit above the drag-handle column on the left
                        // and the remove-link column on the right.
                        using (Th())
                        {
                        }
                        using (Th())
                        using (Label())
                            Write(Strings.From);
                        using (Th())
                        using (Label())
                            Write(Strings.To);
                        using (Th())
                        {
                        }
                    }
                    // The body holds one template row that the sortable binding repeats for each
                    // entry in Periods. Dragging by the .sortableHandle cell reorders the array,
                    // which changes which period comes first and so becomes the main column.
                    using (TBody("sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    using (var tr = Tr())
                    {
                        using (Td(@class: "sortableHandle", style: "cursor: move"))
                            Img("resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
                        using (Td())
                            InputDate("From");
                        using (Td())
                            InputDate("To");
                        using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                        using (A("#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemovePeriods, visible: $root.Periods().length > 1"))
                            Write("&times;");
                    }
                }
                // The button is bound to AddPeriods, and each extra period shows up in the view as
                // a comparative column.
                using (Button(@class: "btn btn-default btn-sm", style: "margin-top: 10px", dataBindValue: "click: AddPeriods"))
                    Write(Strings.AddComparativeColumn);
            }
        }
    }
}
