/*
 * Renders the payslip list page for one business file: a notice when recurring payslips are due, a
 * button for creating a payslip, and a table of payslips. GetColumns and GetRows each query the
 * payslip custom fields with the same filter and the same order. Keeping those two queries
 * identical makes each custom-field cell land under its own header. Rows show payslips newest
 * first, with earnings, deductions, net pay and contributions tied to the employee's currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Payslips
{
	internal sealed class Payslips : Table2
	{
		protected override string GetTitle()
		{
			return Manager.Globalization.Strings.Payslips;
		}

		protected override void PreGet()
		{
			// The notice appears when any recurring payslip's next issue date is today or earlier.
			if (Objects.Get(FileID.Value).OfType<RecurringPayslip>().Where(x => x.NextPayslip <= Manager.DateTimeWithTimeZone.Today).Count() > 0)
				using (this.Div(null, null, @"background-color: #ffffdb; border: 1px solid #ddd; border-radius: 3px; padding: 5px 10px; margin-bottom: 10px; font-size: 11px; color: #333"))
				{
					Write($"There is at least one recurring payslip pending to be issued");
					// The Details button links to the pending recurring payslips page for the same
					// file.
					string referrer = new PendingRecurringPayslips() { FileID = FileID }.ToUrl();
					using (A(referrer, null, "btn btn-default btn-xs", "margin-left: 5px")) Write("Details");
				}
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton
				{
					Name = Manager.Globalization.Strings.NewPayslip,
					HttpHandler = new ManagerServer.HttpHandlers.Businesses.Business.Payslips.PayslipForm
					{
						FileID = FileID,
						Referrer = new PayslipView { FileID = FileID }.ToReferrer(),
						AppendKeyToReferrer = true
					}
				}
			};
		}

		protected override Column[] GetColumns()
		{
			var FirstColumns = new List<Column>()
			{
				new Column { Name = Manager.Globalization.Strings.Date, Type = typeof(DateTime) },
				new Column { Name = Manager.Globalization.Strings.Employee },
			};
			// This filter and ordering must stay identical to the one in GetRows, or custom-field
			// values would shift under the wrong headers.
			var CustomFieldColumns = (from x in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.Payslip && x.DisplayOnList) orderby x.Position, x.Name select new Column { Name = x.Name }).ToArray();
			var LastColumns = new List<Column>()
			{
				new Column { Name = Manager.Globalization.Strings.GrossPay, Type = typeof(Decimal) },
				new Column { Name = Manager.Globalization.Strings.Deduction, Type = typeof(Decimal) },
				new Column { Name = Manager.Globalization.Strings.NetPay, Type = typeof(Decimal), IsBold = true },
				new Column { Name = Manager.Globalization.Strings.Contribution, Type = typeof(Decimal) },
			};
			var columnsList = new List<Column>();
			columnsList.AddRange(FirstColumns);
			columnsList.AddRange(CustomFieldColumns);
			columnsList.AddRange(LastColumns);
			return columnsList.ToArray();
		}

		protected override Row[] GetRows()
		{
			// Same query as in GetColumns, so the cell order matches the header order.
			var CustomFieldColumns = (from x in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.Payslip && x.DisplayOnList) orderby x.Position, x.Name select x).ToArray();
			var referrer = ToReferrer();
			var currentUserBaseCurrency = this.GetBaseCurrencyGuid();
			var decimals = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;
			var sourceList = (from x in Objects.Get(FileID.Value).OfType<Payslip>()
							  orderby x.Date descending
							  select x).ToArray();

			// Keyed by employee key for lookups in the loop; ToDictionary throws if two employees
			// share a key.
			var employees = Objects.Get(FileID.Value).OfType<Employee>().ToDictionary(x => x.Key);
			var rows = new Row[sourceList.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				var item = sourceList[i];
				String employeeName = null;
				// A payslip with no employee, or with an employee key that is missing from the
				// file, gets a null name instead of failing.
				if (item.Employee != null && employees.ContainsKey(item.Employee.Value)) employeeName = employees[item.Employee.Value].Name;

				Guid? employeeCurrency = null;
				// Currency stays null unless a base currency is known and the employee exists; an
				// employee with no currency of their own falls back to the base currency.
				if (currentUserBaseCurrency != null && item.Employee != null && employees.ContainsKey(item.Employee.Value))
					employeeCurrency = employees[item.Employee.Value].Currency ?? currentUserBaseCurrency;

				rows[i] = new Row
				{
					Edit = new PayslipForm
					{
						FileID = FileID,
						Key = item.Key,
						Referrer = referrer
					},
					View = new PayslipView
					{
						FileID = FileID,
						Key = item.Key
					}
				};
				// Each earning is rounded to the culture's decimal digits before summing, and a
				// null Units counts as 1. For example, rate 10.005 with null units and 2 decimals
				// gives 10.01.
				var earnings = (item.Earnings ?? new Manager.Model.Payslip.Earned[0]).Sum(x => Math.Round(x.Rate * (x.Units ?? 1), decimals, MidpointRounding.AwayFromZero));
				var deductions = (item.Deductions ?? new Manager.Model.Payslip.Deduction[0]).Sum(x => x.Amount);
				// Net pay is earnings minus deductions; contributions are shown separately and do
				// not affect it.
				var net = earnings - deductions;
				var contributions = (item.Contributions ?? new Manager.Model.Payslip.Contribution[0]).Sum(x => x.Amount);

				var cells = new List<Cell>();
				// Payslips dated after today are flagged.
				cells.Add(new Cell { Value = item.Date, IsFlagged = item.Date > Manager.DateTimeWithTimeZone.Today });
				cells.Add(new Cell { Value = employeeName });
				foreach (var CustomFieldColumn in CustomFieldColumns)
				{
					// A missing value becomes an empty cell, so the row keeps one cell per column.
					string CustomFieldValue = string.Empty;
					if (item.CustomFields != null && item.CustomFields.ContainsKey(CustomFieldColumn.Key))
						CustomFieldValue = item.CustomFields[CustomFieldColumn.Key];
					cells.Add(new Cell { Value = CustomFieldValue });
				}
				cells.Add(new Cell { Value = new CurrencyAmount(earnings, employeeCurrency) });
				cells.Add(new Cell { Value = new CurrencyAmount(deductions, employeeCurrency) });
				cells.Add(new Cell { Value = new CurrencyAmount(net, employeeCurrency) });
				cells.Add(new Cell { Value = new CurrencyAmount(contributions, employeeCurrency) });
				rows[i].Cells = cells.ToArray();
			}

			return rows;
		}
	}
}
