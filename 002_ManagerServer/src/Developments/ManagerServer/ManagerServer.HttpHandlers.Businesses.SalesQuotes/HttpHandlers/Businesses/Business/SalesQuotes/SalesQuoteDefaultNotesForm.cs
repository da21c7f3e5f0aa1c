using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesQuotes
{
    class SalesQuoteDefaultNotesForm : Form<SalesQuoteDefaultNotes>
    {
        protected override bool IsUpdateOnly
        {
            get
            {
                return true;
            }
        }

        protected override string Text
        {
            get
            {
                return Strings.Notes;
            }
        }

        protected override void InnerGet()
        {
            using (Div(css: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                }
                Textarea(css: "form-control input-sm", style: "width: 500px; height: 100px", data: "value: Value");
            }
        }
    }

    class SalesQuoteAmountsTaxInclusiveDefaultForm : SalesInvoiceAmountsTaxInclusiveDefaultForm
    {
    }
}
