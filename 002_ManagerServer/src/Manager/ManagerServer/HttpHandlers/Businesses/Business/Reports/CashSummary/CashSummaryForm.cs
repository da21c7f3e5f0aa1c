/*
 * Renders the edit form for a cash summary report. PreGet seeds defaults before the page is built.
 * InnerGet then writes Bootstrap-styled inputs whose data-bind attributes tie each field to the
 * client-side model: Title, Description, Periods, Footer and AccountCodes. The Periods table is
 * bound as a sortable list, so each period becomes a draggable row. That row order is the column
 * order CashSummaryView reports, with the first period as the main, bold column.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CashSummary
{
    using HttpFramework;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Query;

    sealed class CashSummaryForm : Form<Manager.Model.CashSummary>
    {
        protected override string Text => Strings.CashSummary;

        protected override void PreGet(Manager.Model.CashSummary o)
        {
            // Only when no Key is set, meaning a new report rather than an existing one, is the
            // model given a single period from today to today, so the periods table has a row to
            // show.
            if (!Key.HasValue && !Key.HasValue)
            {
                o.Periods = new Manager.Model.CashSummary.Period[] { new Manager.Model.CashSummary.Period { From = DateTimeWithTimeZone.Today, To = DateTimeWithTimeZone.Today } };
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Title);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.CashSummary, dataBindValue: "value: Title");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Description);
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: Description");
            }

            using (Div(@class: "form-group"))
            {
                using (Table(style: "margin-left: -20px"))
                {
                    using (THead())
                    using (Tr())
                    {
                        using (Th()) { }
                        using (Th()) using (Label()) Write(Strings.From);
                        using (Th()) using (Label()) Write(Strings.To);
                        using (Th()) { }
                    }

                    // The single Tr below is a row template repeated for each entry of Periods.
                    // Rows are reordered by dragging the cell with class sortableHandle.
                    using (TBody("sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    using (Tr())
                    {
                        // The drag handle is faded to 0.25 opacity when there are two or more
                        // periods and fully transparent with one, since a single row has nothing
                        // to reorder.
                        using (Td(@class: "sortableHandle", style: "cursor: move")) Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", null, null, null, null, "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
                        using (Td()) { InputDate("From"); }
                        using (Td()) { InputDate("To"); }
                        // The remove link is visible only while more than one period exists, so
                        // the last period cannot be removed from here.
                        using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px")) using (A(href: "#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemovePeriods, visible: $root.Periods().length > 1")) Write("&times;");
                    }
                }

                // Each period added here becomes another comparative column in the report view.
                using (Button(@class: "btn btn-default btn-sm", style: "margin-top: 10px", dataBindValue: "click: AddPeriods")) Write(Strings.AddComparativeColumn);
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Footer);
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", spellcheck: true, dataBindValue: "value: Footer");
            }

            // The option to show account codes is offered only when the business uses account
            // codes.
            if (Extensions.AccountCodes.AccountCodesInUse(this))
            {
                using (Div(@class: "checkbox"))
                using (Label())
                {
                    InputCheckbox(dataBindValue: "checked: AccountCodes");
                    Write(Strings.ShowAccountCodes);
                }
            }
        }
    }
}
