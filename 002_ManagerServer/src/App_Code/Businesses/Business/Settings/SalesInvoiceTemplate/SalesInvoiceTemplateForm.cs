/*
 * Edit form for the business's single invoice template, holding the invoice title, the reference
 * number prefix and the terms and payment advice text, each bound through data-bind. IsUpdateOnly
 * returns true, and the heading is the fixed English text "Invoice Template" rather than a
 * localized string.
 */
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
            using (Div(@class: "form-group"))
            {
                using (Label()) Write("Invoice title");

                // The placeholder shows the localized word for invoice as the hint when Title is
                // left blank; the prefix field below uses "#" the same way.
                InputText(@class: "form-control input-sm", style: "width: 200px", placeholder: Manager.Globalization.Strings.Invoice, dataBindValue: "value: Title");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write("Invoice number prefix");

                InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: "#", dataBindValue: "value: ReferenceNumberPrefix");
            }

            using (Div(@class: "form-group"))
            {
                using (Label(style: "width: 600px")) Write("Terms & Payment Advice");

                // The help text states this advice is printed at the bottom of unpaid or partially
                // unpaid invoices.
                Textarea(@class: "form-control input-sm", style: "width: 600px; height: 80px", dataBindValue: "value: TermsAndPaymentAdvice", autofocus: true);

                using (Span(@class: "help-block")) Write("Enter terms & payment advice as it should appear at the bottom of unpaid or partially unpaid invoices you print or send");
            }
        }
    }
}
