namespace ManagerServer.HttpHandlers.Businesses.Business.Customers
{
    using System;
    using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;

    // From a customer's uninvoiced amount on the Customers list: the new sales invoice form for that customer.
    sealed class NewSalesInvoiceForm : HtmlResource
    {
        public Guid Customer;

        public override void Get()
        {
            Response.RedirectLocation = new SalesInvoiceForm
            {
                FileID = FileID,
                To = Customer,
                Referrer = new SalesInvoiceView { FileID = FileID }.ToReferrer(),
                AppendKeyToReferrer = true
            }.ToUrl();
        }
    }
}
