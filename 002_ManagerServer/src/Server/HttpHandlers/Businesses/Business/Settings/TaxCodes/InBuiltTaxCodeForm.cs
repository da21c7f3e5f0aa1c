/*
 * Shows built-in tax codes as read-only: the form renders only a help paragraph saying they cannot
 * be edited, with no input fields.
 */
using HttpFramework.Html;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TaxCodes
{
	sealed class InBuiltTaxCodeForm : Form<InBuiltTaxCode>
	{
		protected override string Text
		{
			get { return Manager.Globalization.Strings.InBuiltTaxCode; }
		}

		protected override void InnerGet()
		{
			using (this.P(null, "help-block"))
				this.Write(Manager.Globalization.Strings.InBuiltTaxCodesCannotBeEdited);
		}
	}
}
