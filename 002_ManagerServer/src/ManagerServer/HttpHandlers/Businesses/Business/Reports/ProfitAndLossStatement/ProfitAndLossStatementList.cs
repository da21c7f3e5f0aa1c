using HttpFramework.Html;
using Manager.Globalization;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
	// The Reports tab's profit and loss statements: their definitions, each to edit or view.
	internal sealed class ProfitAndLossStatementList : HtmlResource
	{
		public override void Get()
		{
			using (new Template(this, Strings.Profit_and_loss_statement))
			{
				var profitAndLossStatements = Objects.Get(FileID.Value)
					.OfType<Manager.Model.ProfitAndLossStatement>()
					.Where(x => (x.Periods != null) && (x.Periods.Length > 0))
					.OrderBy(x => x.Periods[0].From)
					.ToArray();

				var accountingMethod = Objects.Get(FileID.Value).OfType<Manager.Model.SalesInvoice>().Any()
					|| Objects.Get(FileID.Value).OfType<Manager.Model.PurchaseInvoice>().Any();

				using (Div(null, "panel panel-default"))
				{
					using (var Panel = Div(null, "panel-heading"))
					{
						using (Span(null, "header"))
							Write(Strings.Profit_and_loss_statement);

						var u = new ProfitAndLossStatementForm()
						{
							FileID = FileID,
							Referrer = ToReferrer(),
						}.ToUrl();

						using (A(u, null, "btn btn-default btn-sm", "font-weight: bold; margin-left: 10px"))
							Write(Strings.NewReport);
					}

					if (!profitAndLossStatements.Any())
					{
						using (Div(null, "well", "text-align: center; padding: 50px"))
						{
							var uri = new ProfitAndLossStatementForm()
							{
								FileID = FileID,
								Referrer = ToReferrer(),
							}.ToUrl();

							using (A(uri, null, "btn btn-primary btn-lg", "font-weight: bold"))
								Write(Strings.NewReport);
						}

						return;
					}

					using (Table(null, "table table-striped"))
					{
						using (THead())
						using (Tr())
						{
							using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
							using (Th(null, null, "text-align: center")) Img("resources/webalys/_16px/edition-29.png");

							using (Th(null, null, "width: 1px; text-align: center; white-space: nowrap"))
								Write(Strings.From);

							using (Th(null, null, "width: 1px; text-align: center; white-space: nowrap"))
								Write(Strings.To);

							if (accountingMethod)
								using (Th(null, null, "width: 1px; text-align: center; white-space: nowrap"))
									Write(Strings.Accounting_Method);

							using (Th())
								Write(Strings.Description);
						}

						foreach (var statement in profitAndLossStatements)
						{
							using (Tr())
							{
								using (Td(null, null, "width: 1px"))
								{
									var uri = new ProfitAndLossStatementForm()
									{
										FileID = FileID,
										Key = statement.Key,
										Referrer = ToReferrer(),
									}.ToUrl();

									using (A(uri, null, "btn-xs btn-default btn"))
										Write(Strings.Edit);
								}

								using (Td(null, null, "width: 1px"))
								{
									var uri = new ProfitAndLossStatementView()
									{
										FileID = FileID,
										Key = statement.Key,
									}.ToUrl();

									using (A(uri, null, "btn-xs btn-default btn"))
										Write(Strings.View);
								}

								using (Td(null, null, "text-align: center; white-space: nowrap; width: 100px"))
									Write(statement.Periods[0].From.ToLocalShortDisplayString());

								using (Td(null, null, "text-align: center; white-space: nowrap; width: 100px"))
									Write(statement.Periods[0].To.ToLocalShortDisplayString());

								if (accountingMethod)
								{
									using (Td(null, null, "text-align: center; width: 1px; white-space: nowrap"))
									{
										if (statement.AccountingBasis == Manager.Model.Enums.AccountingBasis.Accrual)
											Write(Strings.Accrual_basis);

										if (statement.AccountingBasis == Manager.Model.Enums.AccountingBasis.Cash)
											Write(Strings.Cash_basis);
									}
								}

								using (Td())
									Write(statement.Description);
							}
						}
					}
				}
			}
		}
	}
}
