/*
 * Renders a printable view of one purchase order, or redirects to the purchase order list when the
 * key matches nothing in the file. The order is combined with its supplier, the stored purchase
 * order template, the window envelope settings, business details and the tax codes. The header
 * holds Edit, Clone, print/email and, when purchase invoices are visible, a Copy-to menu. The body
 * lays out the logo and title, the supplier address offset by envelope padding, dates and
 * reference, business details, description, line items, visible custom fields, and a delivery and
 * authorization row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders
{
	internal sealed class PurchaseOrderView : HtmlResource
	{
		public Guid Key;

		public override void Get()
		{
			using (new Template(this, Strings.PurchaseOrder))
			{
				// Null when no order has this key; SingleOrDefault throws if several do.
				var po = Objects.Get(FileID.Value).OfType<PurchaseOrder>().SingleOrDefault(x => x.Key == Key);
				if (po == null)
				{
					// Only the redirect location is set in this branch; no order markup is
					// written.
					Response.RedirectLocation = new PurchaseOrders
					{
						FileID = FileID
					}.ToUrl();
				}
				else
				{
					var suppliers = Objects.Get(FileID.Value).OfType<Supplier>().ToDictionary(x => x.Key);
					// A new default template or envelope is used when none is stored, so their
					// settings read as unset.
					var template = Objects.Get(FileID.Value).OfType<PurchaseOrderTemplate>().FirstOrDefault(x => x.Key == Serialization.PurchaseOrderTemplate) ?? new PurchaseOrderTemplate();
					var businessDetails = this.GetBusinessDetails();
					var envelopeTemplate = Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();
					// The reference shows "# " unless the template has a non-blank prefix; with
					// prefix "PO-" and reference "17" it reads "PO-17".
					string prefix = "# ";
					if (!string.IsNullOrWhiteSpace(template.ReferenceNumberPrefix))
						prefix = template.ReferenceNumberPrefix;
					// Falls back to the business name on the in-memory details object, so only
					// this page's output changes.
					if (string.IsNullOrWhiteSpace(businessDetails.BusinessName))
						businessDetails.BusinessName = this.GetBusinessName();
					var codes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key);
					// Supplier is null when the order has none or the key is missing, and then to,
					// address and email are all null.
					var supplier = po.Supplier.HasValue && suppliers.ContainsKey(po.Supplier.Value) ? suppliers[po.Supplier.Value] : null;
					string to = supplier?.Name;
					string address = supplier?.Address;
					string email = supplier?.Email;
					var tabs = ManagerServer.Extensions.Tabs.GetTabs(this, true);

					Guid? currencyGuid = null;
					Guid? baseCurrencyGuid = this.GetBaseCurrencyGuid();
					// Currency is set only when a base currency exists and there is a supplier,
					// taking the supplier's currency or else the base. Otherwise null goes to the
					// line table.
					if (baseCurrencyGuid.HasValue && supplier != null)
						currencyGuid = supplier.Currency ?? baseCurrencyGuid.Value;

					using (Style())
					{
						// The print rule left-aligns and enlarges the frame heading only on
						// printed output.
						Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
						Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
						Write("table.invoice-lines td.account { padding: 5px; padding-left: 10px }");
						Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
					}

					using (Div(@class: "panel panel-default"))
					{
						using (Div(@class: "panel-heading"))
						{
							using (Span(@class: "header")) Write(Strings.PurchaseOrder);
							Write("&nbsp;&nbsp;");
							using (A(href: new PurchaseOrderForm { FileID = FileID, Key = Key, Referrer = this.ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Edit);
							Write("&nbsp;");
							// Clone opens a new order form seeded through Source with this order's
							// key. Its referrer is a key-less view with AppendKeyToReferrer set.
							using (A(href: new PurchaseOrderForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new PurchaseOrderView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Clone);
							Write("&nbsp;");
							var template1 = this.GetEmailTemplate(Serialization.EmailTemplatePurchaseOrder);
							// A null subject becomes empty before every "{{reference}}" is
							// replaced; a subject of "PO {{reference}}" with reference "17"
							// becomes "PO 17".
							string subject = ((template1.Subject ?? "") as string).Replace("{{reference}}", po.Reference);
							this.WritePrintEmailButtons(subject, email, template1.Body);
							// The Copy-to dropdown and its new-invoice entry appear only when the
							// purchase invoices tab is visible. The entry passes this order's key
							// as Source.
							if (tabs.PurchaseInvoices.Visible)
							{
								Write("&nbsp;");
								using (Div(@class: "btn-group"))
								{
									using (Button(@class: "btn btn-default dropdown-toggle btn-sm", style: "font-weight: bold", attributes: new[] { "toggle=dropdown" }))
									{
										Write(Strings.CopyTo); Write("&nbsp;…");
									}
									using (Ul(@class: "dropdown-menu"))
									{
										if (tabs.PurchaseInvoices.Visible)
											using (Li())
												using (A(href: new PurchaseInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new PurchaseInvoiceView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl())) Write(Strings.NewPurchaseInvoice);
									}
								}
							}
						}

						using (Div(@class: "panel-body well"))
						{
							using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
							{
								using (Div(style: "line-height: 175%"))
								{
									var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
									// Only the first stored logo is used, and only when it has
									// non-empty content.
									if (logo != null && logo.Content != null && logo.Content.Length > 0)
									{
										using (Div(style: "float: right"))
											Img(src: new Settings.Logo.BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), style: "max-width: 300px; max-height: 150px");
									}

									using (H1(style: "float: left; margin-bottom: 20px; margin-top: 0px")) Write(Strings.PurchaseOrder);

									// Envelope vertical padding is added to a 20px base; a padding
									// of 15 gives a 35px spacer before the address.
									int offsetAboveAddress = 20;
									if (envelopeTemplate.CustomerAddressVerticalPadding.HasValue)
										offsetAboveAddress = offsetAboveAddress + envelopeTemplate.CustomerAddressVerticalPadding.Value;

									// The clear-both spacer starts the address below the floated
									// logo and title.
									using (Div(style: "clear: both; height: " + offsetAboveAddress + "px"))
									{
									}

									// The To block is written only when the supplier name or
									// address is non-blank.
									if (!string.IsNullOrWhiteSpace(to) || !string.IsNullOrWhiteSpace(address))
									{
										// Horizontal padding adds to a 10px gap; a padding of 5
										// gives 15px between the label and the details.
										int spaceBetweenLabelsAndDetails = 10;
										if (envelopeTemplate.CustomerAddressHorizontalPadding.HasValue)
											spaceBetweenLabelsAndDetails = spaceBetweenLabelsAndDetails + envelopeTemplate.CustomerAddressHorizontalPadding.Value;

										using (Div(style: "float: left; padding-right: " + spaceBetweenLabelsAndDetails + "px; line-height: 175%; font-size: 13px")) Write("<b>" + Strings.To + "</b>");
										using (Div(style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px"))
										{
											if (!string.IsNullOrWhiteSpace(to))
												Write(WebUtility.HtmlEncode(to));

											if (!string.IsNullOrWhiteSpace(address))
											{
												Br();
												// Encoding happens before newlines become <br />, so
												// the inserted tags survive while the address text
												// is escaped.
												Write(WebUtility.HtmlEncode(address).Replace("\n", "<br />"));
											}
										}
									}

									using (Table(style: "float: right"))
									using (Tr())
									{
										using (Td(style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
										{
											using (Div()) { Write("<b>" + Strings.Issue_date + "</b>"); Br(); Write(po.Date.ToLocalShortDisplayString()); }
											// The delivery date row appears only when the order
											// has one.
											if (po.DeliveryDate.HasValue) using (Div(style: "margin-top: 10px")) { Write("<b>" + Strings.DeliveryDate + "</b>"); Br(); Write(po.DeliveryDate.ToLocalShortDisplayString()); }
											using (Div(style: "margin-top: 10px")) { Write("<b>" + Strings.PurchaseOrderNumber + "</b>"); Br(); Write(prefix); Write(po.Reference); }
										}
										using (Td(style: "padding-left: 20px; vertical-align: top"))
										{
											Write("<b>" + businessDetails.BusinessName + "</b>");
											if (!string.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation)) { Br(); Write(businessDetails.BusinessContactInformation.Replace("\n", "<br />")); }
											if (!string.IsNullOrWhiteSpace(businessDetails.BusinessIdentifier)) { Br(); Write(businessDetails.BusinessIdentifier); }
										}
									}
								}

								// Clears the floated address and detail table so the following
								// content starts below both.
								using (Div(style: "clear: both"))
								{
								}

								if (!string.IsNullOrWhiteSpace(po.Description))
								{
									using (Div(style: "font-weight: bold; margin-top: 20px; font-size: 14px"))
									{
										Write(WebUtility.HtmlEncode(po.Description));
									}
								}

								using (Div(style: "margin-top: 20px"))
									new ManagerServer.Extensions.TransactionLines(this) { Lines = po.Lines, AmountsIncludeTax = po.AmountsIncludeTax, Currency = currencyGuid }.Write();

								var markdown = new MarkdownSharp.Markdown { AutoNewLines = true, StrictBoldItalic = true };
								// Only purchase order custom fields marked for display are shown,
								// ordered by Position and then Name.
								foreach (var field in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.PurchaseOrder && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name))
								{
									// A field is skipped when the order has no value for it or the
									// value is blank.
									if (po.CustomFields != null && po.CustomFields.ContainsKey(field.Key))
									{
										string value = po.CustomFields[field.Key];
										if (!string.IsNullOrWhiteSpace(value))
											using (Div(style: "margin-top: 20px"))
											{
												using (Div(style: "font-weight: bold")) Write(WebUtility.HtmlEncode(field.Name));
												// The value is HTML-encoded before the Markdown
												// transform, so raw HTML shows as text while
												// Markdown formatting still applies.
												using (Div()) Write(markdown.Transform(WebUtility.HtmlEncode(value)));
											}
									}
								}

								// Each of the three cells is written only when its field is
								// non-blank, so the row can hold zero to three cells.
								using (Table(style: "width: 100%; margin-top: 20px"))
								using (Tr())
								{
									if (!string.IsNullOrWhiteSpace(po.DeliveryAddress))
										using (Td(style: "vertical-align: top"))
										using (Div(style: "line-height: 175%"))
										{
											using (Span(style: "font-weight: bold")) Write(Strings.DeliveryAddress);
											Br();
											Write(WebUtility.HtmlEncode(po.DeliveryAddress).Replace("\n", "<br />"));
										}

									if (!string.IsNullOrWhiteSpace(po.DeliveryInstructions))
										using (Td(style: "vertical-align: top"))
										using (Div(style: "line-height: 175%"))
										{
											using (Span(style: "font-weight: bold")) Write(Strings.DeliveryInstructions);
											Br();
											Write(WebUtility.HtmlEncode(po.DeliveryInstructions).Replace("\n", "<br />"));
										}

									// The authorized-by cell aligns to the bottom and shows the
									// name in a bordered box beside its label.
									if (!string.IsNullOrWhiteSpace(po.AuthorizedBy))
										using (Td(style: "vertical-align: bottom"))
										using (Table(style: "width: 100%"))
										using (Tr())
										{
											using (Td(style: "text-align: right; padding: 10px; font-weight: bold")) Write(Strings.AuthorizedBy);
											using (Td(style: "border: 1px solid #000; padding: 10px; text-align: center")) Write(WebUtility.HtmlEncode(po.AuthorizedBy));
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
