/*
 * Renders a read-only page for one sales quote, found by Key among the current file's objects. Get
 * first loads the quote, the customers, the quote template, the business details and the envelope
 * padding settings. It then writes a panel with action buttons (edit, clone, print/email and a
 * copy-to menu of other document forms), followed by a printable document body. The body lays out
 * the logo, title, customer address, date and reference, and business details, hands the line
 * items to TransactionLines, and renders notes and custom fields through Markdown. When no quote
 * matches, it redirects to the SalesQuotes list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager;
using Manager.Model;
using MarkdownSharp;

namespace ManagerServer.HttpHandlers.Businesses.Business.SalesQuotes
{
	/// <summary>
	/// FileID is not declared here, so it is inherited; each link built below passes it on so the
	/// target page opens in the same file.
	/// </summary>
	sealed class SalesQuoteView : HtmlResource
	{
		/// <summary>
		/// Selects the quote to show; it is compared with each SalesQuote's Key.
		/// </summary>
		public Guid Key;

		public override void Get()
		{
			// Title
			using(new Template(this, Manager.Globalization.Strings.SalesQuote))
			{
				// Objects
				SalesQuote Obj = Objects.Get(FileID.Value).OfType<SalesQuote>().SingleOrDefault(x => x.Key == Key);
				// SingleOrDefault throws if two quotes share the Key. When none matches, the
				// response redirects to the quote list and Get returns before any panel markup is
				// written.
				if (Obj == null) { Response.RedirectLocation = (new SalesQuotes { FileID = FileID }).ToUrl(); return; }
				// Customers are indexed by Key so the quote's To reference can be looked up
				// directly; ToDictionary throws if two customers share a key.
				Dictionary<Guid, Customer> Customers = Objects.Get(FileID.Value).OfType<Customer>().ToDictionary(x => x.Key);
				// Falls back to a default-constructed template when none is stored under the fixed
				// key, so the Title and ReferenceNumberPrefix checks below never dereference null.
				SalesQuoteTemplate SalesQuoteTemplate = Objects.Get(FileID.Value).OfType<SalesQuoteTemplate>().FirstOrDefault(x => x.Key == Manager.Serialization.SalesQuoteTemplate) ?? new SalesQuoteTemplate();
				// Data (Business details)
				ManagerServer.Extensions.BusinessName.BusinessDetails BusinessDetails = ManagerServer.Extensions.BusinessName.GetBusinessDetails(this);
				// Same fallback as the template; its nullable paddings are offsets added to the
				// base spacing of the address block.
				WindowFacedEnvelope WindowFacedEnvelope = Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();
				// Data
				string ReferenceNumberPrefix = "# ";
				// The prefix stays "# " unless the template's prefix has visible text; for
				// example, prefix "Q-" with Reference "1001" prints "Q-1001".
				if (!string.IsNullOrWhiteSpace(SalesQuoteTemplate.ReferenceNumberPrefix)) ReferenceNumberPrefix = SalesQuoteTemplate.ReferenceNumberPrefix;
				if (string.IsNullOrWhiteSpace(BusinessDetails.BusinessName)) BusinessDetails.BusinessName = ManagerServer.Extensions.BusinessName.GetBusinessName(this);
				ManagerServer.Extensions.Tabs.Collection Tabs = ManagerServer.Extensions.Tabs.GetTabs(this, true);
				// Null when the quote has no recipient or the recipient's key no longer matches a
				// customer.
				Customer Customer = Obj.To != null && Customers.ContainsKey(Obj.To.Value) ? Customers[Obj.To.Value] : null;
				string CustomerEmail = "";
				// In those same cases the email stays an empty string rather than null when it is
				// handed to the email button.
				if (Obj.To != null && Customers.ContainsKey(Obj.To.Value)) CustomerEmail = Customers[Obj.To.Value].Email;
				// Data (Currency)
				Guid? BaseCurrency = this.GetBaseCurrencyGuid();
				Guid? Currency = null;
				// Currency is set only when both a base currency and a customer exist, and the
				// customer's own currency wins. With no base currency it stays null even if the
				// customer has one; the value goes to TransactionLines.
				if (BaseCurrency != null && Customer != null) Currency = Customer.Currency.HasValue ? Customer.Currency.Value : BaseCurrency;
				//
				using(Div(null, "panel panel-default"))
				{
					// Action buttons
					using(Div(null, "panel-heading"))
					{
						using(Span(null, "header")) Write(Manager.Globalization.Strings.SalesQuote);
						Write("&nbsp;&nbsp;");
						// The Referrer lets the form return to this view after editing.
						string UrlEdit = (new SalesQuoteForm { FileID = FileID, Key = Key, Referrer = this.ToReferrer() }).ToUrl();
						using(A(UrlEdit, null, "btn btn-default btn-sm", "font-weight: bold")) Write(Manager.Globalization.Strings.Edit);
						Write("&nbsp;");
						// Clone opens a new SalesQuoteForm seeded from this quote through Source.
						// Its Referrer is a SalesQuoteView without a Key, paired with
						// AppendKeyToReferrer.
						string UrlClone = (new HttpHandlers.Businesses.Business.SalesQuotes.SalesQuoteForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = (new HttpHandlers.Businesses.Business.SalesQuotes.SalesQuoteView { FileID = FileID }).ToReferrer(), Source = Key }).ToUrl();
						using(A(UrlClone, null, "btn btn-default btn-sm", "font-weight: bold")) Write(Manager.Globalization.Strings.Clone);
						Write("&nbsp;");
						EmailTemplate Template = this.GetEmailTemplate(Manager.Serialization.EmailTemplateSalesQuote);
						// A null subject becomes empty, and every "{{reference}}" is replaced; for
						// example, "Quote {{reference}}" with Reference "1001" gives "Quote 1001".
						string Subject = (Template.Subject ?? "").Replace("{{reference}}", Obj.Reference);
						ManagerServer.Extensions.PrintEmailButtons.WritePrintEmailButtons(this, Subject, CustomerEmail, Template.Body);
						// The copy-to menu is written only when at least one of the five target
						// tabs is visible, so it never appears empty.
						if (Tabs.SalesInvoices.Visible || Tabs.PurchaseOrders.Visible || Tabs.PurchaseInvoices.Visible || Tabs.DeliveryNotes.Visible || Tabs.SalesOrders.Visible)
						{
							Write("&nbsp;");
							using(Div(null, "btn-group"))
							{
								// The last argument adds the data attribute that makes the button
								// open the dropdown.
								using(Button(null, "btn btn-default dropdown-toggle btn-sm", "font-weight: bold", null, null, null, null, new string[] { "toggle=dropdown" }))
								{
									Write(Manager.Globalization.Strings.CopyTo);
									Write("&nbsp;…");
								}
								using(Ul(null, "dropdown-menu"))
								{
									if (Tabs.SalesOrders.Visible)
									using(Li())
									{
										// Each menu entry follows the clone pattern: a new form of
										// another document type, seeded with Source = Key.
										string Url = (new HttpHandlers.Businesses.Business.SalesOrders.SalesOrderForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = (new HttpHandlers.Businesses.Business.SalesOrders.SalesOrderView { FileID = FileID }).ToReferrer(), Source = Key }).ToUrl();
										using(A(Url)) Write(Manager.Globalization.Strings.NewSalesOrder);
									}
									if (Tabs.SalesInvoices.Visible)
									using(Li())
									{
										string Url = (new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = (new HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceView { FileID = FileID }).ToReferrer(), Source = Key }).ToUrl();
										using(A(Url)) Write(Manager.Globalization.Strings.NewSalesInvoice);
									}
									if (Tabs.PurchaseOrders.Visible)
									using(Li())
									{
										string Url = (new HttpHandlers.Businesses.Business.PurchaseOrders.PurchaseOrderForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = (new HttpHandlers.Businesses.Business.PurchaseOrders.PurchaseOrderView { FileID = FileID }).ToReferrer(), Source = Key }).ToUrl();
										using(A(Url)) Write(Manager.Globalization.Strings.NewPurchaseOrder);
									}
									if (Tabs.PurchaseInvoices.Visible)
									using(Li())
									{
										string Url = (new HttpHandlers.Businesses.Business.PurchaseInvoices.PurchaseInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = (new HttpHandlers.Businesses.Business.PurchaseInvoices.PurchaseInvoiceView { FileID = FileID }).ToReferrer(), Source = Key }).ToUrl();
										using(A(Url)) Write(Manager.Globalization.Strings.NewPurchaseInvoice);
									}
									if (Tabs.DeliveryNotes.Visible)
									using(Li())
									{
										string Url = (new HttpHandlers.Businesses.Business.DeliveryNotes.DeliveryNoteForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = (new HttpHandlers.Businesses.Business.DeliveryNotes.DeliveryNoteView { FileID = FileID }).ToReferrer(), Source = Key }).ToUrl();
										using(A(Url)) Write(Manager.Globalization.Strings.NewDeliveryNote);
									}
								}
							}
						}
					}
					// Content
					using(Div(null, "panel-body well"))
					{
						// Fixes the width and padding of the document body; the id
						// printable-content marks the part meant for printing.
						using(Div("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px"))
						{
							using(Style())
							{
								// In print media, left-aligns and enlarges h3 inside div.frame;
								// the other two rules pad the description and amount cells of the
								// line table.
								Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
								Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
								Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
							}
							// Header
							using(Div(null, null, "line-height: 175%"))
							{
								// Logo
								{
									Logo T = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
									// Only the first Logo object is used, and only when it has
									// non-empty content.
									if (T != null && T.Content != null && T.Content.Length != 0)
									{
										using(Div(null, null, "float: right")) Img((new HttpHandlers.Businesses.Business.Settings.Logo.BusinessLogo { FileID = FileID, Key = T.Key }).ToUrl(), "max-width: 300px; max-height: 150px");
									}
								}
								// Header
								using(H1(null, null, "float: left; margin-bottom: 20px; margin-top: 0px"))
								{
									// The title comes from the quote's custom header when enabled
									// and non-blank, else from the template title, else from the
									// default Quote string.
									if (Obj.CustomDocumentHeader && !string.IsNullOrWhiteSpace(Obj.DocumentHeader)) Write(Obj.DocumentHeader);
									else if (!string.IsNullOrWhiteSpace(SalesQuoteTemplate.Title)) Write(SalesQuoteTemplate.Title);
									else Write(Manager.Globalization.Strings.Quote);
								}
								// Customeraddress
								{
									// Vertical spacer
									int PaddingTop = 20;
									// The spacer is 20px plus the envelope offset; an offset of 30
									// gives 50px. Its clear: both moves the address below the
									// floated title and logo.
									if (WindowFacedEnvelope.CustomerAddressVerticalPadding != null) PaddingTop += WindowFacedEnvelope.CustomerAddressVerticalPadding.Value;
									using(Div(null, null, "clear: both; padding-top: " + PaddingTop + "px"))
									{
									}
									// Horzontal spacer
									Customer Entity = Obj.To != null && Customers.ContainsKey(Obj.To.Value) ? Customers[Obj.To.Value] : null;
									string HeaderTo = Obj.To != null && Customers.ContainsKey(Obj.To.Value) ? Customers[Obj.To.Value].Name : null;
									string Address = Obj.BillingAddress;
									// The whole To block is skipped when both the customer name
									// and the billing address are blank.
									if (!string.IsNullOrWhiteSpace(HeaderTo) || !string.IsNullOrWhiteSpace(Address))
									{
										int PaddingRight = 10;
										// The gap after the "To" label is 10px plus the envelope
										// offset; an offset of 15 gives 25px.
										if (WindowFacedEnvelope.CustomerAddressHorizontalPadding != null) PaddingRight += WindowFacedEnvelope.CustomerAddressHorizontalPadding.Value;
										using(Div(null, null, "float: left; padding-right: " + PaddingRight + "px; line-height: 175%; font-size: 13px")) Write("<b>" + Manager.Globalization.Strings.To + "</b>");
										using(Div(null, null, "float: left; max-width: 250px; line-height: 175%; font-size: 13px"))
										{
											if (!string.IsNullOrWhiteSpace(HeaderTo)) Write(System.Net.WebUtility.HtmlEncode(HeaderTo));
											if (!string.IsNullOrWhiteSpace(Address))
											{
												Br();
												// Encoding comes before the newline replacement, so
												// the inserted <br /> tags stay markup while the
												// address text is escaped; "1 Main St\nTown" prints
												// on two lines.
												Write(System.Net.WebUtility.HtmlEncode(Address).Replace("\n", "<br />"));
											}
											// The customer's business identifier goes on its own
											// line, and only when it is set.
											if (Entity != null && !string.IsNullOrWhiteSpace(Entity.BusinessIdentifier))
											{
												Br();
												Write(Entity.BusinessIdentifier);
											}
										}
									}
								}
								// Date / Reference
								using(Table(null, null, "float: right"))
								{
									using(Tr())
									{
										// The left cell holds date and reference, separated by a
										// right border from the business details in the right
										// cell.
										using(Td(null, null, "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
										{
											using(Div())
											{
												Write("<b>" + Manager.Globalization.Strings.Date + "</b>");
												Br();
												Write(Obj.IssueDate.ToLocalShortDisplayString());
											}
											using(Div(null, null, "margin-top: 10px"))
											{
												Write("<b>" + Manager.Globalization.Strings.Reference + "</b>");
												Br();
												Write(ReferenceNumberPrefix);
												Write(Obj.Reference);
											}
										}
										using(Td(null, null, "padding-left: 20px; vertical-align: top"))
										{
											Write("<b>" + BusinessDetails.BusinessName + "</b>");
											if (!string.IsNullOrWhiteSpace(BusinessDetails.BusinessContactInformation))
											{
												Br();
												// Newlines in the contact information become line
												// breaks.
												Write(BusinessDetails.BusinessContactInformation.Replace("\n", "<br />"));
											}
											if (!string.IsNullOrWhiteSpace(BusinessDetails.BusinessIdentifier))
											{
												Br();
												Write(BusinessDetails.BusinessIdentifier);
											}
										}
									}
								}
							}
							// Clears the floats of the header so the summary and lines start below
							// it.
							using(Div(null, null, "clear: both")) { }
							// Summary
							if (!string.IsNullOrWhiteSpace(Obj.QuoteSummary))
							{
								using(Div(null, null, "font-weight: bold; font-size: 14px; margin-top: 20px")) Write(Obj.QuoteSummary);
							}
							// Lines
							using(Div(null, null, "margin-top: 20px"))
							{
								// Line layout, tax handling and rounding are left to
								// TransactionLines; Currency may be null here.
								new ManagerServer.Extensions.TransactionLines(this) { Lines = Obj.Lines, AmountsIncludeTax = Obj.AmountsIncludeTax, Currency = Currency, RoundingMethod = Obj.RoundingMethod }.Write();
							}
							// Notes
							MarkdownSharp.Markdown Markdown = new MarkdownSharp.Markdown { AutoNewLines = true, StrictBoldItalic = true };
							// A single Markdown instance serves both the notes and each custom
							// field; AutoNewLines turns single newlines into breaks.
							if (!string.IsNullOrWhiteSpace(Obj.Notes))
							{
								using(Div(null, null, "margin-top: 20px")) Write(Markdown.Transform(Obj.Notes));
							}
							// Custom fields
							foreach (CustomField Field in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.SalesQuote && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name))
							{
								// Fields come only from SalesQuote-type definitions with
								// DisplayOnView, ordered by Position and then Name. A field is
								// skipped when the quote has no value for it or the value is
								// blank.
								if (Obj.CustomFields != null && Obj.CustomFields.ContainsKey(Field.Key))
								{
									string Value = Obj.CustomFields[Field.Key];
									if (!string.IsNullOrWhiteSpace(Value))
									{
										using(Div(null, null, "margin-top: 20px"))
										{
											using(Div(null, null, "font-weight: bold")) Write(System.Net.WebUtility.HtmlEncode(Field.Name));
											// The value is HTML-encoded before the Markdown
											// transform, so HTML typed into the field shows as
											// text.
											using(Div()) Write(Markdown.Transform(System.Net.WebUtility.HtmlEncode(Value)));
										}
									}
								}
							}
						}
						// Clears the remaining floats so the well's background extends past the
						// printable content.
						using(Div(null, null, "clear: both")) { }
					}
				}
			}
		}
	}
}
