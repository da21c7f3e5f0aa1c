/*
 * A settings form that edits one PurchaseOrderAmountsTaxInclusiveDefault object through a single
 * checkbox bound to its Value, titled with the set-default text and marked update-only.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders
{
    using Manager.Globalization;
    using Manager.Model;

    // Whether new purchase orders (and purchase invoices, debit notes) start with tax-inclusive amounts.
    class PurchaseOrderAmountsTaxInclusiveDefaultForm : Form<PurchaseOrderAmountsTaxInclusiveDefault>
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
                // The knockout checked binding ties the box to the view model's Value, so ticking
                // it stores true and clearing it stores false.
                InputCheckbox(dataBindValue: "checked: Value");
                Write(Strings.AmountsAreTaxInclusive);
            }
        }
    }
}
