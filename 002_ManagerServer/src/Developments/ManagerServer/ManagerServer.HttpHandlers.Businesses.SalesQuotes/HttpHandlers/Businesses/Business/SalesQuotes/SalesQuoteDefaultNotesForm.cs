/*
 * Renders an update-only form for the default notes on sales quotes, as a labelled textarea bound
 * to Value. It also declares a tax-inclusive defaults form for sales quotes, which reuses the
 * sales invoice form unchanged.
 */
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
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                }
                // The data-bind attribute ties the textarea's contents to the Value property.
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Value");
            }
        }
    }

    class SalesQuoteAmountsTaxInclusiveDefaultForm : SalesInvoiceAmountsTaxInclusiveDefaultForm
    {
    }
}
