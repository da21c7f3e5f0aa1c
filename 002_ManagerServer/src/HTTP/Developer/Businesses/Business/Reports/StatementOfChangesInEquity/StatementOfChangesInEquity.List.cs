/*
 * Renders a business file's list of statements of changes in equity, sorted by the start of their
 * first period, with a New Report button and Edit and View links for each row. When no usable
 * report exists, only a large New Report button is shown under the heading. The accounting-method
 * column appears only when the file holds at least one sales or purchase invoice.
 */
using HttpFramework.Html;
using Manager.Globalization;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
	internal sealed class StatementOfChangesInEquityList : HtmlResource
	{
		public override void Get()
		{
			using (new Template(this, Strings.StatementOfChangesInEquity))
			{
				// Reports with null or empty Periods are dropped before sorting, because the
				// ordering and the From and To cells all read Periods[0]; a report whose first
				// period starts earlier is listed first.
				var statementOfChangesInEquityList = Objects.Get(FileID.Value)
					.OfType<Manager.Model.StatementOfChangesInEquity>()
					.Where(x => (x.Periods != null) && (x.Periods.Length > 0))
					.OrderBy(x => x.Periods[0].From)
					.ToArray();

				// Any() stops at the first match, and the purchase-invoice query runs only when no
				// sales invoice is found.
				var accountingMethod = Objects.Get(FileID.Value).OfType<Manager.Model.SalesInvoice>().Any()
					|| Objects.Get(FileID.Value).OfType<Manager.Model.PurchaseInvoice>().Any();

				using (Div(null, "panel panel-default"))
				{
					using (var Panel = Div(null, "panel-heading"))
					{
						using (Span(null, "header"))
							Write(Strings.StatementOfChangesInEquity);

						// No Key is set, which the form treats as a new report; Referrer carries
						// this page's address.
						var u = new StatementOfChangesInEquityForm()
						{
							FileID = FileID,
							Referrer = ToReferrer(),
						}.ToUrl();

						using (A(u, null, "btn btn-default btn-sm", "font-weight: bold; margin-left: 10px"))
							Write(Strings.NewReport);
					}

					if (!statementOfChangesInEquityList.Any())
					{
						using (Div(null, "well", "text-align: center; padding: 50px"))
						{
							var uri = new StatementOfChangesInEquityForm()
							{
								FileID = FileID,
								Referrer = ToReferrer(),
							}.ToUrl();

							using (A(uri, null, "btn btn-primary btn-lg", "font-weight: bold"))
								Write(Strings.NewReport);
						}

						// Returning inside the using blocks still disposes the open Div and
						// Template, so their markup is closed even though the table is skipped.
						return;
					}

					using (Table(null, "table table-striped"))
					{
						using (THead())
						using (Tr())
						{
							// Two icon headers sit over the Edit and View button cells that each
							// row writes first.
							using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
							using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-29.png");

							using (Th(null, null, "width: 1px; text-align: center; white-space: nowrap"))
								Write(Strings.From);

							using (Th(null, null, "width: 1px; text-align: center; white-space: nowrap"))
								Write(Strings.To);

							// This header and the matching row cell are gated on the same flag, so
							// the columns stay aligned.
							if (accountingMethod)
								using (Th(null, null, "width: 1px; text-align: center; white-space: nowrap"))
									Write(Strings.Accounting_Method);

							using (Th())
								Write(Strings.Description);
						}

						foreach (var sociae in statementOfChangesInEquityList)
						{
							using (Tr())
							{
								using (Td(null, null, "width: 1px"))
								{
									// Passing the report's Key makes the form edit that report
									// rather than create one.
									var uri = new StatementOfChangesInEquityForm()
									{
										FileID = FileID,
										Key = sociae.Key,
										Referrer = ToReferrer(),
									}.ToUrl();

									using (A(uri, null, "btn-xs btn-default btn"))
										Write(Strings.Edit);
								}

								using (Td(null, null, "width: 1px"))
								{
									var uri = new StatementOfChangesInEquityView()
									{
										FileID = FileID,
										Key = sociae.Key,
									}.ToUrl();

									using (A(uri, null, "btn-xs btn-default btn"))
										Write(Strings.View);
								}

								using (Td(null, null, "text-align: center; white-space: nowrap; width: 100px"))
									Write(sociae.Periods[0].From.ToLocalShortDisplayString());

								using (Td(null, null, "text-align: center; white-space: nowrap; width: 100px"))
									Write(sociae.Periods[0].To.ToLocalShortDisplayString());

								if (accountingMethod)
								{
									using (Td(null, null, "text-align: center; width: 1px; white-space: nowrap"))
									{
										// A basis that is neither Accrual nor Cash leaves the cell
										// empty.
										if (sociae.AccountingBasis == Manager.Model.Enums.AccountingBasis.Accrual)
											Write(Strings.Accrual_basis);

										if (sociae.AccountingBasis == Manager.Model.Enums.AccountingBasis.Cash)
											Write(Strings.Cash_basis);
									}
								}

								// The user-entered description is HTML-encoded, so characters such
								// as < show as text instead of being read as markup.
								using (Td())
									Write(System.Net.WebUtility.HtmlEncode(sociae.Description));
							}
						}
					}
				}
			}
		}
	}
}
