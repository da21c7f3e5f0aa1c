namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesInvoiceTemplate
{
    using System;
    using HttpFramework;
    using HttpFramework.Html;
    using Extensions;
    using Manager.Model;

    internal sealed class SalesInvoiceTemplateForm : Form<SalesInvoiceTemplate>
    {
        protected override bool IsUpdateOnly { get { return true; } }

        protected override string Text { get { return "Invoice Template"; } }

        protected override void InnerGet()
        {
            using (Div(cssClass: "form-group"))
            {
                using (Label()) Write("Invoice title");

                InputText(cssClass: "form-control input-sm", style: "width: 200px", placeholder: Manager.Globalization.Strings.Invoice, data: "value: Title");
            }

            using (Div(cssClass: "form-group"))
            {
                using (Label()) Write("Invoice number prefix");

                InputText(cssClass: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: "#", data: "value: ReferenceNumberPrefix");
            }

            using (Div(cssClass: "form-group"))
            {
                using (Label(style: "width: 600px")) Write("Terms & Payment Advice");

                Textarea(cssClass: "form-control input-sm", style: "width: 600px; height: 80px", data: "value: TermsAndPaymentAdvice", autofocus: true);

                using (Span(cssClass: "help-block")) Write("Enter terms & payment advice as it should appear at the bottom of unpaid or partially unpaid invoices you print or send");
            }
        }
    }
}
