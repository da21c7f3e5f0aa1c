/*
 * Lists the sales invoices of one business file as a table by filling in Table2's hooks for the
 * title, the primary button, a notice banner, the columns and the rows. GetColumns and GetRows
 * pick custom fields with the same filter and ordering, so each custom-field cell lands under its
 * own header. Customer, From and To narrow the invoices fetched through the SalesInvoices
 * extension helper. Each row links to the invoice's edit and view handlers, and its balance cell
 * links to its transactions.
 */
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
	class SalesInvoices : Table2
	{
		protected override string GetTitle()
		{
			return Strings.SalesInvoices;
		}

		/// <summary>
		/// Customer, From and To are passed unchanged to GetSalesInvoices; Customer also prefills
		/// the recipient of a new invoice.
		/// </summary>
		public Guid? Customer;
		public DateTime? From;
		public DateTime? To;

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton()
				{
					// The referrer is a SalesInvoiceView with no Key, and AppendKeyToReferrer is
					// set so the form can add the saved invoice's key to that referrer.
					Name = Strings.NewSalesInvoice,
					HttpHandler = new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceForm()
					{
						FileID = this.FileID,
						To = this.Customer,
						Referrer = new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceView()
						{
							FileID = this.FileID
						}.ToReferrer(),
						AppendKeyToReferrer = true,
					}
				},
			};
		}

		protected override void PreGet()
		{
			// The comparison is inclusive, so a recurring invoice whose next date is today already
			// triggers the banner.
			if (this.Objects.Get(this.FileID.Value).OfType<RecurringSalesInvoice>().Count(x => x.NextInvoice <= DateTimeWithTimeZone.Today) > 0)
			{
				using (Div(style: "background-color: #ffffdb; border: 1px solid #ddd; border-radius: 3px; padding: 5px 10px; margin-bottom: 10px; font-size: 11px; color: #333"))
				{
					Write("There is at least one recurring invoice pending to be issued");

					var url = new HttpHandlers.Businesses.Business.SalesInvoices.PendingRecurringInvoices()
					{
						FileID = this.FileID
					}.ToUrl();

					using (A(url, @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
					{
						Write("Details");
					}
				}
			}
		}

		protected override Column[] GetColumns()
		{
			var columns = new List<Column>();

			columns.Add(new Column()
			{
				Name = Strings.Issue_date,
				Type = typeof(DateTime),
			});
			columns.Add(new Column()
			{
				Name = "#",
				Type = typeof(int),
			});
			columns.Add(new Column()
			{
				Name = Strings.AbbreviatedPurchaseOrderNumber,
				IsOptional = true,
				Type = typeof(int),
			});
			columns.Add(new Column()
			{
				Name = Strings.Customer
			});
			columns.Add(new Column()
			{
				Name = Strings.Description,
				IsOptional = true
			});

			// This filter and ordering must stay identical to the one at the top of GetRows, or
			// custom-field values shift under the wrong headers.
			foreach (var customField in this.Objects.Get(this.FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.SalesInvoice && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name))
			{
				columns.Add(new Column()
				{
					Name = customField.Name,
					Type = typeof(string)
				});
			}

			columns.Add(new Column()
			{
				Name = Strings.InvoiceTotal,
				Type = typeof(decimal),
				IsBold = true,
				Sum = true,
			});
			columns.Add(new Column()
			{
				Name = Strings.Balance_due,
				Type = typeof(decimal),
				IsBold = true,
				Sum = true,
			});
			columns.Add(new Column()
			{
				Name = Strings.Status,
				Type = typeof(int)
			});

			return columns.ToArray();
		}

		protected override Row[] GetRows()
		{
			// Materialised once so every row reuses the same ordered list rather than re-querying
			// per invoice.
			var customFields = this.Objects.Get(this.FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.SalesInvoice && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();

			var referrer = this.ToReferrer();

			var baseCurrency = this.GetBaseCurrencyGuid();

			var salesInvoices = ManagerServer.Extensions.SalesInvoices.GetSalesInvoices(this, this.Customer, From, To).ToArray();

			var results = new Row[salesInvoices.Length];

			for (var i = 0; i < results.Length; i++)
			{
				var salesInvoice = salesInvoices[i];

				var status = new SpanLabel();

				// The balance is checked before any due date, so overpaid or fully paid invoices
				// never show a due or overdue label. The exact-day cases come before the general
				// ranges: tomorrow before the future range, and yesterday before the overdue
				// range.
				if (salesInvoice.BalanceDue < 0)
				{
					status.Text = Strings.Overpaid;
					status.Style = SpanLabelStyle.Danger;
				}
				else if (salesInvoice.BalanceDue == 0)
				{
					status.Text = Strings.Paid_in_full;
					status.Style = SpanLabelStyle.Success;
				}
				else if (!salesInvoice.DueDate.HasValue)
				{
					status.Text = Strings.No_due_date;
					status.Style = SpanLabelStyle.Danger;
				}
				else if (salesInvoice.DueDate.Value == DateTimeWithTimeZone.Today.AddDays(1))
				{
					status.Text = Strings.Due_tomorrow;
					status.Style = SpanLabelStyle.Warning;
				}
				else if (salesInvoice.DueDate.Value > DateTimeWithTimeZone.Today)
				{
					// Integer division of the tick difference gives whole days and truncates any
					// partial day; for example, a due date three days after today yields 3 and
					// "Due in 3 days". Because tomorrow is caught above, this branch shows 2 or
					// more for whole-day dates.
					status.Text = string.Format(Strings.Due_in_XXX_days, ((salesInvoice.DueDate.Value.Ticks - DateTimeWithTimeZone.Today.Ticks) / TimeSpan.TicksPerDay).ToString());
					status.Style = SpanLabelStyle.Warning;
				}
				else if (salesInvoice.DueDate.Value == DateTimeWithTimeZone.Today)
				{
					status.Text = Strings.Due_today;
					status.Style = SpanLabelStyle.Warning;
				}
				else if (salesInvoice.DueDate.Value.AddDays(1) == Manager.DateTimeWithTimeZone.Today)
				{
					status.Text = Strings.Overdue_yesterday;
					status.Style = SpanLabelStyle.Danger;
				}
				else if (salesInvoice.DueDate.Value < DateTimeWithTimeZone.Today)
				{
					// Same tick arithmetic in reverse; for example, a due date five days ago
					// yields 5. Yesterday is caught above, so whole-day dates show 2 or more here.
					status.Text = string.Format(Strings._XXX_days_overdue, ((Manager.DateTimeWithTimeZone.Today.Ticks - salesInvoice.DueDate.Value.Ticks) / TimeSpan.TicksPerDay).ToString());
					status.Style = SpanLabelStyle.Danger;
				}

				results[i] = new Row();
				results[i].Edit = new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceForm()
				{
					FileID = this.FileID,
					Key = salesInvoice.Key,
					Referrer = referrer
				};
				results[i].View = new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceView()
				{
					FileID = this.FileID,
					Key = salesInvoice.Key
				};

				var cells = new List<Cell>();

				// Invoices dated after today are flagged.
				cells.Add(new Cell()
				{
					Value = salesInvoice.IssueDate,
					IsFlagged = salesInvoice.IssueDate > DateTimeWithTimeZone.Today
				});
				// The invoice reference fills the "#" column.
				cells.Add(new Cell()
				{
					Value = salesInvoice.Reference
				});
				cells.Add(new Cell()
				{
					Value = salesInvoice.PurchaseOrderNumber
				});
				cells.Add(new Cell()
				{
					Value = salesInvoice.CustomerName
				});
				cells.Add(new Cell()
				{
					Value = salesInvoice.Description
				});

				foreach (var customField in customFields)
				{
					// An empty string stands in when the invoice has no value or no custom-field
					// map at all, so every row keeps one cell per column.
					string value = string.Empty;

					if (salesInvoice.CustomFields != null && salesInvoice.CustomFields.ContainsKey(customField.Key))
					{
						value = salesInvoice.CustomFields[customField.Key];
					}

					cells.Add(new Cell()
					{
						Value = value
					});
				}

				// An invoice without its own currency is shown in the business's base currency.
				cells.Add(new Cell()
				{
					Value = new CurrencyAmount(salesInvoice.TotalAmount, salesInvoice.Currency ?? baseCurrency)
				});
				// The balance cell links to the invoice's transactions, with AccountCurrency set
				// on that handler.
				cells.Add(new Cell()
				{
					Value = new CurrencyAmount(salesInvoice.BalanceDue, salesInvoice.Currency ?? baseCurrency),
					HttpHandler = new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceTransactions()
					{
						FileID = FileID, 
						SalesInvoice = salesInvoice.Key, 
						AccountCurrency = true
					}
				});
				cells.Add(new Cell()
				{
					Value = status
				});

				results[i].Cells = cells.ToArray();
			}

			return results;
		}
	}
}
