/*
 * Edits a billable expense's status, with a sales invoice link or a write-off date depending on
 * the status. PreGet first reconciles the stored status with the file's data. Invoiced is kept
 * only if the linked sales invoice still exists, and WrittenOff only if a write-off date is set;
 * otherwise the status becomes Uninvoiced. InnerGet renders a status select and two panels shown
 * through data-bind visibility. One holds an invoice autocomplete served by
 * BillableExpenseSalesInvoiceAutocomplete for the same file, the other a write-off date input.
 */
using Manager.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model.Enums;

namespace ManagerServer.HttpHandlers.Businesses.Business.BillableExpenses
{
	internal sealed class BillableExpenseForm : Form<BillableExpense>
	{
		protected override string Text => Strings.BillableExpense;

		protected override void PreGet(BillableExpense o)
		{
			// A null SalesInvoice, or one whose key matches no sales invoice in this file, demotes
			// Invoiced to Uninvoiced.
			if (o.Status == DisbursementStatus.Invoiced)
			{
				o.Status = DisbursementStatus.Uninvoiced;

				Dictionary<Guid, SalesInvoice> salesInvoices = Objects!
					.Get(FileID.Value)
					.OfType<SalesInvoice>()
					.ToDictionary(x => x.Key);

				if (o.SalesInvoice != null && salesInvoices.ContainsKey(o.SalesInvoice.Value))
				{
					o.Status = DisbursementStatus.Invoiced;
				}
			}

			// This check only ever yields WrittenOff or Uninvoiced, so the invoice check above and
			// this one never undo each other.
			if (o.Status == DisbursementStatus.WrittenOff)
			{
				o.Status = DisbursementStatus.Uninvoiced;

				if (o.WriteOffDate != null)
				{
					o.Status = DisbursementStatus.WrittenOff;
				}
			}

			// Any status other than WrittenOff gets today's date, so the hidden date field is
			// already filled if the user switches to WrittenOff.
			if (o.Status != DisbursementStatus.WrittenOff)
			{
				o.WriteOffDate = Manager.DateTimeWithTimeZone.Today;
			}
		}

		protected override void InnerGet()
		{
			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Status);
				}

				using (Div(@class: "controls"))
				{
					using (Div(style: "float: left"))
					using (Select(dataBindValue: "select2value: Status"))
					{
						// Values are enum names, the same strings the visible bindings below
						// compare Status() against.
						Option(value: DisbursementStatus.Uninvoiced.ToString(), name: Strings.Uninvoiced);
						Option(value: DisbursementStatus.WrittenOff.ToString(), name: Strings.WrittenOff);
						Option(value: DisbursementStatus.Invoiced.ToString(), name: Strings.Invoiced);
					}

					using (Div(style: "float: left; margin-left: 5px", dataBindValue: "visible: Status() == 'Invoiced'"))
					{
						InputItemAutocomplete("SalesInvoice", null, "width: 300px",
							new BillableExpenseSalesInvoiceAutocomplete
							{
								FileID = FileID
							}.ToUrl(), Strings.SalesInvoice);
					}

					using (Div(style: "float: left; margin-left: 5px", dataBindValue: "visible: Status() == 'WrittenOff'"))
					{
						InputDate("WriteOffDate", null);
					}

					// The empty clear:both div ends the float so later content sits below the
					// floated controls.
					using (Div(style: "clear: both"))
					{
					}
				}
			}
		}
	}
}
