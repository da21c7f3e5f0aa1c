/*
 * Renders a credit note as a printable page. It loads the note by Key and redirects to the list
 * when the note is missing. It gathers the customer, business details, envelope padding and
 * currency, then writes a panel with Edit, Clone, print and e-mail buttons above a printable area.
 * That area holds the logo, title, address block, date and reference, business details, lines and
 * custom fields marked for display. User text is HTML-encoded before newlines become <br /> tags.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CreditNotes
{
    using System;
    using System.Linq;
    using System.Net;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // A credit note as printed or e-mailed to the customer.
    sealed class CreditNoteView : HtmlResource
    {
        /// <summary>
        /// Key of the credit note to show.
        /// </summary>
        public Guid Key;

        public override void Get()
        {
            var creditNote = Objects.Get(FileID.Value).OfType<CreditNote>().SingleOrDefault(x => x.Key == Key);
            // A key that matches no credit note sets a redirect to the list and returns before any
            // page output.
            if (creditNote == null)
            {
                Response.RedirectLocation = new CreditNotes { FileID = FileID }.ToUrl();
                return;
            }

            // Null when To is unset or names an unknown customer. The address block is then
            // skipped, the e-mail recipient is empty, and the currency stays the base currency.
            var customer = creditNote.To.HasValue ? Objects.Get(FileID.Value).OfType<Customer>().SingleOrDefault(x => x.Key == creditNote.To.Value) : null;
            var businessDetails = this.GetBusinessDetails();
            // Falls back to the business name when the details give none.
            var businessName = string.IsNullOrWhiteSpace(businessDetails.BusinessName) ? this.GetBusinessName() : businessDetails.BusinessName;
            // Stored under a fixed key; otherwise a default instance is used, and its null
            // paddings count as 0 below.
            var envelope = Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();

            // Starts as the base currency and switches to the customer's currency when both are
            // known. A customer without a currency keeps the base one. A null base currency stays
            // null even if the customer has a currency.
            Guid? currency = this.GetBaseCurrencyGuid();
            if (currency.HasValue && customer != null)
                currency = customer.Currency ?? currency.Value;

            using (new Template(this, Strings.CreditNote))
            {
                using (Style())
                {
                    // When printed, the heading moves left and grows to 24pt.
                    Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                    Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                    Write("table.invoice-lines td.account { padding: 5px; padding-left: 10px }");
                    Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
                }

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header")) Write(Strings.CreditNote);
                        Write("&nbsp;&nbsp;");
                        // Edit returns here through the referrer.
                        using (A(href: new CreditNoteForm { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Edit);
                        Write("&nbsp;");
                        // Clone opens a new form with Source set to this note and no Key, so
                        // PreGet copies this note. It uses the keyless CreditNoteView referrer
                        // with AppendKeyToReferrer, the same pairing the New credit note button
                        // uses.
                        using (A(href: new CreditNoteForm { FileID = FileID, AppendKeyToReferrer = true, Source = Key, Referrer = new CreditNoteView { FileID = FileID }.ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Clone);
                        Write("&nbsp;");
                        var emailTemplate = this.GetEmailTemplate(Manager.Serialization.EmailTemplateCreditNote);
                        // Falls back to the generic title, then replaces {{reference}}: a subject
                        // of "Credit note {{reference}}" with reference 17 becomes "Credit note
                        // 17". A missing reference becomes empty text.
                        var subject = (emailTemplate.Subject ?? Strings.CreditNote).Replace("{{reference}}", creditNote.Reference ?? "");
                        // Recipient is the customer's e-mail, or empty when there is no customer.
                        this.WritePrintEmailButtons(subject, customer == null ? "" : customer.Email, emailTemplate.Body ?? "");
                    }

                    using (Div(@class: "panel-body well"))
                    using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
                    {
                        using (Div(style: "line-height: 175%"))
                        {
                            // Only the first Logo object is used, and only when it has content.
                            // The image is served through the BusinessLogo handler.
                            var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
                            if (logo != null && logo.Content != null && logo.Content.Length > 0)
                            {
                                using (Div(style: "float: right"))
                                    Img(src: new ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo.BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), style: "max-width: 300px; max-height: 150px");
                            }

                            using (H1(style: "float: left; margin-bottom: 20px; margin-top: 0px")) Write(Strings.CreditNote);

                            // A spacer of 20px plus the envelope's vertical padding; a padding of
                            // 15 gives 35px above the address.
                            var offsetAboveAddress = 20 + (envelope.CustomerAddressVerticalPadding ?? 0);
                            using (Div(style: "clear: both; height: " + offsetAboveAddress + "px"))
                            {
                            }

                            if (customer != null)
                            {
                                // The gap between the "To" label and the address is 10px plus the
                                // horizontal padding; a padding of 5 gives 15px.
                                var spaceBetweenLabelsAndDetails = 10 + (envelope.CustomerAddressHorizontalPadding ?? 0);
                                using (Div(style: "float: left; padding-right: " + spaceBetweenLabelsAndDetails + "px; line-height: 175%; font-size: 13px")) Write("<b>" + Strings.To + "</b>");
                                using (Div(style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px"))
                                {
                                    // Encoding happens before newlines are replaced, so the
                                    // inserted <br /> tags are the only markup in the address.
                                    Write(WebUtility.HtmlEncode(customer.Name ?? ""));
                                    if (!string.IsNullOrWhiteSpace(customer.BillingAddress))
                                    {
                                        Br();
                                        Write(WebUtility.HtmlEncode(customer.BillingAddress).Replace("\n", "<br />"));
                                    }
                                }
                            }

                            // A right-floated table: the left cell holds the date and reference,
                            // and the right cell holds the business name, contact details and
                            // identifier.
                            using (Table(style: "float: right"))
                            using (Tr())
                            {
                                using (Td(style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
                                {
                                    using (Div())
                                    {
                                        Write("<b>" + Strings.Issue_date + "</b>");
                                        Br();
                                        Write(creditNote.IssueDate.ToLocalShortDisplayString());
                                    }
                                    // The reference row appears only when the reference is not
                                    // blank, and it is prefixed with "#".
                                    if (!string.IsNullOrWhiteSpace(creditNote.Reference))
                                    {
                                        using (Div(style: "margin-top: 10px"))
                                        {
                                            Write("<b>" + Strings.Reference + "</b>");
                                            Br();
                                            Write("#" + WebUtility.HtmlEncode(creditNote.Reference));
                                        }
                                    }
                                }
                                using (Td(style: "padding-left: 20px; vertical-align: top"))
                                {
                                    Write("<b>" + WebUtility.HtmlEncode(businessName ?? "") + "</b>");
                                    if (!string.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation))
                                    {
                                        Br();
                                        Write(WebUtility.HtmlEncode(businessDetails.BusinessContactInformation).Replace("\n", "<br />"));
                                    }
                                    if (!string.IsNullOrWhiteSpace(businessDetails.BusinessIdentifier))
                                    {
                                        Br();
                                        Write(WebUtility.HtmlEncode(businessDetails.BusinessIdentifier));
                                    }
                                }
                            }
                        }

                        // Clears both floats so the lines start below the header blocks.
                        using (Div(style: "clear: both"))
                        {
                        }

                        // The lines are rendered with the note's tax-inclusive flag and the
                        // currency chosen above.
                        using (Div(style: "margin-top: 20px"))
                            new TransactionLines(this) { Lines = creditNote.Lines, AmountsIncludeTax = creditNote.AmountsIncludeTax, Currency = currency }.Write();

                        var customFieldType = Manager.Serialization.GetGuidByType(typeof(CreditNote));
                        // Custom fields for the CreditNote type marked DisplayOnView, ordered by
                        // position and then name.
                        foreach (var field in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == customFieldType && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name))
                        {
                            string value;
                            // A field is shown only when the note has a non-blank value for it.
                            if (creditNote.CustomFields != null && creditNote.CustomFields.TryGetValue(field.Key, out value) && !string.IsNullOrWhiteSpace(value))
                            {
                                using (Div(style: "margin-top: 20px"))
                                {
                                    using (Div(style: "font-weight: bold")) Write(WebUtility.HtmlEncode(field.Name ?? ""));
                                    using (Div()) Write(WebUtility.HtmlEncode(value).Replace("\n", "<br />"));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
