/*
 * Renders a form where the user picks an unpaid-invoices or transactions statement and its dates,
 * then on post redirects to the matching report. PreGet seeds defaults before InnerGet writes the
 * fields. The select and the date inputs are bound by the names StatementType, From and To, which
 * match the FormData fields that Post reads back. When a date the chosen type needs is missing,
 * Post re-renders the form instead of redirecting.
 */
using Manager;
using Manager.Globalization;
using System;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CustomerStatement
{
	internal sealed class CustomerStatementsForm : SimpleForm<CustomerStatementsForm.FormData>
	{
		public sealed class FormData
		{
			public CustomerStatementsForm.StatementType StatementType;
			public DateTime? From;
			public DateTime? To;
		}

		public enum StatementType
		{
			UnpaidInvoices,
			Transactions
		}

		protected override string Text
		{
			get
			{
				return Strings.CustomerStatements;
			}
		}

		protected override void PreGet(CustomerStatementsForm.FormData o)
		{
			// From is left null because the unpaid-invoices report uses only the end date.
			o.StatementType = CustomerStatementsForm.StatementType.UnpaidInvoices;
			o.To = new DateTime?(DateTimeWithTimeZone.Today);
		}

		protected override void InnerGet()
		{
			using (base.Div(null, "form-group", null, null, null))
			{
				using (base.Label(null, null, null, null, null, null))
				{
					base.Write(Strings.StatementType);
				}
				using (base.Div(null, "controls", null, null, null))
				{
					using (base.Select(null, null, "width: 200px", "select2value: StatementType", null, null, false, null))
					{
						// Option values are the enum member names, so the posted value must parse
						// back to StatementType, and renaming a member changes the submitted
						// string.
						base.Option(null, null, null, CustomerStatementsForm.StatementType.UnpaidInvoices.ToString(), null, Strings.UnpaidInvoices, null, null, null);
						base.Option(null, null, null, CustomerStatementsForm.StatementType.Transactions.ToString(), null, Strings.Transactions, null, null, null);
					}
				}
			}
			// The From group is visible only while the bound StatementType equals the Transactions
			// name, the same string used as that option's value.
			using (base.Div(null, "form-group", null, "visible: (StatementType() == '" + CustomerStatementsForm.StatementType.Transactions.ToString() + "')", null))
			{
				using (base.Label(null, null, null, null, null, null))
				{
					base.Write(Strings.From);
				}
				using (base.Div(null, "controls", null, null, null))
				{
					this.InputDate("From", null);
				}
			}
			using (base.Div(null, "form-group", null, null, null))
			{
				using (base.Label(null, null, null, null, null, null))
				{
					base.Write(Strings.Until);
				}
				using (base.Div(null, "controls", null, null, null))
				{
					this.InputDate("To", null);
				}
			}
		}

		protected override void Post(CustomerStatementsForm.FormData form)
		{
			// Both report types need To, so a missing To shows the form again rather than
			// redirecting.
			if (form.To == null)
			{
				this.Get();
				return;
			}
			if (form.StatementType == CustomerStatementsForm.StatementType.UnpaidInvoices)
			{
				base.Response.RedirectLocation = new CustomerStatementsUnpaidInvoices
				{
					FileID = this.FileID,
					To = form.To.Value
				}.ToUrl();
			}
			// This runs after the unpaid branch, and From is checked only here, so an
			// unpaid-invoices post with no From still redirects.
			if (form.StatementType == CustomerStatementsForm.StatementType.Transactions)
			{
				if (form.From == null)
				{
					this.Get();
					return;
				}
				base.Response.RedirectLocation = new CustomerStatementsTransactions
				{
					FileID = this.FileID,
					From = form.From.Value,
					To = form.To.Value
				}.ToUrl();
			}
		}
	}
}
