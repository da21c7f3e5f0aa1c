/*
 * Purchase invoices reuse the purchase order tax-inclusive default form by inheriting it without
 * adding or overriding anything.
 */
using Manager.Globalization;
using Manager.Model;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
	internal class PurchaseInvoiceAmountsTaxInclusiveDefaultForm : PurchaseOrderAmountsTaxInclusiveDefaultForm
	{
	}
}
