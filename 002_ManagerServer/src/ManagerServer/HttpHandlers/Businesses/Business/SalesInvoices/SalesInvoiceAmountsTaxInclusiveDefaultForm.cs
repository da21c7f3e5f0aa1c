/*
 * Settings form for the single stored default of whether new sales invoices start with
 * tax-inclusive amounts. SalesInvoiceForm reads this default's Value when it fills in a new
 * invoice and links here next to its own checkbox.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using Manager.Globalization;
    using Manager.Model;

    // Whether new sales invoices (and sales quotes, credit notes, recurring invoices) start with tax-inclusive amounts.
    class SalesInvoiceAmountsTaxInclusiveDefaultForm : Form<SalesInvoiceAmountsTaxInclusiveDefault>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return Strings.SetDefault; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "checkbox"))
            using (Label())
            {
                // The checkbox is bound to the default object's Value, which the sales invoice
                // form reads as a boolean.
                InputCheckbox(dataBindValue: "checked: Value");
                Write(Strings.AmountsAreTaxInclusive);
            }
        }
    }
}
