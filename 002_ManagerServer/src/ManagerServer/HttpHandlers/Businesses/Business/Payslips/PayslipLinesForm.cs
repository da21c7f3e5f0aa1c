/*
 * Writes the shared part of the payslip forms as HTML whose inputs are bound to a client-side view
 * model: an employee field, then three tables for earnings, deductions and employer contributions,
 * then notes. Each table renders one template row for its list, with a drag handle, an item
 * select, a description, amount inputs and a remove link, plus a footer row with an Add line
 * button and a total the browser computes. The deductions table also holds the net pay row. A
 * tracking code column is added to earnings and contributions only when the file has tracking
 * codes.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Payslips
{
	using ManagerServer.HttpHandlers.Special;
	using Manager.Model;
	using System;
	using System.Linq;
	using Manager.Globalization;

	// The part a payslip and a recurring payslip share: the employee, the earnings, deductions and employer
	// contributions (from the payslip items) with their totals, and the notes.
	internal abstract class PayslipLinesForm<T> : Form<T> where T : Manager.Model.Object, new()
	{
		/// <summary>
		/// The bindings written here name Earnings, Deductions, Contributions, Notes and the AddX
		/// and RemoveX handlers on the root model, so that model must provide them.
		/// </summary>
		protected void WritePayslipLines()
		{
			// Read once and used by every header, row and footer below, so each table's rows keep
			// the same number of cells.
			var trackingcodes = Objects.Get<TrackingCode>(FileID.Value).OfType<TrackingCode>().Any();

			using (Div(null, "form-group"))
			{
				using (Label())
					Write(Strings.Employee);

				using (Div(null, "controls"))
				{
					// The employee is picked through an autocomplete fed by EmployeeAutocomplete's
					// URL for this file.
					InputItemAutocomplete("Employee", null, "width: 300px", new EmployeeAutocomplete { FileID = FileID }.ToUrl());
				};
			};

			// Earnings table columns: handle, item, description, qty, rate, total, optional
			// tracking code, remove.
			using (Table(null, null, "margin-left: -20px"))
			{
				using (THead())
				{
					using (Tr())
					{
						using (Th())
						{
						};

						using (Th(null, null, "text-align: left; min-width: 150px"))
						{
							using (Label())
								Write(Strings.Earnings);
						};

						using (Th(null, null, "text-align: left; min-width: 250px"))
						{
							using (Label())
								Write(Strings.Description);
						};

						using (Th(null, null, "text-align: center"))
						{
							using (Label())
								Write(Strings.Qty);
						};

						using (Th(null, null, "text-align: center"))
						{
							using (Label())
								Write(Strings.Rate);
						};

						using (Th(null, null, "text-align: center"))
						{
							using (Label())
								Write(Strings.Total);
						};

						if (trackingcodes)
						{
							using (Th(null, null, "text-align: center"))
							{
								using (Label())
									Write(Strings.TrackingCode);
							};
						};

						using (Th())
						{
						};
					};
				};

				// The body holds one template row; the sortable binding repeats it for each entry
				// in Earnings and lets rows be dragged by the '.sortableHandle' cell.
				using (TBody("sortable: { data: Earnings, options: { handle: '.sortableHandle', cursor: 'move' } }"))
				{
					using (Tr())
					{
						using (Td(null, "sortableHandle", "cursor: move"))
						{
							// The handle icon is faint at 0.25 opacity with two or more lines and
							// fully transparent with one, when there is nothing to reorder.
							Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", null, null, null, null, "style: { opacity: ($root.Earnings().length > 1) ? '0.25' : '0' }");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							// Item select bound through select2data to the line's Item, with
							// Suspense as placeholder.
							using (Select(null, null, null, "select2data: Item", null, null, false, new Tuple<string, string>("placeholder", Strings.Suspense), new Tuple<string, string>("width", "100%")))
							{
								// An empty first option lets a line have no item selected.
								Option();

								// Options are the file's earnings items sorted by name, each
								// valued by its key.
								foreach (var x in Objects.Get<PayslipEarningsItem>(FileID.Value).OfType<PayslipEarningsItem>().OrderBy(x => x.Name).ToArray())
									Option(null, null, null, x.Key.ToString(), null, x.Name);
							};
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100%; margin-bottom: 0px; line-height: 14px", null, null, false, Strings.Optional, "value: Description");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							// Units and Rate update the model on every key press (valueUpdate
							// afterkeydown), so the line total and the totals below follow while
							// typing; Units shows 1 as its placeholder.
							InputText(null, "regular form-control input-sm", null, "width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", null, null, false, "1", "value: Units, valueUpdate:'afterkeydown'");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", null, null, false, null, "value: Rate, valueUpdate:'afterkeydown'");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", null, null, true, null, "value: FormattedLineTotal");
						};

						if (trackingcodes)
						{
							using (Td(null, null, "vertical-align: top"))
							{
								// Tracking code is a hidden input bound through select2data, with
								// TrackingCodesAutocomplete's URL as its autocomplete source.
								InputHidden(null, null, null, null, "select2data: TrackingCode", null, new Tuple<string, string>("placeholder", Strings.TrackingCode), new Tuple<string, string>("width", "100%"), new Tuple<string, string>("autocomplete", new TrackingCodesAutocomplete { FileID = FileID }.ToUrl()));
							};
						};

						using (Td(null, null, "vertical-align: top; padding-left: 5px; padding-top: 5px"))
						{
							// The remove link shows only while there are two or more lines, so the
							// form never removes the last one.
							using (A("#", null, "close", "font-size: 24px; float: none", null, "click: $root.RemoveEarnings, visible: $root.Earnings().length > 1"))
								Write("&times;");
						};
					};
				};

				// Gross pay is the sum of each line's LineTotal, worked out in the browser and
				// formatted with as many decimals as getDecimals reports for the total: lines of
				// 3,000 and 200 give 3,200.
				var value = "value: function() { var total = 0; for (i = 0; i < $root.Earnings().length; i++) { total += $root.Earnings()[i].LineTotal(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";

				using (Tr())
				{
					using (Td())
					{
					};

					using (Td())
					{
						using (Button(null, "btn btn-default btn-xs", null, "click: AddEarnings"))
							Write(Strings.AddLine);
					};

					// Spans the description, qty and rate columns, so the label sits beside the
					// gross total under the Total column.
					using (Td(null, null, "text-align: right; padding-right: 10px", null, 3, null))
					{
						using (Label(null, null, "color: #999", null, null, null))
							Write(Strings.GrossPay);
					};

					using (Td())
					{
						InputText(null, "form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", null, null, true, null, value);
					};

					// Filler cell keeps the footer as wide as the header when the tracking column
					// is shown.
					if (trackingcodes)
					{
						using (Td())
						{
						};
					};

					using (Td())
					{
					};
				};
			};

			Br();
			Br();

			// Deductions table: handle, item, description, amount and remove, with no tracking
			// column; it also holds the net pay row.
			using (Table(null, null, "margin-left: -20px"))
			{
				using (THead())
				{
					using (Tr())
					{
						using (Th())
						{
						};

						using (Th(null, null, "text-align: left; min-width: 150px"))
						{
							using (Label())
								Write(Strings.Deduction);
						};

						using (Th(null, null, "text-align: left; min-width: 434px"))
						{
							using (Label())
								Write(Strings.Description);
						};

						using (Th(null, null, "text-align: center"))
						{
							using (Label())
								Write(Strings.Amount);
						};

						using (Th())
						{
						};
					};
				};

				using (TBody("sortable: { data: Deductions, options: { handle: '.sortableHandle', cursor: 'move' } }"))
				{
					using (Tr())
					{
						using (Td(null, "sortableHandle", "cursor: move"))
						{
							// Same handle fading as for earnings, driven by the number of
							// deductions.
							Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", null, null, null, null, "style: { opacity: ($root.Deductions().length > 1) ? '0.25' : '0' }");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							using (Select(null, null, null, "select2data: Item", null, null, false, new Tuple<string, string>("placeholder", Strings.Suspense), new Tuple<string, string>("width", "100%")))
							{
								Option();

								// Only deduction items are offered here, sorted by name.
								foreach (var x in Objects.Get<PayslipDeductionItem>(FileID.Value).OfType<PayslipDeductionItem>().OrderBy(x => x.Name).ToArray())
									Option(null, null, null, x.Key.ToString(), null, x.Name);
							};
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100%; margin-bottom: 0px; line-height: 14px", null, null, false, Strings.Optional, "value: Description");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", null, null, false, null, "value: Amount, valueUpdate:'afterkeydown'");
						};

						using (Td(null, null, "vertical-align: top; padding-left: 5px; padding-top: 5px"))
						{
							// As with earnings, the last deduction line can't be removed in the
							// form.
							using (A("#", null, "close", "font-size: 24px; float: none", null, "click: $root.RemoveDeductions, visible: $root.Deductions().length > 1"))
								Write("&times;");
						};
					};
				};

				// Totals each deduction's AmountAsNumber, formatted as gross pay is.
				var value = "value: function() { var total = 0; for (i = 0; i < $root.Deductions().length; i++) { total += $root.Deductions()[i].AmountAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";

				using (Tr())
				{
					using (Td())
					{
					};

					// Spans item and description; the label floats right while the Add line button
					// sits at the left of the same cell.
					using (Td(null, null, "padding-right: 10px", null, 2))
					{
						using (Label(null, null, "color: #999; float: right"))
							Write(Strings.TotalDeductions);

						using (Button(null, "btn btn-default btn-xs", null, "click: AddDeductions"))
							Write(Strings.AddLine);
					};

					using (Td())
					{
						InputText(null, "form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", null, null, true, null, value);
					};

					using (Td())
					{
					};
				};

				{
					// Net pay is gross earnings minus deductions; employer contributions are not
					// subtracted. With gross 3,200 and deductions 450 it shows 2,750. The braces
					// around it only scope netValue.
					var netValue = "value: function() { var total = 0; for (i = 0; i < $root.Earnings().length; i++) { total += $root.Earnings()[i].LineTotal(); } for (i = 0; i < $root.Deductions().length; i++) { total -= $root.Deductions()[i].AmountAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";

					using (Tr())
					{
						using (Td())
						{
						};

						using (Td(null, null, "padding-right: 10px", null, 2))
						{
							using (Label(null, null, "color: #999; float: right"))
								Write(Strings.NetPay);
						};

						using (Td())
						{
							InputText(null, "form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", null, null, true, null, netValue);
						};

						using (Td())
						{
						};
					};
				};
			};

			Br();
			Br();

			// Contributions table: like deductions, but with the optional tracking column between
			// amount and remove.
			using (Table(null, null, "margin-left: -20px"))
			{
				using (THead())
				{
					using (Tr())
					{
						using (Th())
						{
						};

						using (Th(null, null, "text-align: left; min-width: 150px"))
						{
							using (Label())
								Write(Strings.EmployerContribution);
						};

						using (Th(null, null, "text-align: left; min-width: 434px"))
						{
							using (Label())
								Write(Strings.Description);
						};

						using (Th(null, null, "text-align: center"))
						{
							using (Label())
								Write(Strings.Amount);
						};

						if (trackingcodes)
						{
							using (Th(null, null, "text-align: center"))
							{
								using (Label())
									Write(Strings.TrackingCode);
							};
						};

						using (Th())
						{
						};
					};
				};

				using (TBody("sortable: { data: Contributions, options: { handle: '.sortableHandle', cursor: 'move' } }"))
				{
					using (Tr())
					{
						using (Td(null, "sortableHandle", "cursor: move"))
						{
							Img("resources/webalys/_16px/interface-30.png", "margin-right: 4px", null, null, null, null, "style: { opacity: ($root.Contributions().length > 1) ? '0.25' : '0' }");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							using (Select(null, null, null, "select2data: Item", null, null, false, new Tuple<string, string>("placeholder", Strings.Suspense), new Tuple<string, string>("width", "100%")))
							{
								Option();

								// Only contribution items are offered here, sorted by name.
								foreach (var x in Objects.Get<PayslipContributionItem>(FileID.Value).OfType<PayslipContributionItem>().OrderBy(x => x.Name).ToArray())
									Option(null, null, null, x.Key.ToString(), null, x.Name);
							};
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100%; margin-bottom: 0px; line-height: 14px", null, null, false, Strings.Optional, "value: Description");
						};

						using (Td(null, null, "vertical-align: top"))
						{
							InputText(null, "regular form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", null, null, false, null, "value: Amount, valueUpdate:'afterkeydown'");
						};

						if (trackingcodes)
						{
							using (Td(null, null, "vertical-align: top"))
							{
								InputHidden(null, null, null, null, "select2data: TrackingCode", null, new Tuple<string, string>("placeholder", Strings.TrackingCode), new Tuple<string, string>("width", "100%"), new Tuple<string, string>("autocomplete", new TrackingCodesAutocomplete { FileID = FileID }.ToUrl()));
							};
						};

						using (Td(null, null, "vertical-align: top; padding-left: 5px; padding-top: 5px"))
						{
							// As with the other tables, the last contribution line can't be
							// removed in the form.
							using (A("#", null, "close", "font-size: 24px; float: none", null, "click: $root.RemoveContributions, visible: $root.Contributions().length > 1"))
								Write("&times;");
						};
					};
				};

				// Totals each contribution's AmountAsNumber; this total stays out of net pay.
				var value = "value: function() { var total = 0; for (i = 0; i < $root.Contributions().length; i++) { total += $root.Contributions()[i].AmountAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";

				using (Tr())
				{
					using (Td())
					{
					};

					using (Td(null, null, "padding-right: 10px", null, 2))
					{
						using (Label(null, null, "color: #999; float: right"))
							Write(Strings.TotalContributions);

						using (Button(null, "btn btn-default btn-xs", null, "click: AddContributions"))
							Write(Strings.AddLine);
					};

					using (Td())
					{
						InputText(null, "form-control input-sm", null, "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", null, null, true, null, value);
					};

					// Keeps the footer aligned with the tracking column when it is shown.
					if (trackingcodes)
					{
						using (Td())
						{
						};
					};

					using (Td())
					{
					};
				};
			};

			Br();
			Br();

			using (Div(null, "form-group"))
			{
				using (Label())
					Write(Strings.Notes);

				// Notes are bound to the model's Notes, with spellcheck on.
				Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Notes", spellcheck: true);
			};
		}
	}
}
