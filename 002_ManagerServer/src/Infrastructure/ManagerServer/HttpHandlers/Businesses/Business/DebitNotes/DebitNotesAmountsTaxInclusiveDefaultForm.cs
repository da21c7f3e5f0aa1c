/*
 * Reuses the purchase invoice tax-inclusive default amounts form for debit notes, adding no
 * members.
 */
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices;

namespace ManagerServer.HttpHandlers.Businesses.Business.DebitNotes
{
    class DebitNotesAmountsTaxInclusiveDefaultForm : PurchaseInvoiceAmountsTaxInclusiveDefaultForm
    {
    }
}
