/*
 * Renders the shared form fields of reports over periods: accounting method (only when the file
 * has invoices) and rounding floated to the right, then title, description, a table of From–To
 * periods and the footer. The periods table is a knockout-bound list: drag rows by their handle to
 * reorder, remove any row while more than one remains, and add rows with the comparative column
 * button, all acting on the client view model's Periods array.
 */
using HttpFramework;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports
{
	// What the forms of the reports over periods (with comparative columns) share: accounting method, rounding, title,
	// description, the periods and the footer.
	internal abstract class PeriodsReportForm<T> : Form<T> where T : Manager.Model.Object, new()
	{
		protected override void InnerGet()
		{
			using (Div(null, "pull-right"))
			{
				// Only when the file has at least one sales or purchase invoice does the choice
				// between cash and accrual basis appear; otherwise AccountingBasis keeps its
				// existing value.
				if (Objects.Get(FileID.Value).OfType<SalesInvoice>().Any() || Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Any())
				{
					using (Div(null, "form-group"))
					{
						using (Label()) Write(Strings.Accounting_Method);

						using (Div(null, "controls"))
						using (var select = Select(null, null, null, "select2value: AccountingBasis"))
						{
							Option(null, null, null, AccountingBasis.Accrual.ToString(), false, Strings.Accrual_basis);
							Option(null, null, null, AccountingBasis.Cash.ToString(), false, Strings.Cash_basis);
						}
					}
				}

				using (Div(null, "form-group"))
				{
					using (Label()) Write(Strings.Rounding);

					using (Div(null, "controls"))
					using (var select = Select(null, null, null, "select2value: Rounding"))
					{
						// The option values are enum names, which is how select2value stores
						// Rounding.
						Option(null, null, null, Rounding.Off.ToString(), false, Strings.Off);
						Option(null, null, null, Rounding.On.ToString(), false, Strings.On);
					}
				}
			}

			using (Div(null, "form-group"))
			{
				using (Label()) Write("Title");
				// The form's own Text serves as the title's placeholder.
				InputText(null, "form-control input-sm", null, "width: 300px", null, null, false, Text, "value: Title");
			}

			using (Div(null, "form-group"))
			{
				using (Label()) Write(Strings.Description);
				InputText(null, "form-control input-sm", null, "width: 300px", null, null, false, Strings.Optional, "value: Description");
			}

			using (Div(null, "form-group"))
			{
				using (var table = Table(null, null, "margin-left: -20px"))
				{
					using (THead())
					using (var tr = Tr())
					{
						using (Th())
						{
						}
						using (Th())
						using (Label()) Write(Strings.From);
						using (Th())
						using (Label()) Write(Strings.To);
						using (Th())
						{
						}
					}

					// The sortable binding repeats this row for each entry of Periods, and
					// dragging the handle cell changes their order, which sets which period comes
					// first.
					using (TBody("sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
					using (Tr())
					{
						using (var td = Td(null, "sortableHandle", "cursor: move"))
						{
							// The drag icon is invisible (opacity 0) while there is only one
							// period, since there is nothing to reorder.
							Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", null, null, null, null, "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
						}

						using (Td())
							InputDate("From");

						using (Td())
							InputDate("To");

						// The remove link is hidden while only one period is left, so the form
						// never offers to remove the last one.
						using (Td(null, null, "vertical-align: top; padding-left: 5px; padding-top: 5px"))
						using (A("#", null, "close", "font-size: 24px; float: none", null, "click: $root.RemovePeriods, visible: $root.Periods().length > 1", null))
							Write("&times;");
					}
				}

				// The click binding calls AddPeriods on the view model, which adds one more
				// From–To row as a comparative column.
				using (Button(null, "btn btn-default btn-sm", "margin-top: 10px", "click: AddPeriods"))
					Write(Strings.AddComparativeColumn);
			}

			using (Div(null, "form-group"))
			{
				using (Label()) Write(Strings.Footer);
				// Unlike the capital accounts summary's form, this footer's bindings are passed by
				// name.
				Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Footer", spellcheck: true);
			}
		}
	}
}
