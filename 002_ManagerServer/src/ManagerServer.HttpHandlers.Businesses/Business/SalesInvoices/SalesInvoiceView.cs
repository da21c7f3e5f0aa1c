/*
 * Renders one sales invoice as an HTML page and builds the flat view model that every invoice
 * layout draws from. GetViewData reads the invoice, customer, business settings, tax codes and
 * receivable postings from the file's object store. From these it works out subtotal, tax,
 * rounding, total, balance due and per-line figures into a SalesInvoiceViewData. Get uses that
 * model to draw a toolbar and then one of three layouts: a chosen HTML/CSS print template fed
 * through a Knockout binding script, a chosen Liquid view template, or the built-in layout.
 * FromObject turns the model into a DotLiquid Hash for both Liquid paths, in Get and in
 * GetHtmlView.
 */
using System.Collections.Generic;
using System.Linq;
using Manager;
using Manager.Globalization;
using System;
using Manager.Model;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.BankAccounts;
using ManagerServer.HttpHandlers.Businesses.Business.CreditNotes;
using ManagerServer.HttpHandlers.Businesses.Business.DeliveryNotes;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringSalesInvoices;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates;
using DotLiquid;
using DotLiquid.Exceptions;
using HttpFramework;
using MarkdownSharp;
using Manager.Model.Enums;
using Manager.Model.Master;
using Manager.Query;
using Transaction = Manager.Query.Transaction;

namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
	sealed class SalesInvoiceView : HtmlResource
	{
		/// <summary>
		/// Key of the sales invoice to show; Get and GetViewData both look the invoice up by this
		/// key within the file given by FileID.
		/// </summary>
		public Guid Key;

		/// <summary>
		/// Holds the bytes of the embedded scissors image, filled once by the static constructor.
		/// </summary>
		static byte[] scissors;

		/// <summary>
		/// Runs once per process, before the first use of the type, and copies the embedded PNG
		/// resource into the scissors array. The array is sized from the stream length before a
		/// single Read call.
		/// </summary>
		static SalesInvoiceView()
		{
			using (var source = typeof(SalesInvoiceView).Assembly.GetManifestResourceStream("ManagerServer.Resources.scissors.png"))
			{
				scissors = new byte[source.Length];
				source.Read(scissors, 0, scissors.Length);
			}
		}

		/// <summary>
		/// Builds the page in a fixed order: toolbar first, then the printable content through
		/// exactly one of three renderers, each ending the method with its own return. GetViewData
		/// runs first because its null result is the only check that the invoice exists; the later
		/// Single lookup relies on that check having passed.
		/// </summary>
		public override void Get()
		{
			var viewData = GetViewData();
			// A null view model means no invoice in this file has the key, so the request is sent
			// back to the sales invoice list instead of rendering.
			if (viewData == null)
			{
				Response.RedirectLocation = new SalesInvoices { FileID = FileID }.ToUrl();
				return;
			}

			// Safe to use Single here only because GetViewData already found exactly this key; the
			// raw entity is still needed for fields the view model does not carry, such as
			// HtmlTheme, Lines and the withholding settings.
			var salesInvoice = Objects.Get(FileID.Value).OfType<SalesInvoice>().Single(x => x.Key == Key);

			using (new Template(this, Strings.SalesInvoice))
			using (Div(@class: "panel panel-default"))
			{
				using (Div(@class: "panel-heading"))
				using (Table(style: "border-collapse: separate"))
				using (Tr())
				{
					using (Td())
					using (Span(@class: "header")) Write(Strings.SalesInvoice);
					using (Td(style: "border-right: 1px solid #ddd; padding: 0px 10px"))
					{
						// The Edit link passes this page as referrer, so the form can return here
						// after saving.
						using (A(href: new SalesInvoiceForm { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Edit);
						Write("&nbsp;");
						// Clone opens a blank form with Source set to this invoice, so its lines
						// are copied in. The referrer is a view with no Key, and
						// AppendKeyToReferrer is set on the form so a key can be added to that
						// referrer.
						using (A(href: new SalesInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Source = Key, Referrer = new SalesInvoiceView { FileID = FileID }.ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Clone);
						Write("&nbsp;");
						{
							// The subject comes from the stored sales invoice email template. A
							// null subject becomes empty, and the literal {{reference}} token is
							// swapped for the prefixed reference, so "Invoice {{reference}}" with
							// prefix "INV-" and reference 42 gives "Invoice INV-42".
							var emailTemplate = this.GetEmailTemplate(Manager.Serialization.EmailTemplateSalesInvoice);
							var subject = (emailTemplate.Subject ?? "").Replace("{{reference}}", viewData.reference);
							this.WritePrintEmailButtons(subject, viewData.customer.email, emailTemplate.Body);
						}
						Write("&nbsp;");
						using (var dropDown = Div(@class: "btn-group"))
						{
							using (Button(@class: "btn btn-default dropdown-toggle btn-sm", style: "font-weight: bold", attributes: new[] { "toggle=dropdown" }))
							{
								Write(Strings.CopyTo);
								Write("&nbsp;…");
							}
							using (Ul(@class: "dropdown-menu"))
							{
								// The tab set decides which copy targets are offered: each
								// document type appears in the menu only when its tab is visible.
								// The recurring invoice entry further down is added whatever the
								// tab state.
								var tabs = ManagerServer.Extensions.Tabs.GetTabs(this, true);
								if (tabs.CreditNotes.Visible)
								{
									using (var li = Li())
									using (A(href: new CreditNoteForm { FileID = FileID, AppendKeyToReferrer = true, Source = Key, Referrer = new CreditNoteView { FileID = FileID }.ToReferrer() }.ToUrl())) Write(Strings.NewCreditNote);
								}
								if (tabs.PurchaseOrders.Visible)
								{
									using (var li = Li())
									using (A(href: new PurchaseOrderForm { FileID = FileID, AppendKeyToReferrer = true, Source = Key, Referrer = new PurchaseOrderView { FileID = FileID }.ToReferrer() }.ToUrl())) Write(Strings.NewPurchaseOrder);
								}
								if (tabs.PurchaseInvoices.Visible)
								{
									using (var li = Li())
									using (A(href: new PurchaseInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Source = Key, Referrer = new PurchaseInvoiceView { FileID = FileID }.ToReferrer() }.ToUrl())) Write(Strings.NewPurchaseInvoice);
								}
								if (tabs.DeliveryNotes.Visible)
								{
									using (var li = Li())
									using (A(href: new DeliveryNoteForm { FileID = FileID, AppendKeyToReferrer = true, Source = Key, Referrer = new DeliveryNoteView { FileID = FileID }.ToReferrer() }.ToUrl())) Write(Strings.NewDeliveryNote);
								}
								// Unlike the other targets, this link passes the invoice key as
								// SalesInvoice rather than Source, and its referrer is the
								// recurring invoice list.
								using (var li = Li())
								using (A(href: new RecurringSalesInvoiceForm { FileID = FileID, Referrer = new RecurringSalesInvoices { FileID = FileID }.ToReferrer(), SalesInvoice = Key }.ToUrl())) Write("New Recurring Sales Invoice");
							}
						}
					}
					// Prefills a receipt with the current balance due as amount and the customer
					// name as payer, linked back to this invoice. A fully paid invoice therefore
					// opens the form with amount 0.
					using (Td(style: "border-left: 1px solid #fff"))
					using (A(href: new ReceiptForm { FileID = FileID, SalesInvoice = Key, Amount = viewData.balance_due, Payer = viewData.customer.name, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px")) Write(Strings.ReceiveMoney);
				}
				using (Style()) Write("hr { border-color: #000 }");
				using (Div(@class: "panel-body well"))
				using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
				{
					// html and css are set only by a print template, liquid only by a view
					// template. Whichever is non-null decides which branch below renders, and the
					// built-in layout is used when neither is found.
					string html = null, css = null, liquid = null;
					ViewTemplate viewTemplate = null;
					// HtmlTheme holds one key that may belong to either template kind. Print
					// templates are checked first, and view templates are searched only when no
					// print template has that key.
					if (salesInvoice.HtmlTheme != null)
					{
						var salesInvoicePrintTemplate = Objects.Get(FileID.Value).OfType<SalesInvoicePrintTemplate>().SingleOrDefault(x => x.Key == salesInvoice.HtmlTheme.Value);
						if (salesInvoicePrintTemplate != null)
						{
							// Null HTML or CSS is turned into an empty string so that html != null
							// below still picks this branch for a template with empty content.
							html = salesInvoicePrintTemplate.HTML ?? "";
							css = salesInvoicePrintTemplate.CSS ?? "";
						}

						if (salesInvoicePrintTemplate == null)
						{
							viewTemplate = Objects.Get(FileID.Value).OfType<ViewTemplate>().SingleOrDefault(x => x.Key == salesInvoice.HtmlTheme.Value);
							if (viewTemplate != null) liquid = viewTemplate.Markup;
						}
					}

					if (html != null)
					{
						// The template's CSS goes into a style element only when it has visible
						// text; the template HTML is then written unencoded, followed by jQuery
						// and Knockout.
						if (!string.IsNullOrWhiteSpace(css)) using (Style()) Write(css);
						Write(html);
						// The query string carries the server assembly version, so a newer build
						// gets a fresh script URL instead of a cached one.
						Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version);
						Script("resources/knockoutjs/knockout-3-0-0.js?v=" + typeof(Template).Assembly.GetName().Version);
						using (Script())
						{
							// Builds a single ko.applyBindings call whose object literal exposes
							// invoice data under fixed property names that print template markup
							// can bind to. Every value passes through EncodeJsString. Each pair
							// ends with a comma except the last, BalanceDueInWords, so the literal
							// stays valid.
							var script = "";
							script += "ko.applyBindings({";
							script += "Seller: " + viewData.business.name.EncodeJsString() + ",";
							if (viewData.business.logo != null) script += "SellerLogoUrl: " + viewData.business.logo.EncodeJsString() + ",";
							// Multi-line text is sent as an array of lines: carriage returns are
							// removed and the text split on newlines. Contact text "Main
							// St\r\nTown" becomes ["Main St", "Town"], and null text becomes a
							// one-element array holding an empty string.
							script += "SellerContactDetails: [ " + string.Join(", ", (viewData.business.contact_information ?? "").Replace("\r", "").Split('\n').Select(x => x.EncodeJsString()).ToArray()) + " ],";
							script += "DueDate: " + salesInvoice.GetDueDate().ToLocalShortDisplayString().EncodeJsString() + ",";
							script += "IssueDate: " + salesInvoice.IssueDate.ToLocalShortDisplayString().EncodeJsString() + ",";
							script += "Number: " + salesInvoice.Reference.EncodeJsString() + ",";
							script += "SalesQuoteNumber: " + salesInvoice.SalesQuoteNumber.EncodeJsString() + ",";
							script += "PurchaseOrderNumber: " + salesInvoice.PurchaseOrderNumber.EncodeJsString() + ",";
							// A boolean for the template telling whether any line carries a
							// non-zero discount. A line with discount 0 does not count, unlike
							// has_discount in the view model, which counts any non-null discount.
							script += "Discount: " + salesInvoice.Lines.Any(x => x.Discount != null && x.Discount.Value != 0m).ToString().ToLowerInvariant() + ",";
							script += "Customer: " + viewData.customer.name.EncodeJsString() + ",";
							script += "CustomerCode: " + viewData.customer.code.EncodeJsString() + ",";
							script += "CustomerTelephone: " + viewData.customer.telephone.EncodeJsString() + ",";
							script += "CustomerMobile: " + viewData.customer.mobile.EncodeJsString() + ",";
							script += "CustomerFax: " + viewData.customer.fax.EncodeJsString() + ",";
							script += "CustomerEmail: " + viewData.customer.email.EncodeJsString() + ",";
							script += "CustomerBusinessIdentifier: " + viewData.customer.identifier.EncodeJsString() + ",";
							script += "CustomerAddressLines: [ " + string.Join(", ", (salesInvoice.BillingAddress ?? "").Replace("\r", "").Split('\n').Select(x => x.EncodeJsString()).ToArray()) + " ],";
							// Custom fields are written as an object keyed by field name. Each
							// value is cast with as string, so a value that is not a string is
							// encoded from null. The property is left out entirely when there are
							// no fields.
							if (viewData.customer.custom_fields.Any()) script += "CustomerCustomFields: { " + string.Join(", ", viewData.customer.custom_fields.Select(x => x.Key.EncodeJsString() + ": " + (x.Value as string).EncodeJsString()).ToArray()) + " },";
							if (viewData.custom_fields.Any()) script += "CustomFields: { " + string.Join(", ", viewData.custom_fields.Select(x => x.Key.EncodeJsString() + ": " + (x.Value as string).EncodeJsString()).ToArray()) + " },";
							script += "Summary: " + salesInvoice.InvoiceSummary.EncodeJsString() + ",";
							script += "Notes: [ " + string.Join(", ", (salesInvoice.Notes ?? "").Replace("\r", "").Split('\n').Select(x => x.EncodeJsString()).ToArray()) + " ],";

							var lines = new List<string>();
							// Each line becomes an object literal. Item and InventoryItemName
							// carry the same name, and numbers are sent as preformatted strings so
							// the template does no formatting of its own.
							foreach (var line in viewData.lines)
							{
								var lineParameters = new List<string>();
								lineParameters.Add("InventoryItemName: " + line.item.name.EncodeJsString());
								lineParameters.Add("Item: " + line.item.name.EncodeJsString());
								lineParameters.Add("Description: [" + string.Join(", ", (line.description ?? "").Replace("\r", "").Split('\n').Select(y => y.EncodeJsString()).ToArray()) + "]");
								lineParameters.Add("Qty: " + line.qty.ToNumberString().EncodeJsString());
								lineParameters.Add("UnitPrice: " + line.unit_price.ToNumberString().EncodeJsString());
								// The discount is rendered with a percent sign, for example 12.5
								// becomes "12.5%"; a line without a discount gets an empty string.
								lineParameters.Add("Discount: " + (line.discount != null ? line.discount.Value.ToNumberString() + "%" : "").EncodeJsString());
								lineParameters.Add("Tax: " + line.tax.code.EncodeJsString());
								lineParameters.Add("LineTotal: " + line.total.ToCurrencyString(viewData.currency, true).EncodeJsString());
								lines.Add("{ " + string.Join(", ", lineParameters.ToArray()) + " }");
							}

							script += "LineItems: [ " + string.Join(", ", lines.ToArray()) + " ],";
							script += "LineItemsIncludeTax: " + salesInvoice.AmountsIncludeTax.ToString().ToLowerInvariant() + ",";
							script += "Subtotal: " + viewData.subtotal.ToCurrencyString(viewData.currency, true).EncodeJsString() + ",";
							// Only tax components with a non-zero amount are listed, each with its
							// display code and its amount formatted in the invoice currency.
							script += "TaxComponents: [" + string.Join(", ", viewData.tax_components.Where(x => x.amount != 0m).Select(x => "{ Name: " + x.code.EncodeJsString() + ", Amount: " + x.amount.ToCurrencyString(viewData.currency, true).EncodeJsString() + " }").ToArray()) + "],";
							script += "Rounding: " + viewData.rounding.ToCurrencyString(viewData.currency, true).EncodeJsString() + ",";
							script += "Total: " + viewData.total.ToCurrencyString(viewData.currency, true).EncodeJsString() + ",";
							// The amount received is derived as total minus balance due; with a
							// total of 500 and a balance of 120 the template shows 380.
							script += "AmountReceived: " + (viewData.total - viewData.balance_due).ToCurrencyString(viewData.currency, true).EncodeJsString() + ",";
							script += "BalanceDue: " + viewData.balance_due.ToCurrencyString(viewData.currency, true).EncodeJsString() + ",";
							script += "BalanceDueInWords: " + viewData.balance_due_in_words.EncodeJsString();
							script += "});";
							Write(script);
						}
						// Returning here skips both the built-in layout and the Liquid renderer.
						return;
					}

					// An empty or whitespace-only view template is treated like no template, so
					// the built-in layout is drawn.
					if (string.IsNullOrWhiteSpace(liquid))
					{
						// Only one withholding figure is passed on, chosen by WithholdingTaxType:
						// the TDS rate for Rate, the fixed amount for Amount. The other is null,
						// and both are null for any other type.
						var tdsRate = salesInvoice.WithholdingTaxType == WithholdingTaxType.Rate ? salesInvoice.TdsRate : null;
						var withholdingTaxAmount = salesInvoice.WithholdingTaxType == WithholdingTaxType.Amount ? salesInvoice.WithholdingTaxAmount : null;
						// TransactionLines2 is used as a disposable scope. Everything written
						// inside the using block forms the header section, drawn with the invoice
						// lines, currency, rounding method, late fees and withholding data given
						// here.
						using (new TransactionLines2(this, salesInvoice.Lines, viewData.balance_due, salesInvoice.DueDate, salesInvoice.AmountsIncludeTax, false, null, viewData.currency, salesInvoice.RoundingMethod, false, false, viewData.late_payment_fees, tdsRate, withholdingTaxAmount))
						{
							using (Table(style: "width: 100%"))
							{
								using (Tr())
								{
									using (Td(style: "font-size: 36px; font-weight: bold; vertical-align: top; line-height: 36px")) Write(viewData.strings.invoice);
									using (Td(style: "text-align: right"))
									{
										if (!string.IsNullOrWhiteSpace(viewData.business.logo))
										{
											Img(viewData.business.logo, style: "max-width: 300px; max-height: 150px; opacity: 1");
										}
									}
								}
								using (Tr())
								using (Td(style: "padding: 20px 0px", colspan: 2))
								using (Table(style: "width: 100%"))
								using (Tr())
								{
									// The vertical and horizontal paddings come from the
									// window-faced envelope settings, so the customer block can be
									// shifted to line up with an envelope window; both are 0 when
									// no settings exist.
									using (Td(style: "vertical-align: top; font-weight: bold; width: 1px; white-space: nowrap; padding-right: 10px; padding-top: " + viewData.window_faced_envelope.vertical_padding + "px")) Write(viewData.strings.to);
									using (Td(style: "vertical-align: top; padding-top: " + viewData.window_faced_envelope.vertical_padding + "px; padding-left: " + viewData.window_faced_envelope.horizontal_padding + "px"))
									{
										// The customer name and billing address are HTML-encoded
										// before being written. Newlines in the address are turned
										// into br tags after encoding, so the tags stay live
										// markup.
										using (Div()) Write(System.Net.WebUtility.HtmlEncode(viewData.customer.name));
										using (Div()) Write(System.Net.WebUtility.HtmlEncode(viewData.billing_address ?? "").Replace("\n", "<br />"));
										using (Div()) Write(viewData.customer.identifier);
									}
									// The custom field column is added only if at least one
									// customer field has a value that is not blank, and the loop
									// inside skips blank values one by one, so the column never
									// holds only empty entries.
									if (viewData.customer.custom_fields != null && viewData.customer.custom_fields.Any(x => x.Value != null && !string.IsNullOrWhiteSpace(x.Value.ToString())))
									{
										using (Td(style: "padding-left: 20px; vertical-align: top"))
										{
											foreach (var customField in viewData.customer.custom_fields)
											{
												if (customField.Value != null && !string.IsNullOrWhiteSpace(customField.Value.ToString()))
												{
													using (Div(style: "margin-bottom: 10px"))
													{
														using (Div(style: "font-weight: bold")) Write(customField.Key);
														using (Div()) Write(customField.Value.ToString());
													}
												}
											}
										}
									}
									using (Td(style: "vertical-align: top; width: 100px; padding-right: 20px; vertical-align: top; text-align: right"))
									{
										using (Div(style: "font-weight: bold")) Write(viewData.strings.issue_date);
										using (Div()) Write(viewData.issue_date.ToLocalShortDisplayString());
										// Due date rows appear only when the invoice resolves a
										// due date.
										if (viewData.due_date != null)
										{
											using (Div(style: "font-weight: bold; margin-top: 10px")) Write(viewData.strings.due_date);
											using (Div()) Write(viewData.due_date.ToLocalShortDisplayString());
										}
										using (Div(style: "font-weight: bold; margin-top: 10px; white-space: nowrap")) Write(viewData.strings.invoice_number);
										using (Div()) Write(viewData.reference);
										if (!string.IsNullOrWhiteSpace(viewData.sales_quote))
										{
											// The quote is matched by reference text, and the
											// first match is used. Its custom document header
											// replaces the standard label only when the header is
											// enabled and not blank; with no matching quote the
											// standard label is kept.
											var salesQuote = Objects.Get(FileID.Value).OfType<SalesQuote>().FirstOrDefault(x => x.Reference == viewData.sales_quote);
											using (Div(style: "font-weight: bold; margin-top: 10px; white-space: nowrap"))
											{
												if (salesQuote != null && salesQuote.CustomDocumentHeader && !string.IsNullOrWhiteSpace(salesQuote.DocumentHeader))
												{
													Write(salesQuote.DocumentHeader);
												}
												else
												{
													Write(viewData.strings.sales_quote);
												}
											}
											using (Div()) Write(viewData.sales_quote);
										}
										if (!string.IsNullOrWhiteSpace(viewData.purchase_order))
										{
											using (Div(style: "font-weight: bold; margin-top: 10px; white-space: nowrap")) Write(viewData.strings.purchase_order);
											using (Div()) Write(viewData.purchase_order);
										}
									}
									using (Td(style: "vertical-align: top; width: 100px; border-left: 1px solid #000; padding-left: 20px; vertical-align: top"))
									{
										using (Div(style: "font-weight: bold; white-space: nowrap")) Write(viewData.business.name);
										using (Div(style: "white-space: nowrap")) Write((viewData.business.contact_information ?? "").Replace("\n", "<br />"));
										using (Div(style: "white-space: nowrap")) Write(viewData.business.identifier);
									}
								}
							}
							// The summary, when present, is written last inside the
							// TransactionLines2 scope.
							if (!string.IsNullOrWhiteSpace(viewData.summary)) using (Div(style: "font-weight: bold; padding-bottom: 20px; font-size: 14px")) Write(viewData.summary);
						}
						// Notes are already Markdown-rendered HTML in the view model, so they are
						// written as they are.
						if (!string.IsNullOrWhiteSpace(viewData.notes)) using (Div(style: "margin-top: 20px")) Write(viewData.notes);

						var markdown = new Markdown { StrictBoldItalic = true, AutoNewLines = true };
						// Only invoice custom fields marked for display on the view are shown,
						// ordered by Position and then Name. Fields absent from the invoice or
						// holding only blank text are skipped.
						foreach (var customField in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.SalesInvoice && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name))
						{
							if (salesInvoice.CustomFields != null && salesInvoice.CustomFields.ContainsKey(customField.Key))
							{
								var content = salesInvoice.CustomFields[customField.Key];
								if (!string.IsNullOrWhiteSpace(content))
								{
									using (Div(style: "margin-top: 20px"))
									{
										using (Div(style: "font-weight: bold")) Write(System.Net.WebUtility.HtmlEncode(customField.Name));
										// The content is HTML-encoded before the Markdown
										// transform, so markup typed into a field appears as text
										// while Markdown formatting still applies.
										using (Div()) Write(markdown.Transform(System.Net.WebUtility.HtmlEncode(content)));
									}
								}
							}
						}
						// Payment terms, the overdue stamp and the payment slip appear only while
						// money is still owed. A negative balance gets neither these nor the paid
						// stamp below.
						if (viewData.balance_due > 0)
						{
							if (!string.IsNullOrWhiteSpace(viewData.terms_and_payment_advice)) using (Div()) Write(viewData.terms_and_payment_advice);
							if (viewData.overdue) using (Div(style: "text-align: center; margin-top: 40px; margin-bottom: 80px")) using (Span(style: "color: red; border: 5px solid red; padding: 10px; font-size: 20px; transform:rotate(-15deg); -ms-transform:rotate(-15deg); -moz-transform:rotate(-10deg); -webkit-transform:rotate(-10deg); -o-transform:rotate(-10deg);")) Write(viewData.strings.overdue.ToUpper());
							Write(viewData.payment_advice_cutaway);
						}

						// A PAID IN FULL stamp is drawn only when the balance is exactly zero.
						if (viewData.balance_due == 0) using (Div(style: "text-align: center; margin-top: 40px; margin-bottom: 80px")) using (Span(style: "color: darkgreen; border: 5px solid darkgreen; padding: 10px; font-size: 20px; transform:rotate(10deg); -ms-transform:rotate(10deg); -moz-transform:rotate(10deg); -webkit-transform:rotate(10deg); -o-transform:rotate(10deg);")) Write(viewData.strings.paid_in_full.ToUpper());
						return;
					}

					try
					{
						// The Liquid template receives every field of the view model as a local
						// variable, with money filters registered and the current culture used for
						// formatting.
						var template = DotLiquid.Template.Parse(liquid);
						Hash parameters = FromObject(viewData);
						var result = template.Render(new RenderParameters(System.Globalization.CultureInfo.CurrentCulture) { Filters = new[] { typeof(MoneyFilters) }, LocalVariables = parameters });
						Write(result);
						return;
					}
					catch (SyntaxException ex)
					{
						// On a syntax error in a stored view template, the message is shown as a
						// link to that template's edit form, with this page as referrer, instead
						// of failing the whole page.
						if (viewTemplate != null)
						{
							using (Span(style: "font-weight: bold")) Write(Strings.Error);
							Br();
							Br();
							using (A(href: new ViewTemplateForm { FileID = FileID, Referrer = ToReferrer(), Key = viewTemplate.Key }.ToUrl())) Write(ex.Message);
						}
						else
							throw;
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the invoice key is not in the file, otherwise a complete view model.
		/// Totals are recomputed from the invoice lines and tax codes, while the balance due comes
		/// from posted accounts receivable amounts, so the two can differ once money is received or
		/// credited.
		/// </summary>
		public SalesInvoiceViewData GetViewData()
		{
			var salesInvoice = Objects.Get(FileID.Value).OfType<SalesInvoice>().SingleOrDefault(x => x.Key == Key);
			if (salesInvoice == null) return null;

			// Type GUIDs are the keys under which custom field definitions are grouped, so each
			// entity's own fields can be looked up below.
			var salesInvoiceGuid = Manager.Serialization.GetGuidByType(typeof(SalesInvoice));
			var inventoryItemGuid = Manager.Serialization.GetGuidByType(typeof(InventoryItem));
			var customerGuid = Manager.Serialization.GetGuidByType(typeof(Customer));

			var customersDictionary = Objects.Get(FileID.Value).OfType<Customer>().ToDictionary(x => x.Key);
			var customFieldsDictionary = Objects.Get(FileID.Value).OfType<CustomField>().GroupBy(x => x.Type).ToDictionary(x => x.Key, x => x.ToArray());

			// Document settings live in the store as single objects under fixed keys; when one is
			// missing a default instance is used, so later property reads need no null checks. The
			// same pattern follows for the payment slip, envelope and currency affix settings.
			var template = Objects.Get(FileID.Value).OfType<SalesInvoiceTemplate>().FirstOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceTemplate) ?? new SalesInvoiceTemplate();
			// When no title is set, the default is Invoice, switched to Tax Invoice as soon as any
			// line uses a master tax code flagged as requiring a tax invoice.
			if (string.IsNullOrWhiteSpace(template.Title))
			{
				template.Title = Strings.Invoice;
				var taxInvoiceTaxCodes = new HashSet<Guid>(Manager.Model.TaxCodes.MasterTaxCodes.Where(x => x.TaxInvoice).Select(x => x.Key).ToArray());
				if (salesInvoice.Lines.Any(x => x.TaxCode != null && taxInvoiceTaxCodes.Contains(x.TaxCode.Value))) template.Title = "Tax Invoice";
			}

			var paymentAdviceCutaway = Objects.Get(FileID.Value).OfType<PaymentAdviceCutaway>().FirstOrDefault(x => x.Key == Manager.Serialization.PaymentAdviceCutaway) ?? new PaymentAdviceCutaway();

			var businessDetails = this.GetBusinessDetails();
			var envelope = Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();

			// A blank business name in the business details falls back to the name returned by
			// GetBusinessName.
			if (string.IsNullOrWhiteSpace(businessDetails.BusinessName)) businessDetails.BusinessName = this.GetBusinessName();

			// Uses accrual-basis general ledger postings to accounts receivable tagged with this
			// invoice. Their sum is the balance due: the invoice charge minus receipts and
			// credits, plus any late payment fees.
			var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual).Where(x => x.Account == ChartOfAccounts.AccountsReceivable && x.SalesInvoice == Key).ToArray();
			var balanceDue = transactions.Sum(x => x.AccountAmount);
			// Late payment fee postings are summed on their own so they can be kept apart from the
			// invoiced total when the credited amount is derived.
			var paidLate = transactions.Where(x => x.Type == Manager.Query.TransactionType.LatePaymentFees).Sum(x => x.AccountAmount);

			// A missing or unknown customer is replaced by an empty Customer, so the customer
			// fields later in the model are null rather than throwing.
			var customer = salesInvoice.To != null && customersDictionary.ContainsKey(salesInvoice.To.Value) ? customersDictionary[salesInvoice.To.Value] : new Customer();

			var tabs = ManagerServer.Extensions.Tabs.GetTabs(this, true);

			// Currency stays null when no base currency is configured; otherwise it is the
			// customer's currency, falling back to the base currency. Decimal places for all
			// rounding below come from this value.
			Guid? currency = null;
			var baseCurrency = this.GetBaseCurrencyGuid();
			if (baseCurrency != null && customer != null) currency = customer.Currency ?? baseCurrency.Value;
			var decimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits(currency);
			var prefixSuffix = Objects.Get(FileID.Value).OfType<CurrencyPrefixSuffix>().FirstOrDefault(x => x.Key == Manager.Serialization.CurrencyPrefixSuffix) ?? new CurrencyPrefixSuffix();
			var prefix = prefixSuffix.Prefix;
			var suffix = prefixSuffix.Suffix;
			// A non-blank prefix gets a trailing non-breaking space and a non-blank suffix a
			// leading one, so "$" becomes "$&nbsp;". The prefix is then cleared whenever a base
			// currency is set.
			if (!string.IsNullOrWhiteSpace(prefix)) prefix += "&nbsp;";
			if (!string.IsNullOrWhiteSpace(suffix)) suffix = "&nbsp;" + suffix;
			if (baseCurrency != null) prefix = null;
			var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key);

			// Every distinct name of a non-zero-rate tax component starts at 0, so the
			// accumulation below adds into keys that already exist and the list of components is
			// stable whatever the lines contain.
			var taxValues = taxCodes.Values.SelectMany(x => x.Components).Where(x => x.Rate != 0m).Select(x => x.Name).Distinct().ToDictionary(x => x, x => 0m);
			var inventoryItemsDictionary = Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);
			var inventoryKitsDictionary = Objects.Get(FileID.Value).OfType<InventoryKit>().ToDictionary(x => x.Key);
			var salesInvoiceItemsDictionary = Objects.Get(FileID.Value).OfType<SalesInvoiceItem>().ToDictionary(x => x.Key);

			var markdown = new Markdown { StrictBoldItalic = true, AutoNewLines = true };
			// Notes are converted from Markdown with strict bold/italic and newline-to-break
			// handling.
			var notes = markdown.Transform(salesInvoice.Notes ?? "");
			string logoSrc = null;
			var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
			if (logo != null)
			{
				var logoContent = logo.Content;
				// A logo URL is produced only for a stored logo with non-empty content; otherwise
				// the logo stays null and layouts omit it.
				if (logoContent != null && logoContent.Length != 0) logoSrc = new BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl();
			}

			var subtotal = 0m;
			// Each line amount is rounded to the currency's decimals before it is added, so the
			// subtotal is a sum of rounded lines. With two decimals, two lines of 10.005 each
			// round away from zero to 10.01, giving 20.02.
			foreach (var line in salesInvoice.Lines)
			{
				var amount = GetAmount(line);
				amount = Math.Round(amount, decimalDigits, MidpointRounding.AwayFromZero);
				subtotal += amount;
				if (line.TaxCode != null && taxCodes.ContainsKey(line.TaxCode.Value))
				{
					var code = taxCodes[line.TaxCode.Value];
					// Tax is computed per rounded line, and each returned component amount (name
					// in Item1, amount in Item2) is added to the running total for that component
					// name.
					var output = code.CalculateTaxAmounts(amount, decimalDigits, salesInvoice.AmountsIncludeTax);
					foreach (var item in output)
					{
						taxValues[item.Item1] += item.Item2;
					}
				}
			}

			var total = subtotal;
			var rounding = 0m;
			// When line amounts already include tax, the tax is part of the subtotal and is not
			// added again.
			if (!salesInvoice.AmountsIncludeTax) total += taxValues.Sum(x => x.Value);
			// RoundDown snaps the total down to a whole number, so 123.45 gives rounding -0.45 and
			// total 123. Nearest rounds half away from zero, so 123.50 gives rounding 0.50 and
			// total 124. Other methods leave rounding at 0.
			if (salesInvoice.RoundingMethod == RoundingMethod.RoundDown)
			{
				rounding = Math.Floor(total) - total;
				total += rounding;
			}
			if (salesInvoice.RoundingMethod == RoundingMethod.Nearest)
			{
				rounding = Math.Round(total, 0, MidpointRounding.AwayFromZero) - total;
				total += rounding;
			}

			var prefixed = "";
			// The reference prefix from the invoice settings is used both in the payment slip and
			// in the reference shown on the invoice.
			if (!string.IsNullOrWhiteSpace(template.ReferenceNumberPrefix)) prefixed = template.ReferenceNumberPrefix;

			var paymentAdviceCutaway_markup = "";
			// The payment slip is built as a raw HTML string only when enabled. It opens with an
			// inline image and a dashed cut line, followed by a table of reference, purchase order
			// if any, balance due and due date if any.
			if (paymentAdviceCutaway.Enabled)
			{
				paymentAdviceCutaway_markup += "<table style=\"width: 100%; page-break-inside: avoid\"><tbody><tr><td style=\"padding-top: 10px; page-break-inside: avoid\"><div style=\"height: 42px\"><img style=\"height: 32px\" src=\"data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAMkAAACzCAYAAAAjfziiAAAABGdBTUEAALGPC/xhBQAAABl0RVh0U29mdHdhcmUAUGFpbnQuTkVUIHYzLjUuODc7gF0AABaQSURBVHhe7Z0HsJ1VEcdjVyyJBWwoERUUS0DBrkFpdoMyimKJqCiikrGg2HsBJKioY8cuShMrWAB7QXkoipVYwI559l7+v5Cbebl5775vT//ut2dmJ3PzTtnzP7vfaXt2L7UkbbqUqttRdHvRCtEOohuJri26qujyon+J/ij6leinou+JZkRfFF2Qlh2vzRFoA4FLi409RW8WXST6XwT9XGWPEz1YdJU2uudcOALhCFxNRZ8h+kmEUkxSqD+r3reLdg5n0Us6AnUQuJKafabo4kzKMZ/ifFRt7VKnu96qI2BDYB9lZ98Qs6QKLfufjTPLtWwse25HoAwCV1Azx1ZSjnGl+rX4uH+ZbnsrjkA3BLZWti81oiAjhfmv+DlKdJluXfBcjkA+BK6vqr/fmILMnVk+It62ytd9r9kRmIwAdxstK8hIWT4nPv242KW5OAKcYH2t4RlkfJ9ylniFZ0+OQDEE3tIjBRkpzMnimYtNT45AdgTum1BBMDl5n+iVomeJuHx8nui1oo+LfpOwLZTlxdnR8QYGj8AVhcC6SME9V+WfLNq2A5rYemHj9QLRjyPbRUm4S7lHh3Y9iyMQjMBTIwQV5VolQvBDEkslyn8nggcUBT6uHMKAl3EEFkOAC8NfBAro8SqHLVeKdDlVwpIMa+HQ2/mXp2DE63AExhE4IFAoXxMxe0wahZX64+8DefqrynHH48kRSIrAJwMEkhOl0OVVF+YxapwN4IsZ6HVdGvA8jkBXBK6ujP80CiOPpq7RtYGIfHuobMjS6y+F+IvomheNQGA7lb2f6DDRG0Wnini4NyP6tugbojNEHxBxunqgaFcRD/+C0iONCsKX+rFBLYUVen4Af/D4lLDmvFSDCHBaisx9SISRa+h+laX4p0VPEy239PM9xkbPUf6SF3eXVXvfMvIIiF+2gOB5m0PgmuLoSSJmCIxaQxVjoXLUeaboISJkbGKy3lE8dLEKM/z9XgEgcW+yTQZevMq8CNxW1b9T9LeAMQ9VJK4OHi/idHWLhHGgRUv/oPxcOtZIIXcoD6zBqLcZhMDdVer0gooxn0L9UO1v8V7pNkamONGqlZ5u5BUQXlqLWW+3MwK3U072CaGzQI5yHATccNQDtMbSyOGdu54+402NvNKvE9Oz4TUmQuC6qodllWUlY5HV2LwXjvq52ih4XDrWTFa3RV+vyay3vSAC++sv642yFyv0lvJfEW/bj7g/yMjovpUH/hNGft3hXeUBG2t+qX6/2ziGFuGOzcusdoRosw08Z8+Wijkuq5msb11+VpNZb3szBO6iX5wiWeStZF7uX+4535jhLdHCCGbwNdNaI7+cVniqiwBf5ZeI/m0cO4tcxubl4IA90rzpbkbGMQGomY4x8ounF0/1EOCw5avGMYsVeEt5TJ6eLZp4OY61rKVS7ipqJlyfWvjlZaSnOgiwlP+TcbwsYxubF4ftd+oCDVa8XBBaGuTrUCt9ysjrc2oxOuB28bJ5knGcLPKXIi/8YdjbOZ1h7FCtt+Qo9G+NvGJF7KkcAnurKesxfQqh71oHpi5PDIEDoe/aCPkwk6/hwudWRj7/XonPkDHoexlMlThUafViELk9X7QiFOg7G4WPBvEsXzrxrNeizMyQnvIjwMcrxErbMpaxednLRvk+wKeu9X07G7Ll+fHf1AKnDz8yKgmOLTzlQ4Dl7xpRSWtdq7IQVS2ZlQgOqK0MnKkypZxWP8jIH9P+JrOCfHIy2Jq5UzjNOCZW+YrNf7b4u0nKEeLEivcXVsaOTMnEAnWx3v2BkbfPF+BrqE2sUsetByhWuYrJzwfyaFHwU91JA4vFbAhzuZ/JoohWvh4+VAnO2G/W9MTGtI5Fyfwo730yYrDk1oGzCZqLG9McaT9Vaj0x4ZJo3hdmORgcSJ27BczmJZWDts4UFXElFWOh+S4xGXWCMCZw99ZvHu5bwV49EMEt0U32nFzIWr3pWMcsJj82YTgLKbU/3qCJ1hv4uR3EoHD3yNHj1ARvFiGuhLDVKumkIrKrTRdfLu6I/xIjwLnLEtYc+8Pi6XEJgGF/w7NMa8IJQOjArFfZG1sb9PzzIsCebjaBHORUkg+LPzyqVEuhm/hxUGbUg+eK7iCaz4EEU+QtRGz+cR0TCirO6FZWQ2t6Gl6mrmAUGjoOJcphSXGoKKf30E4jigPs8xKDxRHzL0UsyXgxiHlLirUuy0NXkE7DOjETGHLoUULQQ9vgKgDnJc2k5eKEx/ChHSpRjiVWU6A1M3rdGeEkEE/8IfdkJcZ41AaHSlft3q1yOW+mpqwmKyWBc79acbKwo4pzM11yzKxtYQL1qLhu5i/NbTzLI2vncudfJ56qr0vzw5+tBTwW/rnBcZ0rN+eIPxS5F4mQ1V9oDFDcsxY7G+/FKHVjcmtl42Qo90cspn4ukAmfQXCpXiXWrq8QtfSgH7f6nrojgDcQDk9iBDh32YvF3wO6d6nNnNx/tBTnHXui3n1xCg8tj+SIemw18cmtEOP1Y5i6yb1oYYySN8etNu6IQpxY5wCeqL9+yjX/MK/Qf6c+zk89hpys4XZo0RAIySW5QIVsnAmLcEoDyzCWgZhIN3lMWGAsxpvgQ4Z5D5dvqYU6ZX28iR9MaHGmSfYIv6s8KKy5HyMasg0XNniteWqfT7E+Jj45SBhcwvyEJ5NnVVYWjg/3GRz6S5bwirP2h2qxmeYfG2c5P8IXEJxxM7vUdDPDF5WgktOeCMhkdd63mDDn+Du+Cnif4mkMATZkvBg7QcRXJAf4k+rkVOeDoh2mdGQwIMUmrjSu1vbeLx6xC/S0CAKsQdeIarih4Y0KR8ZFXrAVkAQ+Pjw4Cnl7YxXwmPxYabNP9BSAAHcuCG1pn7G8eHyVqEQs+gBYOhXBG0zM84IYobeU5WO4U6ceeaaJCDAFH1xhdlmvNg8T1QqWGioWGPzFvCC1CHlM3jeIzxrePkNx7U05orCeIipp/sI7CgSv9WNjnDwfL4oR3BJl+fhwyuYpMwI8xSUeSkkPgRwbo6QtJvgiclcJIY9pAz8Dy1sEcJp5wlsg+4eS+xZmslZOwnCyRhy/1h9FwR8GsO7OqaI2ciqGO9ZSMwtPi2mv5pHlzdX+N3swe2DlsFdF2fCmxxC4gX4T/7vUlxUBYL9S8naYtoijwdFpzNKnRFl8AvPeyFODCHCLXjIeH2vtEpbG26idj/ZAOZhpCcHR+mFHg6JbliUGiKPj2UJCxYnbWlEuS2OsEgiVXGIGiGljnXjklt9TjxDgBh2L0piBt5TFc+C+CfHZSnW9XtT6oygw+pBoWcK+e1WFEcD7ZEnnBrwV3zayj7uo/HcLKrjlYzA3L1YKOI/wNAUIcHQ7U1DoZtXWQSLrxp6l4jNENQw+rYrCC1TCvnmaIgQwhXhrQUVB6DDJ364jhpzQfbYwf1bFGOV/i/hkOehpShFgU5/ClWpXASNGH0u+SbMKvgF+3wMFYYbcf0rlwrs1hgDvp0sLJUe41xnjg0vJ43qgHHwQOFr3mJMDUyVurks7gyY02QM24nwn/Yszva4zUq18nK4Rfi9LvMGByVwvu8spVA0XSJ9SuyUtmkMVjPsZPN94GjgC2H9h6RsqSNNa7jPCBENST47ABgSIjlTj6XCLCsazX2IiummJK8cWCGAfdf7AZxT2aHdx2XAEJiHAnQbmJS1+4XPzdLL63ef3/S7ZBRG4pdqaHZCi8BbnEJHVOqDgkHhTLSLAY6HWXfKkmFlYXq5ocQCcp34gwAOnFILYah3vUP+u3I+hcC5bRqC0rVcJhcJMhpjsnhyBJAgQCKil4ESxSvQN9Yd4l54cgaQIED4Cc5JYAa1ZHtOStSKP/pVUNLyyuQjsrR99MCOZTxFR8Pv6cDoCJRDgFrrmbBDS9pniOfaVZAlsvY0pQQAzjVN7oijMei8UebjuKRG+PnVjmZgl4EzIV71UGSwGVvYJVOd1+hDg8q2Ux0irYn1EvF1r+iD3HvUNgT0b3cRzgvVy0VSGdO6bkAyZX5w1/Kbx5ZZ7cB+yhFbuO89Xv9y4goyWZ+vF536V8fLmB4jAsT1RkLn7mDeJZ3f9M0BhrdHlh/VQQUbKcp54x/zfkyOQDQEErKSbVOuJVpf8uCN9QjaEvOJBI4BfrO/1eBYZV6AT1BdiLHpyBJIgwEu9E6dIQUYK8xP1CZ9fnhyBaAQOn0IFGSmKe0SJFg+vAIdspULLddlT5MqDb63r+XA7AlYE2Kj/YYpnkXGF43KUaFqeHIFOCOCxkDV7ri93q/Vi0nK0yB9ldRKT4WZaqq7PDFBB5iru2eq/P+8drg5M7Dm30p8buIKMlAVHEY9wOXEE5iJwRf3Ay3urS6FafL1LmOSKKOwS2CMEmEFOr6AgsxXaDFG2H4jPEnHqeyQyw2J1WYUlFhtkDCVRzkNFrT7emqtQBDldI3I3qMPSjyXEeD+38NecgDjjXks4bp4pzEfIjEIZwtkRy8XTABDYWX0s7Tn+FLVJaIf5EseuR4n6cHl5kfgk3qSnKUbgQepbSYveWbX36I54InyllTdkVkGZXyryZ8IdB7Yv2RjQV4jYE4QIRkiZ09QWz30tCQvd4wvyGNKvUZkviM/tLJ3zvO0igHO2swoKHk9nDxTFbHS5p+iDaQxhvpmdPfUYAd55X1xQQTCtT2UwuFx19eWC843i9Uo9lpNBsk6g0PcVVA5iDd4vA9J4YHy26J8F+xK6BPu2eLxFBgy8ygwIHKA6S7n94V0GJ1NXydCPuVXuqh99eCH5F/F5UGYsvPoIBLhz+GzBL+7n1daKCH6tRYlKxbIm9EtfstwHxecyawc9fz4Err1ReErFOPyF2iNSVMzGPAYNLiS5mCwp9CFtrROPd4zpqJeNR4Av1UtEfyokMJhnHCnCOUTtxMUkfn9DhLdkGT5c7KnwyO+pIAI4hEY5OGotNeAnqa2bFOxjl6aYyQ4WsQ8ohUNoO58Wjzxo85QZAcKyrRWVvDH/ptrbPXO/Yqu/mSrgsVSoAJcqxxIR3wGeMiBwZ9XJRrDUngOh4UiXC72+LBMuJ17xKN96yDosHl4twq+yp0gEOMl5rIhosaW+dLTDDfJhIh5i9THdVUyzYS6JWUhbXxePrS1fezPeu4jT14tmCw80bkCPEF2jN0gtzOhS/endhfELURSPJ28QtmXKywa09KzBwLI8eatoGoNvPmTjzBgiwCXLHCc+c1/GGsSxnays9fcQvUfEV7zkoNAWa2NOrG7eDiRZOMEKGQd0pfG1tvd98cgqwpMQ4ITq+aILKg4cRoN3GNBo8EF6uujvFTHvojTwd6io1iVtVZHASO/+Ip5/1jx9+a7az2GEWBVcQ+OY0BCrpIvA1swzqOCobIKfKeI4tSbomMo/WeQv6S4xZ3+NqOTjs5Cxv1A87m74APQu6+3E8XGiGnuNuQOCILxD5CGbtxShffRf2KCFCHCpMqw6XjxtHzdiXpS0wp00WMxeHAx4WhgBPh4cXpQS+tB2sLZmL9vrhE1OS++y8cbIoytP3RB4jLKVMhINVRSWzPt26057uR4slrilDu186nLMZG7yYJcTbr/7EH77DeKzN8+EObFa25ByjJTNz9rtCjIqwcHGC0UlbeRCPpLfEo87hXezTEmcqZ3coIIAuFuZxssAd0g/bHR8R0rF8wBs+5pMGP59smEA8QXlR73xooOZyNsaHueRsrAXXhrf3XQ1sMQ6pQfAETLAFSXNuLNZ/m3jY471RjMWFMckBguP6tyC8/XHVOSrovNFKe5XPqx6PLRZGkXh9LLl1QOzCi6XniWq+v5n/0QKwlr3RaLbi3goNF9iFthNhL/ZGN+4mDcs1EYa8RlOLdhTPUXUeqgIjv+vU2NYuMiZjVSSr6k8m2qr8RpC/kTR+sD2McHwlA4BnM/NBI5FyElWSBmeCd8zXZe71RTjlQN/tjgri50GUdSvBAwOpil7duum5+qIAMtYvMa0HCqCcYfHIndmaGSINlPmHNGNOwLfJRuXSFgSW/nB8pVDB09pESBUxM8CxsM6fjH5WcGklMEtEGRphKCHMPkxlcvx2owwanTcyhPO5DylR4BQER8IGA/r+MXkZzXzsPRdv6TGVYGd/4TK5Zzmlqv+WSNvM7lA8no3IIBnGeuYxAh+SNm3i0ccjCRNHM1amcFkIMcMMt4xNvNW3jhR85QPAT5erYeKwOn4zqkguFWAEGJJukMqBhaph2NiwidbFOV1hXgbcjN9CBXBM2Ee4VlPWrcY11cZBRBhfVJh6aA9i5KwyYwGpnAf+9ocoSK4GLaMT+m8XDhHPanAe4WFadyBxh7zWgWC58HW4DbJplorswPMzyELoSJafirMZfXKkLFZblQQlAlHDzWS9SXkU2swOfA2Ww8VwTNhrEBM1wQcl1pmEQzMSs8iI7l7gZHXUwcusLW634dQERw6dI6WjENji5JgY1UrrTLyismCpzoIsB98gqjlUBE8E0amFk1cBFqUpKaZMoaQFl7J695TFhWBrBl2VO04zLaOW8n8x4q/iU7TLacSWIXWfLtBbA4reLfNKgJeeRcEMFx9maims8LF5GZG/C3oBtfi2IGwxDUTnViss+N/36smw972Zgi0HiqCgFF4k9kiWbT7jMqDjiM8q5Jw2uKpHQSIQclrUus4lsz/fvG3dC5klsZPr4z1AwPA9Zmk8qAt0HzroSJ+LL43mTZZTh++VBlvAoxalJq8t6nMsze/MAIcwWIgax3TUvm5vN6QLG8E8CdbM4UYYU5DNKuamJdoG+//Vtu8EopCmPIN6YtGTd6uBGrztMFbZuvruF9W4tWbtSPAqenjjB/tnIpylnjh+fKGZPW3dIi9/0lK4B3DCgovGz31CwHeJq0W4VnHOt4p8uO8BHe+mxnHHmpkhouh0omnvBcZ+QQwIj556icCCCn+Ck4QsexJoQCT6phRGzwmm/ceMOQWu7R3CqvN1ggMbns99R8B9pUsxdjkp/DTNpIP7ghZSXF/MzFhDWn12sdUWMrH1YrAL8nZi3Xc/95LBFhV7C0i4M/HRRw8dTXP/5XynibCCnilVYYJ22ydzkosZXA8EHrq0ayD5V6KZttM84T8lhuVh/uX1aJHi3AIcW8R1wDLYruAZlqVhGeR3IDnSnTcevI26gP7l4kGa7mY9nqnFwGWXCEuRpm+Nh2TJYTneqorxJXQSElqncAlhMCrahGBwwNmE4RyVrQqYYfwbM47EOvMNsqPh4ycLo4SdtWr6hsCGHT9LkI436uyMReNBCqN9WbOBg5Pg54cgWwIrIlQEr7khBY7UbSfaDMrynk45hyczdZhopnIdkezCI9nPDkCWRHgIgVPKKFLnbnlMME/V8RlEAEijxbh9R0z6TNEPJ1M0c6oDo58fbOeVTy88hECbMQtlsEpBT20Lk6ztvUhdARKIsBZc9cLmlDBTlWOfRTLNk+OQHEE1iReDqVSirn1YCnAjbwnR6AaAk9reEZZJ95wDOHJEaiOAJaR3K7nmAlC68ST49bVkXEGHIE5CGAp/KMGFIXnlM8TmVxU+kg6AqUQICDKWhF3IaEzQEw5jo19g15qtL2dKAR2UumTCu5VuP+4TxTHXtgRqIQAgX8IuZXyEcxopuElGjf3Hkm30uB6s2kRwPxktehkEUEdQ5dUWCG/U3SAiHcknhyBqUQAs5ZdRAeKjtqoOJi887j+QhGKQMAg/HcdL8I/7ENF208lGt6pqUDg/+d0diHpDRBwAAAAAElFTkSuQmCC\"><div style=\"margin-top: -20px; margin-left: 32px; border-top: 2px dashed #000\"></div></div><div style=\"font-size: 11px\"><div style=\"float: right\"><div style=\"font-weight: bold; font-size: 150%; text-transform: uppercase; text-align: right; font-size: 16px\">Payment slip</div><br><table><tbody><tr>";
				paymentAdviceCutaway_markup += "<td style=\"padding: 5px\">Reference</td><td style=\"padding: 5px; text-align: right; font-weight: bold\">" + prefixed + salesInvoice.Reference + "</td></tr>";
				if (!string.IsNullOrWhiteSpace(salesInvoice.PurchaseOrderNumber))
				{
					paymentAdviceCutaway_markup += "<tr><td style=\"padding: 5px\">"+Strings.PurchaseOrder+"</td><td style=\"padding: 5px; text-align: right; font-weight: bold\"># " + salesInvoice.PurchaseOrderNumber + "</td></tr>";
				}
				paymentAdviceCutaway_markup += "<tr><td style=\"padding: 5px\">Balance due</td><td style=\"padding: 5px; text-align: right; font-weight: bold; white-space: nowrap\">" + balanceDue.ToCurrencyString(currency, true) + "</td></tr>";
				if (salesInvoice.GetDueDate() != null) paymentAdviceCutaway_markup += "<tr><td style=\"padding: 5px\">Payment due</td><td style=\"padding: 5px; text-align: right; font-weight: bold\">" + salesInvoice.GetDueDate().Value.ToLocalShortDisplayString() + "</td></tr>";
				paymentAdviceCutaway_markup += "</tbody></table></div>";
				// The card payment section, with its boxes for card number, expiry, CVV,
				// cardholder, amount and signature, is added only when at least one card brand is
				// ticked, and it lists just the ticked brands.
				if (paymentAdviceCutaway.AmericanExpress || paymentAdviceCutaway.Diners || paymentAdviceCutaway.Mastercard || paymentAdviceCutaway.Visa)
				{
					paymentAdviceCutaway_markup += "<table><tbody><tr><td colspan=\"4\" style=\"padding: 5px; padding-top: 10px; padding-bottom: 10px\"><table><tbody><tr>";
					if (paymentAdviceCutaway.Visa) paymentAdviceCutaway_markup += "<td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"padding-left: 10px; padding-right: 20px\">Visa</td>";
					if (paymentAdviceCutaway.Mastercard) paymentAdviceCutaway_markup += "<td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"padding-left: 10px; padding-right: 20px\">Mastercard</td>";
					if (paymentAdviceCutaway.AmericanExpress) paymentAdviceCutaway_markup += "<td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"padding-left: 10px; padding-right: 20px\">AMEX</td>";
					if (paymentAdviceCutaway.Diners) paymentAdviceCutaway_markup += "<td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"padding-left: 10px; padding-right: 20px\">Diners</td>";
					paymentAdviceCutaway_markup += "</tr></tbody></table></td></tr><tr><td style=\"padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap\">Card number</td><td colspan=\"3\" style=\"padding: 5px 0px\"><table style=\"border-collapse: collapse\"><tbody><tr><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: none; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: none; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: none; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td></tr></tbody></table></td></tr><tr><td style=\"padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap\">Expiry date</td><td style=\"padding: 5px 0px\"><table style=\"border-collapse: collapse\"><tbody><tr><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: none; width: 16px; height: 24px; text-align: center; vertical-align: middle\">/</td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td></tr></tbody></table></td><td colspan=\"2\" style=\"padding: 5px 0px\"><table style=\"border-collapse: collapse; float: right\"><tbody><tr><td style=\"height: 24px; line-height: 24px; padding-right: 5px\">CVV number</td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td><td style=\"border: 1px solid #000; width: 16px; height: 24px\"></td></tr></tbody></table></td></tr><tr><td style=\"padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap\">Cardholder name</td><td colspan=\"3\" style=\"padding: 5px; border-bottom: 1px solid #000\"></td></tr><tr><td style=\"padding-right: 0px; padding: 5px; padding-top: 10px; width: 1px; white-space: nowrap\">Amount paid</td><td style=\"padding: 5px 0px; border-bottom: 1px solid #000; width: 100px; padding-top: 10px\"></td><td style=\"padding: 5px; text-align: right; width: 1px; padding-left: 20px; padding-top: 10px\">Signature</td><td style=\"padding: 5px; border-bottom: 1px solid #000; padding-top: 10px\"></td></tr></tbody></table></div></td></tr></tbody></table>";
				}
			}

			var viewData = new SalesInvoiceViewData();
			viewData.strings.invoice = template.Title;
			viewData.strings.to = Strings.To;
			viewData.strings.description = Strings.Description;
			viewData.strings.issue_date = Strings.Issue_date;
			viewData.strings.due_date = Strings.Due_date;
			viewData.strings.amount = Strings.Amount;
			viewData.strings.invoice_number = Strings.InvoiceNumber;
			viewData.strings.total = Strings.Total;
			viewData.strings.amount_credited = Strings.Amount_credited;
			viewData.strings.balance_due = Strings.Balance_due;
			viewData.strings.overdue = Strings.Overdue;
			viewData.strings.overpaid = Strings.Overpaid;
			viewData.strings.paid_in_full = Strings.Paid_in_full;
			viewData.strings.sales_quote = Strings.SalesQuote;
			viewData.strings.purchase_order = Strings.PurchaseOrder;
			viewData.strings.discount = Strings.Discount;
			viewData.strings.qty = Strings.Qty;
			viewData.strings.unit_price = Strings.Unit_price;
			viewData.strings.tax = Strings.Tax;
			viewData.strings.item = Strings.Item;
			viewData.strings.subtotal = Strings.Subtotal;
			viewData.issue_date = salesInvoice.IssueDate;
			viewData.due_date = salesInvoice.GetDueDate();
			// An invoice is overdue only when it has a due date that falls before today; an
			// invoice without a due date is never overdue.
			viewData.overdue = salesInvoice.GetDueDate() != null && salesInvoice.GetDueDate() < DateTimeWithTimeZone.Today;
			viewData.reference = prefixed + salesInvoice.Reference;
			viewData.purchase_order = salesInvoice.PurchaseOrderNumber ?? "";
			viewData.sales_quote = salesInvoice.SalesQuoteNumber ?? "";
			viewData.billing_address = salesInvoice.BillingAddress;
			// Every sales invoice custom field gets an entry keyed by its display name, empty when
			// the invoice has no value. The indexer is used, so two fields with the same name
			// leave the later value.
			if (customFieldsDictionary.ContainsKey(salesInvoiceGuid))
			{
				foreach (var customField in customFieldsDictionary[salesInvoiceGuid])
				{
					var val = string.Empty;
					if (salesInvoice.CustomFields != null && salesInvoice.CustomFields.ContainsKey(customField.Key)) val = salesInvoice.CustomFields[customField.Key];
					viewData.custom_fields[customField.Name] = val;
				}
			}
			viewData.customer.name = customer.Name;
			viewData.customer.email = customer.Email;
			viewData.customer.identifier = customer.BusinessIdentifier;
			viewData.customer.telephone = customer.Telephone;
			viewData.customer.fax = customer.Fax;
			viewData.customer.code = customer.Code;
			viewData.customer.mobile = customer.Mobile;
			// Only customer fields marked for display on the view are included. They are added
			// with Add, so two such fields with the same name make Add throw.
			if (customFieldsDictionary.ContainsKey(customerGuid))
			{
				foreach (var customField in customFieldsDictionary[customerGuid])
				{
					if (customField.DisplayOnView)
					{
						var val = string.Empty;
						if (customer.CustomFields != null && customer.CustomFields.ContainsKey(customField.Key)) val = customer.CustomFields[customField.Key];
						viewData.customer.custom_fields.Add(customField.Name, val);
					}
				}
			}
			viewData.business.name = businessDetails.BusinessName;
			viewData.business.identifier = businessDetails.BusinessIdentifier;
			viewData.business.contact_information = businessDetails.BusinessContactInformation;
			viewData.business.logo = logoSrc;
			// has_qty is true when any line has a quantity, or lacks one but posts to inventory
			// sales; has_item applies the same rule to the item.
			viewData.has_qty = salesInvoice.Lines.Any(x =>
			{
				if (x.Qty == null)
				{
					return x.Account == ChartOfAccounts.InventorySales;
				}
				return true;
			});
			// The count of distinct tax codes includes null as its own value, so lines with no tax
			// code add one to the count.
			viewData.distinct_taxes = salesInvoice.Lines.Select(x => x.TaxCode).Distinct().Count();
			viewData.has_discount = salesInvoice.Lines.Any(x => x.Discount != null);
			viewData.has_item = salesInvoice.Lines.Any(x =>
			{
				if (x.Item == null)
				{
					return x.Account == ChartOfAccounts.InventorySales;
				}
				return true;
			});
			// Zero components are dropped. When amounts include tax, each name is wrapped in the
			// Includes_XXX format string to show the tax is contained in the figures.
			viewData.tax_components = taxValues.Where(x => x.Value != 0m).Select(x => new SalesInvoiceViewData.TaxComponent { code = salesInvoice.AmountsIncludeTax ? string.Format(Strings.Includes_XXX, x.Key) : x.Key, amount = x.Value }).ToArray();
			viewData.subtotal = subtotal;
			viewData.total = total;
			viewData.tds_rate = salesInvoice.TdsRate;
			viewData.rounding = rounding;
			viewData.late_payment_fees = paidLate;
			// Credits are derived as what was charged minus what is still owed minus late fees.
			// With total 100, balance due 30 and late fees 5, the amount credited is 65.
			viewData.amount_credited = total - balanceDue - paidLate;
			viewData.balance_due = balanceDue;
			// Words are produced from the integer part only, so 1234.56 is spelled as 1234. The
			// words are null when the balance is not below int.MaxValue.
			viewData.balance_due_in_words = balanceDue < int.MaxValue ? ((int)balanceDue).NumberToWords() : null;
			viewData.notes = notes;
			viewData.terms_and_payment_advice = markdown.Transform(template.TermsAndPaymentAdvice ?? "");
			viewData.summary = salesInvoice.InvoiceSummary;
			viewData.amounts_include_tax = salesInvoice.AmountsIncludeTax;
			viewData.currency = currency;
			viewData.currency_symbol_prefix = prefix;
			viewData.currency_symbol_suffix = suffix;
			viewData.payment_advice_cutaway = paymentAdviceCutaway_markup;
			viewData.window_faced_envelope.horizontal_padding = envelope.CustomerAddressHorizontalPadding ?? 0;
			viewData.window_faced_envelope.vertical_padding = envelope.CustomerAddressVerticalPadding ?? 0;

			var decimals = Manager.Model.Master.Currencies.GetDecimalDigits(currency);
			var lines = new List<SalesInvoiceViewData.Line>();
			foreach (var item in salesInvoice.Lines)
			{
				var line = new SalesInvoiceViewData.Line();
				line.description = item.Description;
				line.discount = item.Discount;
				// A missing quantity is shown as 1, and the unit price is the line amount before
				// discount.
				line.qty = item.Qty ?? 1m;
				line.unit_price = item.Amount;
				// The line total uses the same discount, quantity and rounding as the subtotal
				// loop, so the line totals add up to the subtotal.
				line.total = Math.Round(GetAmount(item), decimals, MidpointRounding.AwayFromZero);

				if (item.TaxCode != null && taxCodes.ContainsKey(item.TaxCode.Value))
				{
					var taxCode = taxCodes[item.TaxCode.Value];
					// The tax shown on a line is the sum of its components, computed from the
					// already rounded line total.
					var taxAmount = taxCode.CalculateTaxAmounts(line.total, decimals, salesInvoice.AmountsIncludeTax).Sum(x => x.Item2);
					line.tax = new SalesInvoiceViewData.Tax() { code = taxCode.Name, amount = taxAmount };
				}

				// The item name comes first from a sales invoice item. Failing that, an inventory
				// sales line takes the inventory item's code, unit name and custom fields, and a
				// kit with the same key then replaces the name.
				var inventoryItem = item.Item != null && salesInvoiceItemsDictionary.ContainsKey(item.Item.Value) ? salesInvoiceItemsDictionary[item.Item.Value] : null;
				if (inventoryItem != null) line.item.name = inventoryItem.Name;
				else
				{
					if (item.Account == ChartOfAccounts.InventorySales && item.InventoryItem != null)
					{
						if (inventoryItemsDictionary.ContainsKey(item.InventoryItem.Value))
						{
							var invoiceInventoryItem = inventoryItemsDictionary[item.InventoryItem.Value];
							line.item.name = invoiceInventoryItem.Code;
							line.unit_name = invoiceInventoryItem.UnitName;
							if (customFieldsDictionary.ContainsKey(inventoryItemGuid))
							{
								foreach (var customField in customFieldsDictionary[inventoryItemGuid])
								{
									var val = string.Empty;
									if (invoiceInventoryItem.CustomFields != null && invoiceInventoryItem.CustomFields.ContainsKey(customField.Key)) val = invoiceInventoryItem.CustomFields[customField.Key];
									// Only the first value for a given field name is kept, so
									// duplicate names do not make Add throw.
									if (!line.item.custom_fields.ContainsKey(customField.Name)) line.item.custom_fields.Add(customField.Name, val);
								}
							}
						}

						if (inventoryKitsDictionary.ContainsKey(item.InventoryItem.Value))
						{
							line.item.name = inventoryKitsDictionary[item.InventoryItem.Value].Name;
						}
					}
				}

				lines.Add(line);
			}
			viewData.lines = lines.ToArray();

			return viewData;
		}

		/// <summary>
		/// Converts an object into a DotLiquid Hash by reflecting over its public and non-public
		/// instance fields, not properties. Null fields are left out. Listed scalar types are
		/// stored as they are, arrays become arrays of Hashes with each element converted
		/// recursively, and any other object is converted recursively into a nested Hash.
		/// </summary>
		public static Hash FromObject(object obj)
		{
			var hash = new Hash();
			if (obj != null)
			{
				foreach (var field in obj.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
				{
					var value = field.GetValue(obj);
					if (value != null)
					{
						if (field.FieldType == typeof(Hash) ||
							field.FieldType == typeof(string) ||
							field.FieldType == typeof(int) ||
							field.FieldType == typeof(bool) ||
							field.FieldType == typeof(decimal) ||
							field.FieldType == typeof(DateTime) ||
							field.FieldType == typeof(int?) ||
							field.FieldType == typeof(bool?) ||
							field.FieldType == typeof(decimal?) ||
							field.FieldType == typeof(DateTime?) ||
							field.FieldType == typeof(Guid) ||
							field.FieldType == typeof(Guid?)
							)
							hash[field.Name] = value;
						else
						{
							if (field.FieldType.IsArray)
							{
								var arr = new List<Hash>();
								for (int i = 0; i < ((Array)value).Length; i++)
								{
									arr.Add(FromObject(((Array)value).GetValue(i)));
								}
								hash[field.Name] = arr.ToArray();
							}
							else
								hash[field.Name] = FromObject(value);
						}
					}
				}
			}
			return hash;
		}

		/// <summary>
		/// Renders the given Liquid markup against this invoice's view model with the same filters
		/// and culture as Get. A syntax error is returned as a centred HTML error message instead
		/// of being thrown.
		/// </summary>
		public string GetHtmlView(string markup)
		{
			try
			{
				var template = DotLiquid.Template.Parse(markup);
				Hash parameters = FromObject(GetViewData());
				var result = template.Render(new RenderParameters(System.Globalization.CultureInfo.CurrentCulture) { Filters = new[] { typeof(MoneyFilters) }, LocalVariables = parameters });
				return result;
			}
			catch (SyntaxException ex)
			{
				return @"<div style=""text-align: center""><b>" + Strings.Error + "</b><br /><br />" + ex.Message + "</div>";
			}
		}

		/// <summary>
		/// Applies a percentage discount to the unit amount and then multiplies by the quantity,
		/// with no rounding. Amount 50 with discount 10 and quantity 3 gives 50 / 100 × 90 = 45,
		/// then 45 × 3 = 135; a missing discount or quantity skips that step.
		/// </summary>
		decimal GetAmount(TransactionLine line)
		{
			var amount = line.Amount;
			if (line.Discount != null)
			{
				amount = amount / 100m * (100m - line.Discount.Value);
			}
			if (line.Qty != null)
			{
				amount *= line.Qty.Value;
			}

			return amount;
		}
	}
}
