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
            if (!Key.HasValue && !Key.HasValue)
            {
                o.Periods = new Manager.Model.CashSummary.Period[] { new Manager.Model.CashSummary.Period { From = DateTimeWithTimeZone.Today, To = DateTimeWithTimeZone.Today } };
            }
        }

        protected override void InnerGet()
        {
            using (Div(cssClass: "form-group"))
            {
                using (Label()) Write(Strings.Title);
                InputText(cssClass: "form-control input-sm", style: "width: 300px", placeholder: Strings.CashSummary, bind: "value: Title");
            }

            using (Div(cssClass: "form-group"))
            {
                using (Label()) Write(Strings.Description);
                InputText(cssClass: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, bind: "value: Description");
            }

            using (Div(cssClass: "form-group"))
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

                    using (TBody("sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    using (Tr())
                    {
                        using (Td(cssClass: "sortableHandle", style: "cursor: move")) Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", null, null, null, null, "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
                        using (Td()) { InputDate("From"); }
                        using (Td()) { InputDate("To"); }
                        using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px")) using (A(url: "#", cssClass: "close", style: "font-size: 24px; float: none", dataBind: "click: $root.RemovePeriods, visible: $root.Periods().length > 1")) Write("&times;");
                    }
                }

                using (Button(cssClass: "btn btn-default btn-sm", style: "margin-top: 10px", dataBind: "click: AddPeriods")) Write(Strings.AddComparativeColumn);
            }

            using (Div(cssClass: "form-group"))
            {
                using (Label()) Write(Strings.Footer);
                Textarea(cssClass: "form-control input-sm", style: "width: 500px; height: 100px", spellcheck: true, bind: "value: Footer");
            }

            if (Extensions.AccountCodes.AccountCodesInUse(this))
            {
                using (Div(cssClass: "checkbox"))
                using (Label())
                {
                    InputCheckbox(bind: "checked: AccountCodes");
                    Write(Strings.ShowAccountCodes);
                }
            }
        }
    }
}
