/*
 * Builds the edit form for a trial balance report. When no Key is set, PreGet seeds a single
 * period running from today to today. InnerGet then writes the markup, whose data-bind expressions
 * tie the inputs to Periods, AccountCodes and Description on the client-side model. Periods appear
 * as a sortable table of From/To date rows, with client-side add and remove actions.
 */
using ManagerServer.Extensions;
using HttpFramework.Html;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    internal sealed class TrialBalanceForm : Form<Manager.Model.TrialBalance>
    {
        protected override string Text { get { return Strings.Trial_balance; } }

        protected override void PreGet(Manager.Model.TrialBalance o)
        {
            // A null Key means a new report, and existing reports keep their stored periods. For
            // example, a new report opens with one row whose From and To dates are both today.
            if (Key == null)
                o.Periods = new[] { new Manager.Model.TrialBalance.Period { From = Manager.DateTimeWithTimeZone.Today, To = Manager.DateTimeWithTimeZone.Today } };
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Table(style: "margin-left: -20px"))
                {
                    using (THead())
                        using (Tr())
                        {
                            // The empty header cells line up with the drag-handle column and the
                            // remove-link column below them.
                            using (Th())
                            { }
                            using (Th())
                            using (Label())
                                Write(Strings.From);
                            using (Th())
                            using (Label())
                                Write(Strings.To);
                            using (Th())
                            { }
                        }
                    // One row template repeats for each entry in Periods, and rows are reordered
                    // by dragging the cell marked sortableHandle.
                    using (TBody("sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                        using (Tr())
                        {
                            // The handle shows at opacity 0.25 when two or more periods exist and
                            // is fully transparent with one, so the column keeps its width even
                            // when there is nothing to reorder.
                            using (Td(@class: "sortableHandle", style: "cursor: move"))
                                Img(src: "resources/webalys/_16px/interface-30.png", @style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
                            using (Td())
                                InputDate("From");
                            using (Td())
                                InputDate("To");
                            // The remove link is visible only when more than one period exists, so
                            // the form never offers to remove the last period.
                            using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                                using (A(href: "#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemovePeriods, visible: $root.Periods().length > 1"))
                                    Write("&times;");
                        }
                }
                // The add button is visible only while fewer than two periods exist. Together with
                // the remove rule above, the form offers one or two periods, which is at most one
                // comparative column.
                using (Button(@class: "btn btn-default btn-sm", style: "margin-top: 10px", dataBindValue: "click: AddPeriods, visible: $root.Periods().length < 2"))
                    Write(Strings.AddComparativeColumn);
            }
            // The account-codes checkbox is rendered only when AccountCodesInUse returns true for
            // this resource.
            if (AccountCodes.AccountCodesInUse(this))
                using (Div(@class: "checkbox"))
                    using (Label())
                    {
                        InputCheckbox(dataBindValue: "checked: AccountCodes");
                        Write(Strings.ShowAccountCodes);
                    }
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Description);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: Description");
            }
        }
    }
}
