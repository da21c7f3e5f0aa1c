/*
 * Settings form for the notes text that new sales invoices start with. SalesInvoiceForm copies its
 * Value into a new invoice's Notes and links here next to its own notes box.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using Manager.Globalization;
    using Manager.Model;

    // The notes new sales invoices (and recurring sales invoices) start with.
    sealed class SalesInvoiceDefaultNotesForm : Form<SalesInvoiceDefaultNotes>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return Strings.Notes; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                }

                // The text area is bound to the stored default's Value.
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Value");
            }
        }
    }
}
