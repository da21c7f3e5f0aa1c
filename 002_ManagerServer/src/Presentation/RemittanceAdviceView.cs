/*
 * Renders a printable remittance advice for one supplier payment. Get reads the supplier, business
 * details, envelope padding and logo from the business file, and gathers accrual-basis general
 * ledger entries dated up to Date. It then writes an HTML panel with print and email buttons,
 * sender and recipient blocks, and a table of the invoices paid. Per-invoice totals and
 * outstanding balances are computed from all entries before the list is narrowed to the one
 * transaction, so each row can show both the invoice's full value and what remains after every
 * payment up to Date.
 */
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.RemittanceAdvice
{
	[DynamicResource]
	sealed class RemittanceAdviceView : HtmlResource
	{
		/// <summary>
		/// Key of the ledger transaction being advised; only its entries for this supplier end up
		/// in the table.
		/// </summary>
		public Guid Transaction;
		public Guid Supplier;
		/// <summary>
		/// Inclusive cut-off for the ledger entries, also printed as the payment date.
		/// </summary>
		public DateTime Date;

		public override void Get()
		{
			using (new Template(this, Strings.RemittanceAdvice))
			{
				// Single throws unless exactly one supplier in the file has this key.
				var supplier = Objects.Get(FileID.Value).OfType<Supplier>().Single(x => x.Key == Supplier);
				var template = Objects.Get(FileID.Value).OfType<SalesInvoiceTemplate>().FirstOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceTemplate);
				// Missing business details or envelope settings fall back to fresh instances, so
				// later reads of their properties need no null checks.
				var businessDetails = (Objects.Get(FileID.Value).OfType<BusinessDetails>().FirstOrDefault(x => x.Key == Manager.Serialization.BusinessDetails) ?? new BusinessDetails());
				var envelope = (Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope());

				// The query is deferred; each query built from it below runs against the full
				// ledger up to Date.
				var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual).Where(x => x.Date <= Date);

				// Invoice total per purchase invoice: only accounts payable entries of
				// purchase-invoice type, summed and negated. An invoice posting -100 to accounts
				// payable gets a total of 100.
				var balances = transactions.Where(x => x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice.HasValue && x.Type == TransactionType.PurchaseInvoice).GroupBy(x => x.PurchaseInvoice.Value).ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount) * -1);
				// Still owing per invoice: every accounts payable entry up to Date, payments
				// included, summed and negated. The -100 invoice plus a +40 payment gives 60. Both
				// dictionaries must be built before the reassignments below, which drop the other
				// transactions' entries.
				var amounts = transactions.Where(x => x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice.HasValue).GroupBy(x => x.PurchaseInvoice.Value).ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount) * -1);

				// ToArray fixes the narrowed set, so the row loop and the final Sum do not re-run
				// the ledger query.
				transactions = transactions.Where(x => x.Key == Transaction && x.Supplier == Supplier && x.AccountAmount != 0).ToArray();

				// Accounts payable entries become invoice rows; supplier credit entries are folded
				// into one line.
				transactions = transactions.Where(x => x.Account == ChartOfAccounts.AccountsPayable || x.Account == ChartOfAccounts.SupplierCredits).ToArray();

				var currency = BaseCurrencyExtensions.GetBaseCurrencyGuid(this);
				// The supplier's own currency overrides the base currency; with no base currency
				// this is null.
				var supplierCurrency = (currency.HasValue ? (supplier.Currency ?? currency.Value) : new Guid?());
				// Gives the issue date and reference for each row's invoice; the indexer throws if
				// a row's invoice is not in the file.
				var elements = Objects.Get(FileID.Value).OfType<PurchaseInvoice>().ToDictionary(x => x.Key);

				// A blank stored business name falls back to the name from BusinessName for the
				// sender block.
				if (String.IsNullOrWhiteSpace(businessDetails.BusinessName))
				{
					businessDetails.BusinessName = BusinessName.GetBusinessName(this);
				}

				using (Div(@class: "panel panel-default"))
				{
					using (Div(@class: "panel-heading"))
					{
						using (Span(@class: "header", style: "margin-right: 10px")) Write(Strings.RemittanceAdvice);

						var emailTemplate = this.GetEmailTemplate(Manager.Serialization.EmailTemplateRemittanceAdvice);

						// The buttons are prefilled with the remittance-advice email template and
						// the supplier's email address.
						PrintEmailButtons.WritePrintEmailButtons(this, emailTemplate.Subject, supplier.Email, emailTemplate.Body);
					}

					using (Div(@class: "panel-body well"))
					{
						using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
						{
							// The print rule left-aligns frame headings, and the invoice-lines
							// classes pad the cells of the table below.
							using (Style())
							{
								Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
								Write("table.invoice-lines td.center { padding: 5px }");
								Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
								Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
							}

							using (Div(style: "line-height: 175%"))
							{
								using (Div(style: "float: right"))
								{
									var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
									// A logo is drawn only when it has non-empty content.
									if (logo != null && logo.Content != null && logo.Content.Length > 0)
									{
										Img(new BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), "max-width: 300px; max-height: 150px");
									}
								}

								using (H1(style: "float: left; margin-bottom: 20px; margin-top: 0px"))
								{
									Write(Strings.RemittanceAdvice);
								}

								// Spacer height is 20px plus the envelope's vertical padding, so a
								// padding of 15 gives 35px before the address.
								var customerHeight = 20;
								if (envelope.CustomerAddressVerticalPadding.HasValue)
								{
									customerHeight += envelope.CustomerAddressVerticalPadding.Value;
								}

								using (Div(style: "clear: both; height: " + customerHeight + "px")) { }

								var name = supplier.Name;
								var address = supplier.Address;
								// The recipient block is skipped only when both name and address
								// are blank.
								if (!(String.IsNullOrWhiteSpace(name) && String.IsNullOrWhiteSpace(address)))
								{
									// The "To" label column is 10px plus the envelope's horizontal
									// padding wide.
									int customerWidth = 10;
									if (envelope.CustomerAddressHorizontalPadding.HasValue)
									{
										customerWidth += envelope.CustomerAddressHorizontalPadding.Value;
									}

									using (Div(style: "float: left; padding-right: " + customerWidth + "px"))
									{
										Write("<b>" + Strings.To + "</b>");
									}

									using (Div(style: "float: left; max-width: 250px"))
									{
										if (!String.IsNullOrWhiteSpace(name))
										{
											Write(System.Net.WebUtility.HtmlEncode(name));
										}

										if (!String.IsNullOrWhiteSpace(address))
										{
											Br();
											// Encoding comes before the newline replacement, so
											// the address text is escaped while the inserted <br
											// /> tags stay as markup.
											Write(System.Net.WebUtility.HtmlEncode(address).Replace("\n", "<br />"));
										}
									}
								}

								using (Div(style: "float: right; max-width: 200px"))
								{
									Write("<b>" + businessDetails.BusinessName + "</b>");

									if (!String.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation))
									{
										Br();
										Write(businessDetails.BusinessContactInformation.Replace("\n", "<br />"));
									}

									if (!String.IsNullOrWhiteSpace(businessDetails.BusinessIdentifier))
									{
										Br();
										Write(businessDetails.BusinessIdentifier);
									}
								}

								using (Div(style: "float: right; padding-right: 50px"))
								{
									Write("<b>" + Strings.PaymentDate + "</b>");
									Br();
									Write(Date.ToLocalShortDisplayString());
								}
							}

							using (Div(style: "clear: both")) { }

							using (Table(@class: "invoice-lines", style: "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000"))
							{
								using (THead())
								using (Tr())
								{
									using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center; white-space: nowrap")) Write("<b>" + Strings.InvoiceDate + "</b>");
									using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left; white-space: nowrap")) Write("<b>" + Strings.Reference + "</b>");
									using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center; white-space: nowrap")) Write("<b>" + Strings.InvoiceTotal + "</b>");
									using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center; white-space: nowrap")) Write("<b>" + Strings.Amount_paid + "</b>");
									using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 1px; text-align: center; white-space: nowrap; border-right: 1px solid #000")) Write("<b>" + Strings.StillOwing + "</b>");
								}

								using (TBody())
								{
									// creditTotal collects supplier credits; tr counts rendered
									// data rows, invoice and credit alike.
									var creditTotal = 0m;
									var tr = 0;

									foreach (var t in transactions)
									{
										// Credit entries get no row of their own; they only add to
										// creditTotal.
										if (t.Account == ChartOfAccounts.SupplierCredits)
										{
											creditTotal += t.AccountAmount;
											continue;
										}

										using (Tr())
										{
											using (Td(@class: "center", style: "border-left: 1px solid #000; text-align: center")) Write(elements[t.PurchaseInvoice.Value].IssueDate.ToLocalShortDisplayString());
											using (Td(@class: "description", style: "border-left: 1px solid #000")) Write(Strings.Invoice + " #" + elements[t.PurchaseInvoice.Value].Reference);
											// The invoice total cell stays empty when the invoice
											// has no purchase-invoice-type payable entry up to
											// Date.
											using (Td(@class: "amount", style: "border-left: 1px solid #000")) if (balances.ContainsKey(t.PurchaseInvoice.Value)) Write(balances[t.PurchaseInvoice.Value].ToCurrencyString(supplierCurrency, true));
											// Amount paid is this transaction's own accounts
											// payable entry for the invoice.
											using (Td(@class: "amount", style: "border-left: 1px solid #000; font-weight: bold")) Write(t.AccountAmount.ToCurrencyString(supplierCurrency, true));
											using (Td(@class: "amount", style: "border-left: 1px solid #000; border-right: 1px solid #000")) Write(amounts[t.PurchaseInvoice.Value].ToCurrencyString(supplierCurrency, true));
										}

										tr++;
									}

									// All credits appear as a single row, with dashes in every
									// column except the amount.
									if (creditTotal != 0)
									{
										using (Tr())
										{
											using (Td(@class: "center", style: "border-left: 1px solid #000; text-align: center")) Write("-");
											using (Td(@class: "description", style: "border-left: 1px solid #000")) Write("-");
											using (Td(@class: "amount", style: "border-left: 1px solid #000")) Write("-");
											using (Td(@class: "amount", style: "border-left: 1px solid #000; font-weight: bold")) Write(creditTotal.ToCurrencyString(supplierCurrency, true));
											using (Td(@class: "amount", style: "border-left: 1px solid #000; font-weight: bold; border-right: 1px solid #000")) Write("-");
										}

										tr++;
									}

									// An empty bordered row closes the table frame under the data
									// rows.
									using (Tr())
									{
										using (Td(style: "border-bottom: 1px solid #000; border-left: 1px solid #000")) Write("&nbsp;");
										using (Td(style: "border-bottom: 1px solid #000; border-left: 1px solid #000")) Write("&nbsp;");
										using (Td(style: "border-bottom: 1px solid #000; border-left: 1px solid #000")) Write("&nbsp;");
										using (Td(style: "border-bottom: 1px solid #000; border-left: 1px solid #000")) Write("&nbsp;");
										using (Td(style: "border-bottom: 1px solid #000; border-left: 1px solid #000; border-right: 1px solid #000")) Write("&nbsp;");
									}

									// The total row appears only with two or more rows; colspan 3
									// places it under the Amount paid column.
									if (tr > 1)
									{
										using (Tr())
										{
											using (Td(colspan: 3)) { }
											// The sum covers both the invoice entries and the
											// credits, since transactions holds both accounts.
											using (Td(@class: "amount", style: "border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; font-weight: bold")) Write(transactions.Sum(x => x.AccountAmount).ToCurrencyString(supplierCurrency, true));
											using (Td()) { }
										}
									}
								}
							}

						}
					}
				}
			}
		}
	}
}
