/*
 * Form for an inventory profit margin report's From and To dates and optional description; when no
 * Key is present, both dates start at today.
 */
using HttpFramework;
using ManagerServer.Extensions;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.InventoryProfitMargin
{
	[DynamicResource]
	sealed class InventoryProfitMarginForm : Form<Manager.Model.InventoryProfitMargin>
	{
		protected override string Text { get { return Strings.InventoryProfitMargin; } }

		protected override void PreGet(Manager.Model.InventoryProfitMargin o)
		{
			// Defaults apply only when Key has no value; otherwise From and To are left as PreGet
			// received them.
			if (!Key.HasValue)
			{
				o.From = DateTimeWithTimeZone.Today;
				o.To = DateTimeWithTimeZone.Today;
			}
		}

		protected override void InnerGet()
		{
			using (Div(@class: "form-group"))
			{
				using (Label()) Write(Strings.From);
				using (Div(@class: "controls")) { InputDate("From"); }
			}
			using (Div(@class: "form-group"))
			{
				using (Label()) Write(Strings.To);
				using (Div(@class: "controls")) { InputDate("To"); }
			}
			using (Div(@class: "form-group"))
			{
				using (Label()) Write(Strings.Description);
				// The Description box is bound to the model's Description through dataBindValue.
				InputText("Description", @class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: Description");
			}
		}
	}
}
