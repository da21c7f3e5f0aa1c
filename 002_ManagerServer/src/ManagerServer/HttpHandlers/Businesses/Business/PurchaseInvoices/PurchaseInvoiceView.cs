/*
 * Shows one purchase invoice with action buttons above a printable panel, or redirects to the list
 * when the key matches no invoice. Supplier, business details, envelope padding, currency and
 * balance due are all worked out first. They are then shared by the buttons, the address block and
 * the lines table. The printable part stacks the logo, title, supplier address, dates and business
 * details, then the description, the lines with the amount due, and any custom fields set to show.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    using System;
    using System.Linq;
    using System.Net;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // A purchase invoice as printed or e-mailed: supplier, dates, reference, lines and the balance still due to the supplier.
    sealed class PurchaseInvoiceView : HtmlResource
    {
        public Guid Key;

        public override void Get()
        {
            // SingleOrDefault gives null for a key that is not found, and that null is handled
            // below instead of throwing.
            var invoice = Objects.Get(FileID.Value).OfType<PurchaseInvoice>().SingleOrDefault(x => x.Key == Key);
            if (invoice == null)
            {
                // Nothing is rendered after the redirect is set; the early return skips the
                // template.
                Response.RedirectLocation = new PurchaseInvoices { FileID = FileID }.ToUrl();
                return;
            }

            using (new Template(this, Strings.PurchaseInvoice))
            {
                // Null when the invoice has no From or no supplier with that key. The address
                // block, e-mail address and payee below all allow for this.
                var supplier = invoice.From.HasValue ? Objects.Get(FileID.Value).OfType<Supplier>().SingleOrDefault(x => x.Key == invoice.From.Value) : null;
                var businessDetails = this.GetBusinessDetails();
                // A blank name in the business details is filled from the business name, so the
                // heading is never empty.
                if (string.IsNullOrWhiteSpace(businessDetails.BusinessName))
                    businessDetails.BusinessName = this.GetBusinessName();
                // Without a saved envelope a fresh one is used, whose null paddings count as 0 in
                // the offsets below.
                var envelope = Objects.Get(FileID.Value).OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();

                // Currency stays null when the business has no base currency. Otherwise the
                // supplier's own currency wins over the base one, if the supplier has one.
                Guid? currency = null;
                var baseCurrency = this.GetBaseCurrencyGuid();
                if (baseCurrency.HasValue)
                    currency = supplier != null && supplier.Currency.HasValue ? supplier.Currency : baseCurrency;

                // what is still owed on this invoice: its accounts payable postings, credit positive
                var balanceDue = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                    .Where(x => x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice == Key)
                    .Sum(x => x.AccountAmount) * -1;

                // The print rule only affects printed output; the other rules pad the cells of the
                // lines table.
                using (Style())
                {
                    Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                    Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                    Write("table.invoice-lines td.account { padding: 5px; padding-left: 10px }");
                    Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
                }

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header")) Write(Strings.PurchaseInvoice);
                        Write("&nbsp;&nbsp;");
                        // The referrer is this view, so saving the form comes back here.
                        using (A(href: new PurchaseInvoiceForm { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Edit);
                        Write("&nbsp;");
                        // Unlike Edit, this passes the invoice as Source and sets no Key.
                        using (A(href: new PurchaseInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new PurchaseInvoiceView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) Write(Strings.Clone);
                        Write("&nbsp;");
                        // Trim drops the trailing space when the reference is empty. A missing
                        // supplier passes a null e-mail address.
                        this.WritePrintEmailButtons((Strings.PurchaseInvoice + " " + invoice.Reference).Trim(), supplier?.Email, "");
                        Write("&nbsp;");
                        // The payment form is prefilled with the balance due and the supplier's
                        // name, or with no payee when there is no supplier.
                        using (A(href: new BankAccounts.PaymentForm { FileID = FileID, PurchaseInvoice = Key, Amount = balanceDue, Payee = supplier?.Name, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px")) Write(Strings.SpendMoney);
                        Write("&nbsp;");
                        using (A(href: new PurchaseInvoiceTransactions { FileID = FileID, PurchaseInvoice = Key, AccountCurrency = true }.ToUrl(), @class: "btn btn-default btn-sm")) Write(Strings.Transactions);
                        // an invoice dated before the start date is an opening balance, adjusted on its own form
                        if (invoice.IssueDate < (Manager.Query.StartDate.GetStartDate(Objects, FileID.Value) ?? DateTime.MinValue))
                            using (A(href: new PurchaseInvoiceOpeningBalanceForm { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "margin-left: 5px")) Write(Strings.Opening_balance);
                    }

                    using (Div(@class: "panel-body well"))
                    using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
                    {
                        using (Div(style: "line-height: 175%"))
                        {
                            // Only the first logo of the business is used, and one with empty
                            // content is treated as absent.
                            var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
                            if (logo != null && logo.Content != null && logo.Content.Length > 0)
                                using (Div(style: "float: right"))
                                    Img(src: new ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo.BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), style: "max-width: 300px; max-height: 150px");

                            using (H1(style: "float: left; margin-bottom: 20px; margin-top: 0px")) Write(Strings.PurchaseInvoice);

                            // The 20px base plus the envelope's vertical padding sets the gap
                            // above the address. A padding of 15, for example, makes a 35px
                            // spacer, which also clears the floats above it.
                            var offsetAboveAddress = 20 + (envelope.CustomerAddressVerticalPadding ?? 0);
                            using (Div(style: "clear: both; height: " + offsetAboveAddress + "px"))
                            {
                            }

                            if (supplier != null)
                            {
                                // The gap between the label and the address works the same way: a
                                // padding of 5 gives 15px.
                                var spaceBetweenLabelsAndDetails = 10 + (envelope.CustomerAddressHorizontalPadding ?? 0);
                                using (Div(style: "float: left; padding-right: " + spaceBetweenLabelsAndDetails + "px; line-height: 175%; font-size: 13px")) Write("<b>" + Strings.Supplier + "</b>");
                                using (Div(style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px"))
                                {
                                    Write(WebUtility.HtmlEncode(supplier.Name));
                                    if (!string.IsNullOrWhiteSpace(supplier.Address))
                                    {
                                        Br();
                                        // The address is encoded before newlines become br tags;
                                        // in the other order the tags would be escaped and show as
                                        // text.
                                        Write(WebUtility.HtmlEncode(supplier.Address).Replace("\n", "<br />"));
                                    }
                                }
                            }

                            using (Table(style: "float: right"))
                            using (Tr())
                            {
                                using (Td(style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
                                {
                                    // The issue date is always shown. The other entries appear
                                    // only when set, each spaced 10px from the one above.
                                    using (Div()) { Write("<b>" + Strings.Issue_date + "</b>"); Br(); Write(invoice.IssueDate.ToLocalShortDisplayString()); }
                                    if (invoice.DueDate.HasValue)
                                        using (Div(style: "margin-top: 10px")) { Write("<b>" + Strings.Due_date + "</b>"); Br(); Write(invoice.DueDate.ToLocalShortDisplayString()); }
                                    if (!string.IsNullOrWhiteSpace(invoice.Reference))
                                        using (Div(style: "margin-top: 10px")) { Write("<b>" + Strings.Reference + "</b>"); Br(); Write("#" + WebUtility.HtmlEncode(invoice.Reference)); }
                                    if (!string.IsNullOrWhiteSpace(invoice.PurchaseOrderNumber))
                                        using (Div(style: "margin-top: 10px")) { Write("<b>" + Strings.PurchaseOrderNumber + "</b>"); Br(); Write("#" + WebUtility.HtmlEncode(invoice.PurchaseOrderNumber)); }
                                }
                                using (Td(style: "padding-left: 20px; vertical-align: top"))
                                {
                                    Write("<b>" + WebUtility.HtmlEncode(businessDetails.BusinessName) + "</b>");
                                    if (!string.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation)) { Br(); Write(WebUtility.HtmlEncode(businessDetails.BusinessContactInformation).Replace("\n", "<br />")); }
                                    if (!string.IsNullOrWhiteSpace(businessDetails.BusinessIdentifier)) { Br(); Write(WebUtility.HtmlEncode(businessDetails.BusinessIdentifier)); }
                                }
                            }
                        }

                        // Clears the floated address and details table, so the description starts
                        // below both.
                        using (Div(style: "clear: both"))
                        {
                        }

                        if (!string.IsNullOrWhiteSpace(invoice.Description))
                            using (Div(style: "font-weight: bold; margin-top: 20px; font-size: 14px"))
                                Write(WebUtility.HtmlEncode(invoice.Description));

                        // Receives the same balance due and currency as the buttons above, so the
                        // amount due printed matches the payment form's prefill.
                        using (Div(style: "margin-top: 20px"))
                            new ManagerServer.Extensions.TransactionLines(this)
                            {
                                Lines = invoice.Lines,
                                Key = Key,
                                AmountDue = balanceDue,
                                DueDate = invoice.DueDate,
                                AmountsIncludeTax = invoice.AmountsIncludeTax,
                                PurchaseInvoice = true,
                                Currency = currency
                            }.Write();

                        // AutoNewLines turns single line breaks in a custom field's value into
                        // breaks in the output.
                        var markdown = new MarkdownSharp.Markdown { AutoNewLines = true, StrictBoldItalic = true };
                        // Only purchase invoice fields marked to show on the view are included,
                        // ordered by position and then by name when positions are equal.
                        foreach (var field in Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.PurchaseInvoice && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name))
                        {
                            // A field with no dictionary, no entry or a blank value is skipped
                            // entirely, heading included.
                            if (invoice.CustomFields == null || !invoice.CustomFields.ContainsKey(field.Key) || string.IsNullOrWhiteSpace(invoice.CustomFields[field.Key]))
                                continue;
                            using (Div(style: "margin-top: 20px"))
                            {
                                using (Div(style: "font-weight: bold")) Write(WebUtility.HtmlEncode(field.Name));
                                // The value is HTML-encoded before the Markdown transform, so
                                // markup typed into it appears as text while Markdown formatting
                                // still applies.
                                using (Div()) Write(markdown.Transform(WebUtility.HtmlEncode(invoice.CustomFields[field.Key])));
                            }
                        }
                    }
                }
            }
        }
    }
}
