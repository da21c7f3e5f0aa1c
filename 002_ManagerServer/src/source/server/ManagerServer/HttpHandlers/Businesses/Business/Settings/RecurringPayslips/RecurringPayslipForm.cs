/*
 * Renders the edit form for a recurring payslip. PreGet runs only when Key has no value; it sets
 * the next issue date to today and gives each of earnings, deductions and contributions a
 * one-element array. InnerGet writes the next-date and interval inputs, then calls the shared
 * payslip-line rendering.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringPayslips
{
	using ManagerServer.HttpHandlers.Businesses.Business.Payslips;
	using ManagerServer.HttpHandlers.Special;
	using Manager.Model;
	using Manager.Model.Enums;
	using System;
	using System.Linq;
	using Manager.Globalization;

	internal sealed class RecurringPayslipForm : PayslipLinesForm<RecurringPayslip>
	{
		public Guid? Payslip;

		protected override string Text { get { return Strings.RecurringPayslip; } }

		protected override void PreGet(RecurringPayslip o)
		{
			if (!Key.HasValue)
			{
				o.NextPayslip = Manager.DateTimeWithTimeZone.Today;
				o.Earnings = new Payslip.Earned[1];
				o.Deductions = new Payslip.Deduction[1];
				o.Contributions = new Payslip.Contribution[1];
			};
		}

		protected override void InnerGet()
		{
			using (Div(null, "form-group"))
			{
				using (Label())
					Write(Strings.NextIssueDate);

				using (Div(null, "controls"))
					InputDate("NextPayslip");
			};

			using (Div(null, "form-group", "margin-right: 10px"))
			{
				using (Label())
					Write(Strings.Interval);

				using (Div(null, "controls"))
				{
					using (Table())
					{
						using (Tr())
						{
							using (Td(null, null, "padding: 0px"))
							{
								using (Div(null, "input-group"))
								{
									using (Span(null, "input-group-addon", "font-size: 12px"))
										Write(Strings.Every);

									// The text box is bound to PeriodNumber, and the select below
									// is bound to PeriodType, so together they read as "Every N
									// months" or "Every N weeks".
									InputText(null, "form-control input-sm", null, "width: 40px; text-align: center", null, null, false, "1", "value: PeriodNumber");
								};
							};

							using (Td(null, null, "padding: 0px; padding-left: 2px"))
							{
								using (Select(null, null, null, "select2value: PeriodType"))
								{
									// Option values are Period enum names from ToString(), such as
									// "Months".
									Option(null, null, null, Period.Months.ToString(), null, Strings.Months);
									Option(null, null, null, Period.Weeks.ToString(), null, Strings.Weeks);
								};
							};
						};
					};
				};
			};

			WritePayslipLines();
		}
	}
}
