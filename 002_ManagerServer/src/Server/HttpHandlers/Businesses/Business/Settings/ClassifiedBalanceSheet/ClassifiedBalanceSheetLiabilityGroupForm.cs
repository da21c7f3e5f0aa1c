/*
 * Renders the same Position and Name form as the asset group form, but for a liability group of
 * the classified balance sheet. The bindings again match model properties by name.
 */
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ClassifiedBalanceSheet
{
	sealed class ClassifiedBalanceSheetLiabilityGroupForm : Form<ClassifiedBalanceSheetLiabilityGroup>
	{
		protected override string Text
		{
			// Unlike the asset group form, the title here is the literal "Group" rather than
			// Strings.Group.
			get { return "Group"; }
		}

		protected override void InnerGet()
		{
			using (this.Div(null, "form-group"))
			{
				using (this.Label())
					this.Write(Strings.Position);
				this.InputText(null, "form-control input-sm", null, "width: 50px; text-align: center", null, null, false, "0", "value: Position", null, false, null);
			}
			using (this.Div(null, "form-group"))
			{
				using (this.Label())
					this.Write(Strings.Name);
				this.InputText(null, "form-control input-sm", null, "width: 400px", null, null, false, null, "value: Name", null, false, null);
			}
		}
	}
}
