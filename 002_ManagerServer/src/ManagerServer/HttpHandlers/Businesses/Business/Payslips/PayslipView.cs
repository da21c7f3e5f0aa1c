/*
 * Renders one payslip as an HTML page. It finds the payslip by key among the business file's
 * objects and redirects to the payslips list if none matches. Otherwise it builds lookup
 * dictionaries for earning, deduction and contribution items and for employees, and writes a
 * toolbar with edit, clone, print and email buttons. It then writes a printable document: logo,
 * employee address, business details, a lines table that works out gross and net pay, notes, and
 * custom fields. Every object read comes from Objects.Get(FileID.Value), so all data belongs to
 * the same business file.
 */
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using HttpFramework.Html;
using Manager;
using MarkdownSharp;

namespace ManagerServer.HttpHandlers.Businesses.Business.Payslips
{
	/// <summary>
	/// The view payslip resource.
	/// </summary>
	internal sealed class PayslipView:HtmlResource
	{
		/// <summary>
		/// The unique key of the payslip.
		/// </summary>
		public Guid Key;

		/// <summary>
		/// Implementes the HTTP GET method.
		/// </summary>
		public override void Get ()
		{
			// Everything below is written inside this template, and because it is a using block,
			// the early return on the redirect path still disposes it.
			using (var template = new Template (this, Strings.Payslip)) {
				// retrieve the payslip
				var item =
					Objects.Get (FileID.Value).OfType<Payslip> ()
						.SingleOrDefault<Payslip> (x => x.Key == this.Key);
				
				// redirect to the payslips list if we couldn't find the specified object
				if (item == null) {
					// Returning right after setting RedirectLocation leaves the page body empty.
					// SingleOrDefault means two payslips sharing this key would throw rather than
					// redirect.
					Response.RedirectLocation = new Payslips { FileID = FileID }.ToUrl ();
					return;
				}

				// retrieve our lookup lists
				var earningsLookup = Objects.Get (FileID.Value).OfType<PayslipEarningsItem> ().ToDictionary (x => x.Key);
				// Like the earnings lookup above, ToDictionary throws if two objects share a Key.
				// These lookups let a line with no description of its own fall back to its item's
				// name.
				var deductionLookup = Objects.Get (FileID.Value).OfType<PayslipDeductionItem> ().ToDictionary (x => x.Key);
				var contributionLookup = Objects.Get (FileID.Value).OfType<PayslipContributionItem> ().ToDictionary (x => x.Key);
				// This dictionary is the only source of the employee's email, currency, name,
				// address and custom fields, so each use checks both HasValue and ContainsKey
				// before indexing.
				var employees = Objects.Get (FileID.Value).OfType<Employee> ().ToDictionary (x => x.Key);

				// Supplies the business name, contact information and identifier shown in the
				// right-hand block of the header.
				var businessDetails = this.GetBusinessDetails ();

				// retrieve the window faced envelope
				var envelope = Objects.Get (FileID.Value).OfType<WindowFacedEnvelope> ().FirstOrDefault (x => x.Key == Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope ();

				// get the employee's email address if they exist
				var employeeEmail = "";
				// The payslip's employee reference is optional and may name a key that is not in
				// the dictionary. In either case the email stays empty and the email button gets
				// no recipient.
				if (item.Employee.HasValue && employees.ContainsKey (item.Employee.Value)) {
					employeeEmail = employees [item.Employee.Value].Email;
				}

				// get the base currency decimal digits
				var currency = this.GetBaseCurrencyGuid ();
				// The employee's own currency replaces the base currency only when a base currency
				// is set. If GetBaseCurrencyGuid returns null, currency stays null even when the
				// employee has one. A null employee currency keeps the base currency through the
				// ?? operator.
				if (currency.HasValue && item.Employee.HasValue && employees.ContainsKey(item.Employee.Value)) {
					currency = employees [item.Employee.Value].Currency ?? currency;
				}
				// The resulting digit count is used to round every earnings line before it is
				// added to gross pay.
				var decimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits (currency);

				// start outputting html
				using (this.Div (null, "panel panel-default")) {
					// Heading strip: the title, then Edit, Clone and the print/email buttons,
					// separated by non-breaking spaces.
					using (this.Div (null, "panel-heading")) {
						using (this.Span (null, "header"))
							Write (Strings.Payslip);
						Write ("&nbsp;&nbsp;");
						// The Edit link carries this page as its referrer, together with the
						// payslip's Key.
						var url = new PayslipForm { FileID = FileID, Key = Key, Referrer = this.ToReferrer () }.ToUrl ();
						using (this.A (url, null, "btn btn-default btn-sm", "font-weight: bold"))
							Write (Strings.Edit);
						Write ("&nbsp;");
						// Clone opens the form without a Key but with Source set to this payslip.
						// Its referrer is a PayslipView that has no Key, and AppendKeyToReferrer
						// is set.
						url = new PayslipForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new PayslipView {FileID = FileID}.ToReferrer (), Source = Key }.ToUrl ();
						using (this.A (url, null, "btn btn-default btn-sm", "font-weight: bold"))
							Write (Strings.Clone);
						Write ("&nbsp;");
						var emailTemplate = this.GetEmailTemplate (Serialization.EmailTemplatePayslip);
						// The payslip email template supplies the subject and body, and the
						// recipient is the employee email found above, or an empty string.
						this.WritePrintEmailButtons (emailTemplate.Subject, employeeEmail, emailTemplate.Body);
					}

					// output the main document
					using (this.Div (null, "panel-body well")) {
						// main page
						using (this.Div ("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px")) {
							using (Style ()) {
								// These rules apply only to the printable-content block and its
								// invoice-lines table.
								Write ("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
								Write ("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
								Write ("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: center; width: 100px }");
							}

							// retrieve the employee
							var employee = (item.Employee.HasValue && employees.ContainsKey (item.Employee.Value)) ? employees [item.Employee.Value] : null;

							// create a markdown converter for custom payslip fields
							var markdown = new Markdown { AutoNewLines = true, StrictBoldItalic = true };

							// header block
							using (this.Div (null, null, "line-height: 175%")) {
								// print the logo
								var logos = Objects.Get (FileID.Value).OfType<Logo>().FirstOrDefault ();
								// Only the first Logo object is considered, and it is shown only
								// when its content is non-empty. The image is floated right, so
								// the header text flows beside it.
								if (logos != null && logos.Content != null && logos.Content.Length > 0) {
									using (this.Div (null, null, "float: right"))
										Img (new BusinessLogo { FileID = FileID, Key = logos.Key }.ToUrl (), "max-width: 300px; max-height: 150px");
								}

								// heading
								using (H1 (null, null, "margin-bottom: 20px; margin-top: 0px"))
									Write (Strings.Payslip);

								// employee address block
								var customerAddressVerticalPadding = 20;
								// The address offset is 20px plus any envelope adjustment. For
								// example, an envelope value of 15 gives padding-top: 35px. With
								// no stored envelope, the default object is used and the padding
								// stays at 20.
								if (envelope.CustomerAddressVerticalPadding.HasValue)
									customerAddressVerticalPadding += envelope.CustomerAddressVerticalPadding.Value;
								// This empty div clears the floated logo and pushes the address
								// block down by the computed padding.
								using (this.Div (null, null, "clear: both; padding-top: " + customerAddressVerticalPadding + "px")) {
								}
								var employeeName = (item.Employee.HasValue && employees.ContainsKey (item.Employee.Value)) ? employees [item.Employee.Value].Name : null;
								var employeeAddress = (employee != null) ? employee.Address : null;

								// The "To" label and address are written only when the name or the
								// address has non-blank text.
								if (!string.IsNullOrWhiteSpace (employeeName) || !string.IsNullOrWhiteSpace (employeeAddress)) {
									var customerAddressHorizontalPadding = 10;
									if (envelope.CustomerAddressHorizontalPadding.HasValue)
										customerAddressHorizontalPadding += envelope.CustomerAddressHorizontalPadding.Value;

									// The horizontal gap works like the vertical one: a base of
									// 10px plus the envelope's horizontal adjustment.
									using (this.Div (null, null, "float: left; padding-right: " + customerAddressHorizontalPadding + "px; line-height: 175%; font-size: 13px")) {
										Write ("<b>" + Strings.To + "</b>");
									}

									using (this.Div (null, null, "float: left; max-width: 250px; line-height: 175%; font-size: 13px")) {
										if (!string.IsNullOrWhiteSpace (employeeName))
											Write (System.Net.WebUtility.HtmlEncode (employeeName));
										if (!string.IsNullOrWhiteSpace (employeeAddress)) {
											Br ();
											// The address is HTML-encoded before newlines are
											// replaced, so the inserted <br /> tags survive while
											// the user's own text is escaped.
											Write (System.Net.WebUtility.HtmlEncode (employeeAddress).Replace ("\n", "<br />"));
										}
									}
								}

								// my information
								using (this.Table (null, null, "float: right")) {
									using (this.Tr ()) {
										// Left cell of the right-floated table: the payslip date,
										// separated from the business details by a vertical rule.
										using (this.Td (null, null, "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top")) {
											using (this.Div ()) {
												Write ("<b>" + Strings.Date + "</b>");
												Br ();
												Write (item.Date.ToLocalShortDisplayString ());
											}
										}
										using (this.Td (null, null, "padding-left: 20px; vertical-align: top")) {
											Write ("<b>" + businessDetails.BusinessName + "</b>");
											if (!string.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation)) {
												Br ();
												Write(businessDetails.BusinessContactInformation.Replace ("\n", "<br />"));
											}
											if (!string.IsNullOrWhiteSpace (businessDetails.BusinessIdentifier)) {
												Br ();
												Write (businessDetails.BusinessIdentifier);
											}
										}
									}
								}
							}

							// separator
							using (this.Div (null, null, "clear: both")) {
							}

							// The Qty and Rate columns appear only if at least one earnings line
							// has Units. The same flag sets the summary rows' colspan to 3, or to
							// none when the table has just two columns.
							var showUnits = item.Earnings.Any (x => x.Units.HasValue);

							// panel for lines
							using (Table (null, "invoice-lines", "width: 100%; margin-top: 40px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000")) {
								// table header
								using (THead ()) {
									using (Tr ()) {
										using (Th (null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; text-align: left; padding-left: 10px"))
											Write ("<b>" + Strings.Description + "</b>");
										if (showUnits) {
											using (Th (null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 40px; text-align: center"))
												Write ("<b>" + Strings.Qty + "</b>");
										}
										if (showUnits) {
											using (Th (null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 40px; text-align: center"))
												Write ("<b>" + Strings.Rate + "</b>");
										}
										using (Th (null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 40px; text-align: center"))
											Write ("<b>" + Strings.Total + "</b>");
									}
								}

								// add earnings
								var grossPay = 0m;
								// grossPay collects the rounded line amounts, and the deduction
								// loop then reduces it to net pay.
								using (TBody (null)) {
									foreach (var saleItem in item.Earnings) {
										using (Tr ()) {
											using (Td (null, "description", "border-left: 1px solid #000")) {
												if (!string.IsNullOrWhiteSpace (saleItem.Description)) {
													Write (System.Net.WebUtility.HtmlEncode (saleItem.Description));
												} else if (saleItem.Item.HasValue && earningsLookup.ContainsKey (saleItem.Item.Value)) {
													// When a line has no description, its linked
													// earnings item's name is used. Failing both, the
													// generic Earnings label is shown.
													Write (earningsLookup [saleItem.Item.Value].Name);
												} else {
													Write (Strings.Earnings);
												}
											}

											if (showUnits) {
												using (Td (null, "amount", "border-left: 1px solid #000; vertical-align: top; text-align: center; white-space: nowrap")) {
													if (saleItem.Units.HasValue)
														Write (saleItem.Units.Value.ToNumberString ());
												}
												using (Td (null, "amount", "border-left: 1px solid #000; vertical-align: top; text-align: right")) {
													if (saleItem.Units.HasValue)
														Write (saleItem.Rate.ToCurrencyString (currency, false));
												}
											}

											// Lines without Units count as one unit at the line's
											// Rate. The product is rounded to the currency's
											// digits, with midpoints rounded away from zero. For
											// example, with 2 digits, 1 × 10.005 gives 10.01, not
											// 10.00.
											var amount = Math.Round ((saleItem.Units ?? 1m) * saleItem.Rate, decimalDigits, MidpointRounding.AwayFromZero);
											grossPay += amount;
											using (Td (null, "amount", "border-left: 1px solid #000; vertical-align: top; text-align: right")) {
												// A zero amount leaves its cell blank, though it
												// still adds zero to the total.
												if (amount != 0m)
													Write (amount.ToCurrencyString (currency, false));
											}
										}
									}

									// final separator
									using (Tr ()) {
										// A blank row that pads the bottom of the lines table
										// before the totals. Its columns match the header,
										// including the optional Qty and Rate cells.
										using (Td (null, "description", "border-left: 1px solid #000")) {
											Write ("&nbsp;");
										}
										if (showUnits) {
											using (Td (null, "amount", "border-left: 1px solid #000; vertical-align: top; text-align: right; white-space: nowrap")) {
												Write ("&nbsp;");
											}
										}
										if (showUnits) {
											using (Td (null, "amount", "border-left: 1px solid #000; vertical-align: top; text-align: right")) {
												Write ("&nbsp;");
											}
										}
										using (Td (null, "amount", "border-left: 1px solid #000; vertical-align: top; text-align: right")) {
											Write ("&nbsp;");
										}
									}

									// gross pay
									using (Tr ()) {
										// With units shown, the label spans the description, Qty
										// and Rate columns, so the amount lands under Total.
										using (Td (null, "description", "border-top: 1px solid #000; text-align: right; padding-right: 10px", null, showUnits ? 3 : (int?)null)) {
											Write (Strings.GrossPay);
										}
										using (Td (null, "amount", "border: 1px solid #000; vertical-align: top; text-align: right"))
											Write (grossPay.ToCurrencyString (currency, true));
									}

									// deductions
									foreach (var deduction in item.Deductions) {
										// A zero deduction is neither displayed nor subtracted.
										if (deduction.Amount == 0 )
											continue;
										using (Tr ()) {
											using (Td (null, "description", "text-align: right; padding-right: 10px", null, showUnits ? 3 : (int?)null)) {
												if (!string.IsNullOrWhiteSpace(deduction.Description))
													Write ("Less: " + System.Net.WebUtility.HtmlEncode (deduction.Description));
												else if (deduction.Item.HasValue && deductionLookup.ContainsKey (deduction.Item.Value))
													Write ("Less: " + deductionLookup [deduction.Item.Value].Name);
												else
													Write (Strings.Less + ": " + Strings.Deduction);
											}
											// grossPay now acts as a running net figure. For
											// example, gross 1000 with deductions of 150 and 50
											// leaves 800, which the Net Pay row prints.
											grossPay -= deduction.Amount;
											using (Td (null, "amount", "border: 1px solid #000; vertical-align: top; text-align: right"))
												Write (deduction.Amount.ToCurrencyString (currency, true));
										}
									}

									// net pay
									using (Tr ()) {
										using (Td (null, "description", "text-align: right; padding-right: 10px; font-weight: bold", null, showUnits ? 3 : (int?)null)) {
											Write (Strings.NetPay);
										}
										using (Td (null, "amount", "border: 1px solid #000; vertical-align: top; text-align: right; font-weight: bold"))
											Write (grossPay.ToCurrencyString (currency, true));
									}

									// contributions
									foreach (var contribution in item.Contributions) {
										// Employer contributions are listed after net pay and are
										// not subtracted from it. Zero amounts are skipped.
										if (contribution.Amount == 0 )
											continue;
										using (Tr ()) {
											using (Td (null, "description", "text-align: right; padding-right: 10px", null, showUnits ? 3 : (int?)null)) {
												if (!string.IsNullOrWhiteSpace(contribution.Description))
													Write (System.Net.WebUtility.HtmlEncode (contribution.Description));
												else if (contribution.Item.HasValue && contributionLookup.ContainsKey (contribution.Item.Value))
													Write (contributionLookup [contribution.Item.Value].Name);
												else
													Write (Strings.EmployerContribution);
											}
											using (Td (null, "amount", "border: 1px solid #000; vertical-align: top; text-align: right"))
												Write (contribution.Amount.ToCurrencyString (currency, true));
										}
									}
								}
							}

							// notes
							if (!string.IsNullOrWhiteSpace (item.Notes)) {
								using (this.Div (null, null, "line-height: 175%")) {
									using (this.Span (null, null, "font-weight: bold"))
										Write (Strings.Notes);
									Br ();
									// The same encode-then-break handling as the address is
									// applied, so the notes keep their line breaks without
									// injecting markup.
									Write (System.Net.WebUtility.HtmlEncode (item.Notes).Replace ("\n", "<br />"));
								}
							}

							// custom fields
							foreach (var customField in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.Payslip && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name)) {
								if (item.CustomFields != null && item.CustomFields.ContainsKey(customField.Key)) {
									var value = item.CustomFields[customField.Key];
									if (!string.IsNullOrWhiteSpace (value)) {
										using (Div (null, null, "margin-top: 20px")) {
											using (Div (null, null, "font-weight: bold"))
												Write (customField.Name);
											using (Div ()) {
												// The Markdown output is written as HTML.
												// AutoNewLines turns single newlines into line
												// breaks.
												Write (markdown.Transform (value));
											}
										}
									}
								}
							}

							// employee's custom fields
							foreach (var customField in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.Employee && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name)) {
								// Employee custom fields follow the same rules but are read from
								// the employee record. They are skipped entirely when the payslip
								// has no matching employee.
								if (employee != null && employee.CustomFields != null && employee.CustomFields.ContainsKey(customField.Key)) {
									var value = employee.CustomFields[customField.Key];
									if (!string.IsNullOrWhiteSpace (value)) {
										using (Div (null, null, "margin-top: 20px")) {
											using (Div (null, null, "font-weight: bold"))
												Write (customField.Name);
											using (Div ()) {
												Write (markdown.Transform (value));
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
}
