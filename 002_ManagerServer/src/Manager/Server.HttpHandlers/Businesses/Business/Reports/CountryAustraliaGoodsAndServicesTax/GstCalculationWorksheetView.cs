/*
 * Renders an HTML page showing an Australian GST calculation worksheet for BAS for one business
 * file. Get first settles the period and accounting basis. With a Key, they come from a saved
 * CountryAustraliaGstCalculationWorksheet, and an unknown Key redirects to the list. Without one,
 * the period runs from the earliest transaction date to today on accrual basis. It then passes
 * those values to GetGstCalculationWorksheetForAustralia and writes the returned figures as a
 * table of labelled rows. Each amount is formatted in the file's base currency.
 */
using System;
using System.Linq;
using HttpFramework;
using Manager;
using Manager.Model;
using Manager.Model.Regional.Australia;
using Manager.Model.Enums;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryAustraliaGoodsAndServicesTax
{
	/// <summary>
	/// Display a specific GST Calculation Worksheet report
	/// </summary>
	sealed class GstCalculationWorksheetView : HtmlResource
	{
		/// <summary>
		/// Selects a saved worksheet record within the current file; when null the page shows a
		/// default period instead of stored settings.
		/// </summary>
		public Guid? Key;

		/// <summary>
		/// The lookup and any redirect happen before the Template is opened, so a redirect leaves
		/// without writing any page markup.
		/// </summary>
		public override void Get()
		{
			DateTime? from;
			DateTime? to;
			// Accrual is the default; only the saved-record branch replaces it with the stored
			// basis.
			var basis = AccountingBasis.Accrual;

			// First check report data
			if (Key != null)
			{
				// SingleOrDefault returns null when no worksheet in the file has this key, and
				// throws if more than one does.
				var report = this.Objects.Get(FileID.Value).OfType<CountryAustraliaGstCalculationWorksheet>().SingleOrDefault(x => x.Key == Key);
				if (report == null)
				{
					// Sends the browser back to the worksheet list for the same file, and the
					// return stops the page from rendering with no period.
					Response.RedirectLocation = new GstCalculationWorksheetList { FileID = FileID }.ToUrl();
					return;
				}

				// A saved worksheet with no end date runs up to today; the start date is copied as
				// stored.
				to = report.To ?? Manager.DateTimeWithTimeZone.Today;
				from = report.From;
				basis = report.AccountingBasis;
			}
			else
			{
				// With no saved record the worksheet covers everything from the file's first
				// transaction through today.
				from = this.GetMinTransactionDate();
				to = Manager.DateTimeWithTimeZone.Today;
			}
			
			// Read once and reused for every amount on the page, so all figures share one currency
			// format.
			var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(this.Objects, FileID.Value);

			using (var template = new Template(this, "GST Calculation Worksheet"))
			{
				using (this.Div(@class: "panel panel-default"))
				{
					using (this.Div(@class: "panel-heading"))
					{
						using (this.Span(@class: "header")) Write("GST Calculations for BAS");
						Write("&nbsp;&nbsp;");
						{
							// Key is passed through, so the form edits this worksheet, or starts a
							// new one when Key is null; the referrer lets the form come back to
							// this view.
							var url = new GstCalculationWorksheetForm { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl();
							using (var a = this.A(url, @class: "btn btn-sm btn-default", style: "font-weight: bold")) Write(Manager.Globalization.Strings.Edit);
						}
						Write("&nbsp;");
						// Adds print and email buttons titled with the report name.
						this.WritePrintEmailButtons("GST Calculations for BAS");
					}
					
					// The report body sits inside a floated container with the id
					// printable-content, which the clear div at the end closes off.
					using (this.Div(@class: "panel-body well"))
					using (var container = this.Div("printable-content", @class: "panel float-left", style: "font-size: 12px; padding: 30px"))
					{
						// All figures on the page come from this one call, built from the settled
						// period and basis; from and to are read with Value here.
						var worksheet = ManagerServer.Extensions.GstCalculationWorksheetAustralia.GetGstCalculationWorksheetForAustralia(this, from.Value, to.Value, basis);
						// Styles are scoped to table.report. Section headings get a black band,
						// and each amount gets a bordered, right-aligned bold box.
						using (this.Style())
						{
							Write("table.report th.section { background-color: #000; color: #fff; }");
							Write("table.report td { padding-top: 5px; padding-bottom: 5px; }");
							Write("table.report td.amount div { min-width: 80px; padding: 3px; border: 1px solid #000; text-align: right; font-weight: bold; }");
							Write("table.report td.gray div { font-weight: bold; text-align: center; background-color: #ccc; padding: 5px; }");
							Write("table.report td.dollar-sign { text-align: right }");
						}

						// Each data row uses seven cells: code, description, then either "$" and
						// amount in cells three and four followed by three empty cells, or three
						// empty cells then "$" and amount in cells six and seven. That offsets
						// component lines to the left of the subtotals and totals built from them.
						using (this.Table(@class: "report"))
						{
							using (this.Tr())
							using (this.Th(@class: "header", colspan: 8))
							{
								using (this.H3(style: "font-weight: bold")) Write(this.GetBusinessName());
								using (this.H1(style: "font-weight: bold")) Write("GST calculation worksheet for BAS");
								using (this.H3(style: "font-weight: bold")) Write("From " + from.Value.ToString("MMMM d, yyyy") + " until " + to.Value.ToString("MMMM d, yyyy"));
								using (this.H3(style: "font-weight: bold"))
								{
									// Only Accrual and Cash have a label; any other basis leaves
									// this heading empty.
									if (basis == AccountingBasis.Accrual)
										Write(Manager.Globalization.Strings.Accrual_basis);
									if (basis == AccountingBasis.Cash)
										Write(Manager.Globalization.Strings.Cash_basis);
								}
							}

							using (this.Tr(@class: "line"))
							using (this.Th(colspan: 7, @class: "section"))
							{
								Write("<b>GST amounts you owe the Tax Office from sales</b>");
							}

							// G1 sits in the right-hand amount column as a total line.
							using (this.Tr())
							{
								using (this.Td()) Write("G1");
								using (this.Td()) Write("Total sales (including any GST)");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G1.ToCurrencyString(baseCurrency));
							}

							// G2, G3 and G4 use the left-hand amount column because they are the
							// parts summed into G5.
							using (this.Tr())
							{
								using (this.Td()) Write("G2");
								using (this.Td()) Write("Export sales");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G2.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G3");
								using (this.Td()) Write("Other GST-free sales");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G3.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G4");
								using (this.Td()) Write("Input taxed sales");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G4.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							// Rows with class "line" mark subtotals such as G5; the arithmetic in
							// the description text is done by the worksheet, not here.
							using (this.Tr(@class: "line"))
							{
								using (this.Td()) Write("G5");
								using (this.Td()) Write("G2 + G3 + G4");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G5.ToCurrencyString(baseCurrency));
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G6");
								// G6 is labelled G1 minus G5, e.g. G1 of 11,000 and G5 of 1,000
								// would show G6 as 10,000.
								using (this.Td()) Write("Total sales subject to GST (G1 minus G5)");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G6.ToCurrencyString(baseCurrency));
							}

							// Adjustments are shown as a separate line so G8 can be read as G6
							// plus G7.
							using (this.Tr(@class: "line"))
							{
								using (this.Td()) Write("G7");
								using (this.Td()) Write("Adjustments");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G7.ToCurrencyString(baseCurrency));
							}

							// For example, G6 of 10,000 with G7 of 500 would show G8 as 10,500.
							using (this.Tr())
							{
								using (this.Td()) Write("G8");
								using (this.Td()) Write("Total sales subject to GST after adjustments (G6 + G7)");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G8.ToCurrencyString(baseCurrency));
							}

							// GST on sales is shown as the worksheet reports it; this view does no
							// rate calculation.
							using (this.Tr())
							{
								using (this.Td()) Write("G9");
								using (this.Td()) Write("GST on sales");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G9.ToCurrencyString(baseCurrency));
							}

							// Second section: purchase figures in G10 to G20, laid out with the
							// same left/right column scheme as sales.
							using (this.Tr(@class: "line"))
							using (this.Th(colspan: 8, @class: "section"))
							{
								Write("<b>GST amounts the Tax Office owes you from purchases</b>");
							}

							// G10 and G11 are components, so they use the left-hand amount column
							// and feed G12.
							using (this.Tr())
							{
								using (this.Td()) Write("G10");
								using (this.Td()) Write("Capital purchases (including any GST)");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G10.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G11");
								using (this.Td()) Write("Non-capital purchases (including any GST)");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G11.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							// G12 is the subtotal of capital and non-capital purchases.
							using (this.Tr(@class: "line"))
							{
								using (this.Td()) Write("G12");
								using (this.Td()) Write("G10 + G11");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G12.ToCurrencyString(baseCurrency));
							}

							// G13, G14 and G15 are components of G16, the purchases deducted from
							// G12.
							using (this.Tr())
							{
								using (this.Td()) Write("G13");
								using (this.Td()) Write("Purchases for making input taxed sales");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G13.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G14");
								using (this.Td()) Write("Purchases without GST in the price");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G14.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G15");
								using (this.Td()) Write("Purchases for private use or not income tax deductible");
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G15.ToCurrencyString(baseCurrency));
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
							}

							using (this.Tr(@class: "line"))
							{
								using (this.Td()) Write("G16");
								using (this.Td()) Write("G13 + G14 + G15");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G16.ToCurrencyString(baseCurrency));
							}

							// G17 is labelled G12 minus G16, e.g. G12 of 5,500 and G16 of 500
							// would show 5,000.
							using (this.Tr())
							{
								using (this.Td()) Write("G17");
								using (this.Td()) Write("Total purchases subject to GST (G12 minus G16)");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G17.ToCurrencyString(baseCurrency));
							}

							// Purchase adjustments are added to G17 to give G19 on the next row.
							using (this.Tr(@class: "line"))
							{
								using (this.Td()) Write("G18");
								using (this.Td()) Write("Adjustments");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G18.ToCurrencyString(baseCurrency));
							}

							using (this.Tr())
							{
								using (this.Td()) Write("G19");
								using (this.Td()) Write("Total purchases subject to GST after adjustments (G17 + G18)");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G19.ToCurrencyString(baseCurrency));
							}

							// GST on purchases, taken straight from the worksheet.
							using (this.Tr())
							{
								using (this.Td()) Write("G20");
								using (this.Td()) Write("GST on purchases");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet.G20.ToCurrencyString(baseCurrency));
							}

							// Summary section repeats the BAS labels 1A and 1B and adds the net
							// result 9.
							using (this.Tr(@class: "line"))
							using (this.Th(colspan: 7, @class: "section"))
							{
								Write("<b>Summary</b>");
							}

							// 1A is labelled as GST on sales.
							using (this.Tr())
							{
								using (this.Td()) Write("1A");
								using (this.Td()) Write("GST on sales");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet._1A.ToCurrencyString(baseCurrency));
							}
							// Rows 7A and 8A appear only when the file holds the built-in tax code
							// keyed Australia_Deferred_GST_10; otherwise the summary goes straight
							// from 1A to 1B.
							if (Objects.Get(FileID.Value).OfType<InBuiltTaxCode>().SingleOrDefault(x => x.Key == Manager.Model.TaxCodes.Australia_Deferred_GST_10) != null)
							{
								using (this.Tr())
								{
									// Deferred GST amount for 7A, read from the worksheet.
									using (this.Td()) Write("7A");
									using (this.Td()) Write("Deferred GST");
									using (this.Td()) { }
									using (this.Td()) { }
									using (this.Td()) { }
									using (this.Td(@class: "dollar-sign")) Write("$");
									using (this.Td(@class: "amount"))
									using (this.Div()) Write(worksheet._7A.ToCurrencyString(baseCurrency));
								}
								using (this.Tr())
								{
									// The label text for 8A is written exactly as shown; the value
									// comes from the worksheet's _8A.
									using (this.Td()) Write("8A");
									using (this.Td()) Write("Total amount you owe the ATO (1A + 8A)");
									using (this.Td()) { }
									using (this.Td()) { }
									using (this.Td()) { }
									using (this.Td(@class: "dollar-sign")) Write("$");
									using (this.Td(@class: "amount"))
									using (this.Div()) Write(worksheet._8A.ToCurrencyString(baseCurrency));
								}
							}

							// 1B is labelled as GST on purchases.
							using (this.Tr())
							{
								using (this.Td()) Write("1B");
								using (this.Td()) Write("GST on purchases");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(worksheet._1B.ToCurrencyString(baseCurrency));
							}

							using (this.Tr())
							{
								// Read once so the label and the amount come from the same value.
								var _9 = worksheet._9;
								using (this.Td()) Write("9");
								// Only a strictly positive value is called a refund; zero and
								// negative values are labelled as a payment.
								using (this.Td()) if (_9 > 0) Write("Your refund");
								else Write("Your payment");
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td()) { }
								using (this.Td(@class: "dollar-sign")) Write("$");
								// The amount is always shown without a sign, e.g. _9 of -250 is
								// labelled "Your payment" and shows 250, while 250 shows "Your
								// refund" and 250.
								using (this.Td(@class: "amount"))
								using (this.Div()) Write(_9 < 0 ? (_9 * -1).ToCurrencyString(baseCurrency) : _9.ToCurrencyString(baseCurrency));
							}
						}

						// Clears the float set on the printable container so content after the
						// panel is not laid out beside it.
						using (this.Div(style: "clear: both")) { }
					}
				}
			}
		}
	}
}
