/*
 * Renders a read-only, printable page for the Receipt whose Key matches within the current FileID,
 * or redirects to the business summary when none does. The heading row carries Edit and Clone
 * links to ReceiptForm and print and email buttons. The body shows the logo, title, payer, date,
 * reference and business details, then the receipt's lines through TransactionLines. The lines'
 * currency starts as the base currency and is replaced by the debit account's currency when that
 * account is a bank or cash account with a currency of its own. The layout mirrors PaymentView,
 * with payer for payee and debit account for credit account.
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
	internal sealed class ReceiptView : HtmlResource
	{
		/// <summary>
		/// Identifies the receipt to display among the Receipt objects of FileID.
		/// </summary>
		public Guid Key;

		public override void Get ()
		{
			using (new Template (this, Strings.Receipt)) {
				// Null when no receipt has this Key; SingleOrDefault throws if two share it.
				var receipt = Objects.Get(FileID.Value)
					.OfType<Receipt> ()
					.SingleOrDefault (x => x.Key == this.Key);

				if (receipt == null) {
					// Nothing of the page body is written after this redirect; the using block
					// still disposes the Template.
					Response.RedirectLocation = new Summary.Summary () { FileID = this.FileID }.ToUrl ();
					return;
				}

				var details = this.GetBusinessDetails ();

				using (this.Style()) {
					Write ("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
					Write ("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
					Write ("table.invoice-lines td.account { padding: 5px; padding-left: 10px }");
					Write ("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
				}

				using (this.Div (null, "panel panel-default")) {
					using (var div = this.Div (null, "panel-heading"))
					{
						using (this.Span (null, "header")) {
							Write (Strings.Receipt);
						}
						Write ("&nbsp;&nbsp;");
						// Edit reuses the same Key, with this view as the referrer.
						var edit = new ReceiptForm {
							FileID = this.FileID,
							Key = this.Key,
							Referrer = ToReferrer ()
						};
						using (this.A (edit.ToUrl (), null, "btn btn-default btn-sm", "font-weight: bold")) {
							Write (Strings.Edit);
						}
						Write ("&nbsp;");
						// Clone sends the key as Clone, with a Key-less ReceiptView referrer and
						// AppendKeyToReferrer set.
						var clone = new ReceiptForm {
							FileID = this.FileID,
							Clone = this.Key,
							AppendKeyToReferrer = true,
							Referrer = new ReceiptView { FileID = this.FileID }.ToReferrer ()
						};
						using (this.A (clone.ToUrl (), null, "btn btn-default btn-sm", "font-weight: bold")) {
							Write (Strings.Clone);
						}
						Write ("&nbsp;");
						// Trim removes the trailing space left when Reference is null or empty.
						var name = (Strings.Receipt + " " + receipt.Reference).Trim ();
						this.WritePrintEmailButtons (name, "", "");
					}
					using (var div = this.Div (null, "panel-body well")) {
						using (this.Div ("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px")) {
							using (this.Div (style: "line-height: 175%")) {
								// Uses only the first Logo, and only when its Content is
								// non-empty.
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
									Write (Manager.Globalization.Strings.Receipt);
								}

								// Used only as the height in pixels of the clearing div that
								// follows.
								var subtract = 20;

								using (this.Div (style: "clear: both; height: " + subtract + "px")) {
								}

								// The payer is labelled with Strings.To, and the row is left out
								// when the payer is blank or whitespace.
								if (!string.IsNullOrWhiteSpace (receipt.Payer)) {
									var padding = 10;

									using (this.Div (style: "float: left; padding-right: " + padding + "px; line-height: 175%; font-size: 13px")) {
										Write ("<b>" + Strings.To + "</b>");
									}

									using (this.Div (style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px")) {
										Write (WebUtility.HtmlEncode (receipt.Payer));
									}
								}

								using (this.Table (style: "float: right")) {
									using (Tr ()) {
										using (Td (style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top")) {
											using (Div ()) {
												Write ("<b>" + Strings.Date + "</b>");
												Br ();
												Write (receipt.Date.ToLocalShortDisplayString ());
											}
											if (!string.IsNullOrWhiteSpace (receipt.Reference)) {
												using (Div (style: "margin-top: 10px")) {
													Write ("<b>" + Strings.Reference + "</b>");
													Br ();
													Write ("#" + WebUtility.HtmlEncode (receipt.Reference));
												}
											}
										}
										using (Td (style: "padding-left: 20px; vertical-align: top")) {
											// The business name is encoded; a null name would
											// write an empty bold element.
											Write ("<b>" + WebUtility.HtmlEncode (details.BusinessName) + "</b>");
											if (!string.IsNullOrWhiteSpace (details.BusinessContactInformation)) {
												Br ();
												// Encoding precedes the newline replacement so the
												// <br /> tags survive as markup.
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

							// Ends the floats above so the lines table starts below the header
							// blocks.
							using (this.Div (style: "clear: both")) {
							}

							// Worked example: base B, debit cash account with Currency E gives E;
							// with Currency null it stays B. With no base currency the account is
							// never consulted.
							var currency = this.GetBaseCurrencyGuid ();

							if (receipt.DebitAccount.HasValue && currency.HasValue) {
								var account = Objects.Get(FileID.Value)
									.OfType<BankAccount> ()
									.SingleOrDefault (x => x.Key == receipt.DebitAccount.Value);

								if (account != null) {
									currency = account.Currency ?? currency.Value;
								}

								var cash = Objects.Get(FileID.Value)
									.OfType<CashAccount> ()
									.SingleOrDefault (x => x.Key == receipt.DebitAccount.Value);

								// Applied after the bank account check, so a cash account would
								// win if both matched.
								if (cash != null) {
									currency = cash.Currency ?? currency.Value;
								}
							}

							using (this.Div (style: "margin-top: 20px")) {
								// Receipt is flagged rather than Payment, and amounts are treated
								// as including tax.
								var lines = new TransactionLines(this) {
									Lines = receipt.Lines,
									Description = receipt.Description,
									AmountsIncludeTax = true,
									Receipt = true,
									Currency = currency
								};
								lines.Write ();
							}

							if (!string.IsNullOrWhiteSpace (receipt.Notes)) {
								using (this.Div (style: "line-height: 175%")) {
									// Multi-line notes keep their line breaks through the
									// encode-then-replace order.
									Write (WebUtility.HtmlEncode (receipt.Notes).Replace ("\n", "<br />"));
								}
							}
						}
					}
				}
			}
		}
	}
}
