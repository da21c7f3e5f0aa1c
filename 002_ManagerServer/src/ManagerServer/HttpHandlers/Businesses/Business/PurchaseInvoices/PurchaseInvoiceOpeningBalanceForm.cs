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
			using (Div(Class: "form-group"))
			{
				using (Label()) Write(Strings.Opening_balance);

				using (Div(Class: "controls", Style: "white-space: nowrap"))
					InputText(Class: "form-control input-sm", Style: "width: 100px; margin-bottom: 0px; text-align: right; display: inline", Name: "ConversionBalance");
			}
		}
	}
}
