/*
 * Renders a read-only, printable page for the Payment whose Key matches, taken from the objects of
 * the current FileID. If no payment matches, it redirects to the business summary. The heading row
 * holds Edit and Clone links to PaymentForm plus print and email buttons. The body shows the logo,
 * title, payee, date, reference and business details, then hands the payment's lines to
 * TransactionLines. The lines' currency starts as the base currency and is replaced by the credit
 * account's own currency when that account is a bank or cash account with one set.
 */
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using ManagerServer.HttpHandlers.Businesses.Business.Summary;
using System;
using System.Linq;
using System.Net;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
	internal sealed class PaymentView : HtmlResource
	{
		/// <summary>
		/// Selects the payment to display; it is matched against Payment objects of FileID, not
		/// against any other object type.
		/// </summary>
		public Guid Key;

		public override void Get ()
		{
			using (new Template (this, Strings.Payment)) {
				// SingleOrDefault yields null when no payment has this Key and throws if more than
				// one does.
				var payment = Objects.Get(FileID.Value)
					.OfType<Payment> ()
					.SingleOrDefault (x => x.Key == this.Key);

				if (payment == null) {
					// Returning here skips all page content; the Template using block is still
					// disposed on the way out.
					Response.RedirectLocation = new Summary.Summary () { FileID = this.FileID }.ToUrl ();
					return;
				}

				var details = this.GetBusinessDetails ();
	
				using (this.Style ()) {
					Write ("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
					Write ("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
					Write ("table.invoice-lines td.account { padding: 5px; padding-left: 10px }");
					Write ("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
				}
		
				using (this.Div (null, "panel panel-default")) {
					using (var div = this.Div (null, "panel-heading"))
					{
						using (this.Span (null, "header")) {
							Write (Strings.Payment);
						}
						Write ("&nbsp;&nbsp;");
						// Edit keeps the same Key and uses this view, Key included, as the
						// referrer.
						var edit = new PaymentForm {
							FileID = this.FileID,
							Key = this.Key,
							Referrer = ToReferrer ()
						};
						using (this.A (edit.ToUrl (), null, "btn btn-default btn-sm", "font-weight: bold")) {
							Write (Strings.Edit);
						}
						Write ("&nbsp;");
						// Clone passes the key as Clone rather than Key, and its referrer is a
						// PaymentView without a Key, with AppendKeyToReferrer set beside it.
						var clone = new PaymentForm {
							FileID = this.FileID,
							Clone = this.Key,
							AppendKeyToReferrer = true,
							Referrer = new PaymentView { FileID = this.FileID }.ToReferrer ()
						};
						using (this.A (clone.ToUrl (), null, "btn btn-default btn-sm", "font-weight: bold")) {
							Write (Strings.Clone);
						}
						Write ("&nbsp;");
						// Concatenating a null or empty Reference leaves a trailing space that
						// Trim removes, so "Payment " becomes "Payment".
						var name = (Strings.Payment + " " + payment.Reference).Trim ();
						this.WritePrintEmailButtons (name, "", "");
					}
					using (var div = this.Div (null, "panel-body well")) {
						using (this.Div ("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px")) {
							using (this.Div (style: "line-height: 175%")) {
								// Only the first Logo object is used, and it is drawn only when
								// its Content has at least one byte.
								var logo = Objects.Get(FileID.Value).OfType<Logo> ().FirstOrDefault();

								if (logo != null && logo.Content != null && logo.Content.Length > 0) {
									using (this.Div (style: "float: right")) {
										Img (
											new BusinessLogo {
												FileID = this.FileID,
												Key = logo.Key
											}.ToUrl (),
											"max-width: 300px; max-height: 150px"
										);
									}
								}

								using (this.H1 (style: "float: left; margin-bottom: 20px; margin-top: 0px")) {
									Write (Manager.Globalization.Strings.Payment);
								}

								// The value serves only as the pixel height of the clearing div
								// below, giving "height: 20px".
								var subtract = 20;

								// The empty div clears the floated logo and heading so the payee
								// and date blocks start on a new row.
								using (this.Div (style: "clear: both; height: " + subtract + "px")) {
								}

								if (!string.IsNullOrWhiteSpace (payment.Payee)) {
									var padding = 10;

									using (this.Div (style: "float: left; padding-right: " + padding + "px; line-height: 175%; font-size: 13px")) {
										Write ("<b>" + Strings.Payee + "</b>");
									}

									using (this.Div (style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px")) {
										// User-entered text is HTML-encoded, while the localized
										// labels are written as raw markup.
										Write (WebUtility.HtmlEncode (payment.Payee));
									}
								}

								using (this.Table (style: "float: right")) {
									using (Tr ()) {
										using (Td (style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top")) {
											using (Div ()) {
												Write ("<b>" + Strings.Date + "</b>");
												Br ();
												Write (payment.Date.ToLocalShortDisplayString ());
											}
											if (!string.IsNullOrWhiteSpace (payment.Reference)) {
												using (Div (style: "margin-top: 10px")) {
													Write ("<b>" + Strings.Reference + "</b>");
													Br ();
													Write ("#" + WebUtility.HtmlEncode (payment.Reference));
												}
											}
										}
										using (Td (style: "padding-left: 20px; vertical-align: top")) {
											Write ("<b>" + WebUtility.HtmlEncode (details.BusinessName) + "</b>");
											if (!string.IsNullOrWhiteSpace (details.BusinessContactInformation)) {
												Br ();
												// Encoding runs before the newline replacement, so
												// the inserted <br /> tags stay markup instead of
												// being escaped.
												Write (WebUtility.HtmlEncode (details.BusinessContactInformation).Replace ("\n", "<br />"));
											}
											if (!string.IsNullOrWhiteSpace (details.BusinessIdentifier)) {
												Br ();
												Write (WebUtility.HtmlEncode (details.BusinessIdentifier));
											}
										}
									}
								}
							}

							// Clears the floated payee and details blocks so the transaction lines
							// start below both.
							using (this.Div (style: "clear: both")) {
							}

							// Worked example: with base currency B and a credit bank account whose
							// Currency is null, the result stays B; if that account's Currency is
							// E, the result becomes E. With no base currency, no lookup runs and
							// the result stays null.
							var currency = this.GetBaseCurrencyGuid ();

							if (payment.CreditAccount.HasValue && currency.HasValue) {
								var account = Objects.Get(FileID.Value)
									.OfType<BankAccount> ()
									.SingleOrDefault (x => x.Key == payment.CreditAccount.Value);

								if (account != null) {
									currency = account.Currency ?? currency.Value;
								}

								var cash = Objects.Get(FileID.Value)
									.OfType<CashAccount> ()
									.SingleOrDefault (x => x.Key == payment.CreditAccount.Value);

								// The cash lookup runs after the bank lookup, so a cash account
								// with the same key would override the bank account's value.
								if (cash != null) {
									currency = cash.Currency ?? currency.Value;
								}
							}

							using (this.Div (style: "margin-top: 20px")) {
								// The Payment flag is set here, while ReceiptView sets Receipt
								// instead, and amounts are marked as tax-inclusive.
								var lines = new TransactionLines(this) {
									Lines = payment.Lines,
									Description = payment.Description,
									AmountsIncludeTax = true,
									Payment = true,
									Currency = currency
								};
								lines.Write ();
							}

							if (!string.IsNullOrWhiteSpace (payment.Notes)) {
								using (this.Div (style: "line-height: 175%")) {
									// Notes are encoded first and newlines then turned into line
									// breaks, matching the contact information handling.
									Write (WebUtility.HtmlEncode (payment.Notes).Replace ("\n", "<br />"));
								}
							}
						}
					}
				}
			}
		}
	}
}
