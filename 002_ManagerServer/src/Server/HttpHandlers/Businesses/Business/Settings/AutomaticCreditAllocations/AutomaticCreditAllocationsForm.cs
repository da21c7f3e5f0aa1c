/*
 * Renders a settings form with one checkbox bound to the Enabled flag of the automatic credit
 * allocation settings. The box starts checked when the setting has no value yet.
 */
using HttpFramework.Html;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.AutomaticCreditAllocations
{
	sealed class AutomaticCreditAllocationsForm : Form<Manager.Model.AutomaticCreditAllocations>
	{
		protected override bool IsUpdateOnly
		{
			get { return true; }
		}

		protected override string Text
		{
			get { return "Automatic Credit Allocations"; }
		}

		protected override void PreGet(Manager.Model.AutomaticCreditAllocations o)
		{
			// A null Enabled is shown as true, so the box renders checked until the user clears it
			// and saves.
			if (!o.Enabled.HasValue)
				o.Enabled = true;
		}

		protected override void InnerGet()
		{
			using (this.Div(null, "form-group")) 
				using (this.Div(null, "checkbox"))
				using (this.Label())
				{
					// The "checked: Enabled" binding ties the box to the model property by name,
					// so renaming Enabled means updating this string too.
					this.InputCheckbox(value: "true", dataBindValue: "checked: Enabled");
					this.Write("Enable automatic credit allocations (if this box is checked, Manager will automatically apply customer & supplier credit to outstanding invoices)");
				}
		}
	}
}
