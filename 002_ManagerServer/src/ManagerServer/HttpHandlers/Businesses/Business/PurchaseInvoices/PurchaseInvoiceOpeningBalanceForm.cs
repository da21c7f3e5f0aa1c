/*
 * Renders an update-only form for a purchase invoice's opening balance. The form has one
 * right-aligned text input under an opening-balance label, bound through its data-bind attribute
 * to ConversionBalance.
 */
using System;
using Manager.Globalization;
using Manager.Model;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
	internal sealed class PurchaseInvoiceOpeningBalanceForm : Form<PurchaseInvoice>
	{
		public Guid? Type;

		protected override string Text
		{
			get { return Strings.PurchaseInvoice; }
		}

		protected override bool IsUpdateOnly
		{
			get { return true; }
		}

		protected override void InnerGet()
		{
			using (Div(@class: "form-group"))
			{
				using (Label()) Write(Strings.Opening_balance);

				// The nowrap style keeps the inline input and anything placed beside it on one
				// line.
				using (Div(@class: "controls", style: "white-space: nowrap"))
					InputText(@class: "form-control input-sm", style: "width: 100px; margin-bottom: 0px; text-align: right; display: inline", dataBindValue: "value: ConversionBalance");
			}
		}
	}
}
