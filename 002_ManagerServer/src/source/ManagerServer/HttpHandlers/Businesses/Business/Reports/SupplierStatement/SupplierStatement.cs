/*
 * Renders a printable statement for one supplier in one business file as HTML, and picks one of
 * two layouts depending on whether From is set. Both layouts share a heading built from the file's
 * objects: an optional logo, the supplier's name and address, the business name, contact details
 * and identifier, and the To date. With no From, payables ledger lines up to To are summed per
 * purchase invoice. The result is an aging table of open balances plus a list of the invoices
 * still owing. With From set, the supplier's payables and supplier-credit lines are listed from
 * From to To after an opening balance, and a running balance is carried row by row. All amounts
 * are formatted in one currency chosen at the start.
 */
using HttpFramework;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.SupplierStatement
{
    /// <summary>
    /// An HTML resource whose Get writes the whole statement with the base class's element helpers.
    /// Each helper is opened in a using block, and whatever is written inside that block lands
    /// inside the element, so the nesting of the usings is the nesting of the page.
    /// </summary>
    internal sealed class SupplierStatement : HtmlResource
    {
        /// <summary>
        /// Key of the supplier to report on. Get needs exactly one Supplier object in the file with
        /// this key. The same key selects the purchase invoices whose From equals it and, in ledger
        /// mode, the supplier-credit lines.
        /// </summary>
        public Guid Supplier;
        /// <summary>
        /// Start of the reporting period. Null picks the aging layout. A value picks the ledger
        /// layout, where lines dated before it fold into the opening balance and lines on or after
        /// it are listed one by one.
        /// </summary>
        public DateTime? From;
        /// <summary>
        /// Cut-off date for both layouts. Ledger lines dated after it are ignored, it is printed as
        /// the statement date, and the aging buckets are measured back from it.
        /// </summary>
        public DateTime To;

        /// <summary>
        /// Works top to bottom: load the file's objects and the supplier, settle currency and
        /// business details, write the heading block, then branch on From. Nothing is kept between
        /// calls, so each request reads the objects and the general ledger again.
        /// </summary>
        public override void Get()
        {
            // All output below is written inside the Template opened here with the statement
            // title.
            using (new Template(this, Manager.Globalization.Strings.SupplierStatement))
            {
                // FileID is nullable and .Value throws when it has no value, so the request needs
                // a file selected.
                var objects = this.Objects.Get(this.FileID.Value);
                // Single throws when no supplier or more than one supplier has this key, so a bad
                // key stops the request instead of producing an empty statement.
                var supplier = objects.OfType<Supplier>().Single(x => x.Key == this.Supplier);

                // businessDetails
                var businessDetails = this.GetBusinessDetails();
                // Currency is resolved in two steps. When the business has a base currency, the
                // supplier's own currency replaces it if set, and otherwise the base stays. When
                // there is no base currency, currency stays null even if the supplier has one.
                var currency = this.GetBaseCurrencyGuid();
                if (currency.HasValue)
                    currency = supplier.Currency ?? currency;
                // A blank business name in the details falls back to the business name, so the
                // heading on the right normally has a bold first line.
                if (String.IsNullOrWhiteSpace(businessDetails.BusinessName))
                    businessDetails.BusinessName = this.GetBusinessName();

                // This supplier's purchase invoices, keyed by invoice key. The aging layout looks
                // up balances by these keys and later removes settled entries from this
                // dictionary. The ledger layout uses the untouched keys to limit payables lines to
                // this supplier.
                var purchaseInvoices = objects.OfType<PurchaseInvoice>()
                    .Where(x => x.From == this.Supplier)
                    .ToDictionary(x => x.Key);

                // Div
                using (Div(null, "panel panel-default", null))
                {
                    // Header Div
                    using (Div(null, "panel-heading", null))
                    {
                        // Header Span
                        using (Span(null, "header", "margin-right: 10px"))
                            this.Write(Manager.Globalization.Strings.SupplierStatement);

                        // PrintEmailButtons
                        PrintEmailButtons.WritePrintEmailButtons(this, Manager.Globalization.Strings.SupplierStatement, supplier.Email);
                    }

                    // Content Div
                    using (Div(null, "panel-body well", null))
                    {
                        // Page Div
                        using (Div("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px"))
                        {
                            // Style
                            using (Style())
                            {
                                // The first rule applies only when printing. The other three style
                                // the center, description and amount cells of the invoice-lines
                                // tables below, matching the class names passed to Td.
                                this.Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                                this.Write("table.invoice-lines td.center { padding: 5px }");
                                this.Write("table.invoice-lines td.description { padding: 5px 10px; }");
                                this.Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right; white-space: nowrap }");
                            }

                            // Address Div
                            using (Div(null, null, "line-height: 175%"))
                            {
                                #region Logo

                                // Floated right so the logo shares a row with the heading; the
                                // spacer div below clears this float.
                                using (Div(null, null, "float: right"))
                                {
                                    // Only the first Logo object is used. Having none, or having
                                    // one whose content is null or empty, leaves this div empty.
                                    var logo = objects.OfType<Logo>().FirstOrDefault();
                                    if (logo != null)
                                    {
                                        var content = logo.Content;
                                        // The image source is the URL of the business logo
                                        // resource for this file and logo key, so the image bytes
                                        // are served by that resource rather than written into the
                                        // page.
                                        if (content != null && content.Length > 0)
                                            this.Img(new Settings.Logo.BusinessLogo()
                                            {
                                                FileID = this.FileID,
                                                Key = logo.Key,
                                            }.ToUrl(), "max-width: 300px; max-height: 150px");
                                    }
                                }

                                #endregion

                                // The heading floats left, opposite the logo.
                                using (H1(null, null, "float: left; margin-bottom: 20px; margin-top: 0px"))
                                {
                                    this.Write(Manager.Globalization.Strings.Statement);
                                }

                                #region Spacer

                                // An empty 20-pixel div with clear: both pushes the address block
                                // below both floats, whichever of them is taller.
                                var spacer = 20;
                                using (Div(null, null, "clear: both; height: " + spacer + "px"))
                                {
                                }

                                #endregion

                                #region To

                                // Name and address are read once and used both for the visibility
                                // test and for the output.
                                var supplierName = supplier.Name;
                                var supplierAddress = supplier.Address;

                                // The To label and block are written only when the supplier has a
                                // name or an address. If both are blank, the left side stays
                                // empty.
                                if (!String.IsNullOrWhiteSpace(supplierName) ||
                                    !String.IsNullOrWhiteSpace(supplierAddress))
                                {
                                    #region "To:"

                                    var spacing = 10;
                                    // Label and details sit side by side as two left floats, 10
                                    // pixels apart; the details are capped at 250 pixels wide.
                                    using (Div(null, null, "float: left; padding-right: " + spacing + "px"))
                                    {
                                        this.Write("<b>" + Manager.Globalization.Strings.To + "</b>");
                                    }

                                    #endregion


                                    using (Div(null, null, "float: left; max-width: 250px"))
                                    {
                                        if (!String.IsNullOrWhiteSpace(supplierName))
                                            this.Write(WebUtility.HtmlEncode(supplierName));

                                        // The line break before the address is written even when
                                        // the name is blank, so the address then starts one line
                                        // down.
                                        if (!String.IsNullOrWhiteSpace(supplierAddress))
                                        {
                                            this.Br();
                                            // Encoding runs before the newline replacement. Any
                                            // angle brackets typed into the address are escaped,
                                            // while the inserted <br /> tags stay as markup, so a
                                            // two-line address prints as two lines.
                                            this.Write(WebUtility.HtmlEncode(supplierAddress).Replace("\n", "<br />"));
                                        }
                                    }
                                }

                                #endregion

                                #region From

                                // Right-floated table with two cells: the statement date behind a
                                // vertical rule, then the business details.
                                using (Table(null, null, "float: right"))
                                {
                                    using (Tr())
                                    {
                                        #region Date

                                        using (Td(null, null, "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
                                        {
                                            this.Write("<b>" + Manager.Globalization.Strings.Date + "</b>");
                                            this.Br();
                                            // The printed date is To, not today, in both layouts.
                                            this.Write(this.To.ToLocalShortDisplayString());
                                        }

                                        #endregion

                                        using (Td(null, null, "padding-left: 20px; vertical-align: top"))
                                        {
                                            // The business name is encoded and set in bold. If
                                            // both the details name and the fallback are blank,
                                            // the bold tag is empty.
                                            var sq = new StringBuilder();
                                            sq.Append("<b>");
                                            sq.Append(WebUtility.HtmlEncode(businessDetails.BusinessName));
                                            sq.Append("</b>");

                                            this.Write(sq.ToString());

                                            // Contact information and the identifier are each
                                            // optional, and each gets its own line break before
                                            // it. Contact lines keep their newlines as <br />,
                                            // after encoding, in the same way as the supplier
                                            // address.
                                            if (!String.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation))
                                            {
                                                this.Br();
                                                this.Write(WebUtility.HtmlEncode(businessDetails.BusinessContactInformation).Replace("\n", "<br />"));
                                            }

                                            if (!String.IsNullOrWhiteSpace(businessDetails.BusinessIdentifier))
                                            {
                                                this.Br();
                                                this.Write(WebUtility.HtmlEncode(businessDetails.BusinessIdentifier));
                                            }

                                        }
                                    }
                                }

                                #endregion
                            }
                            // Clears the floated To block and the From table so the tables that
                            // follow start below them.
                            using (Div(null, null, "clear: both"))
                            {
                            }


                            // Null From gives an aging statement of open invoices as at To.
                            // Otherwise the else branch writes a transaction ledger from From to
                            // To.
                            if (this.From == null)
                            {
                                #region Query Configuration

                                // Accrual-basis Accounts Payable lines dated up to To, for every
                                // supplier. Narrowing to this supplier happens only through the
                                // purchaseInvoices keys used in every lookup below.
                                var closingBalances = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(this.Objects, this.FileID.Value, AccountingBasis.Accrual)
                                    .Where(x => x.Date <= this.To)
                                    .Where(x => x.Account == ChartOfAccounts.AccountsPayable)
                                    .ToArray();

                                // Invoice totals come from the invoice's own posting only: the
                                // line whose key equals its PurchaseInvoice and whose type is
                                // PurchaseInvoice, negated. An invoice posted as -500 on payables
                                // gives a total of 500.
                                var cashBooks = closingBalances.Where(x => x.PurchaseInvoice == x.Key && x.Type == TransactionType.PurchaseInvoice)
                                    .Select(x => new { x.Key, Balance = x.AccountAmount * -1 })
                                    .ToDictionary(x => x.Key, x => x.Balance);

                                // Outstanding balance per invoice is every payables line grouped
                                // by PurchaseInvoice, summed and negated. An invoice of -500 with
                                // a later line of +200 sums to -300, which shows as 300 still
                                // owed. A fully settled invoice sums to 0.
                                var purchaseInvoiceBalances = closingBalances.GroupBy(x => x.PurchaseInvoice)
                                    .Select(x => new { x.Key, Balance = x.Sum(y => y.AccountAmount) * -1 })
                                    .ToDictionary(x => x.Key, x => x.Balance);

                                // Bucket edges are counted back from To, not from today. If To is
                                // day 100, days30 is day 70, days60 is day 40 and days90 is day
                                // 10.
                                var to = this.To;
                                var days30 = to.AddDays(-30);
                                var days60 = to.AddDays(-60);
                                var days90 = to.AddDays(-90);

                                // Current means due on or after To. An invoice with no due date is
                                // treated as due on To, so it always counts as current. Invoices
                                // with no payables lines up to To have no balance entry and are
                                // skipped in every bucket.
                                var getCurrentBalance = purchaseInvoices.Values.Where(y => (y.GetDueDate() ?? to) >= (to))
                                    .Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
                                    .Sum(y => purchaseInvoiceBalances[y.Key]);

                                // The overdue buckets are half-open ranges. With To at day 100, an
                                // invoice due on day 85 lands here, and so does one due on day 70,
                                // because days30 itself is included. One due on day 69 falls into
                                // the next bucket.
                                var get30Balance = purchaseInvoices.Values.Where(y => (y.GetDueDate() ?? to) < (to))
                                    .Where(y => (y.GetDueDate() ?? to) >= (days30))
                                    .Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
                                    .Sum(y => purchaseInvoiceBalances[y.Key]);

                                // This bucket covers due dates before days30 and on or after
                                // days60, which is days 40 to 69 when To is day 100.
                                var get60Balance = purchaseInvoices.Values.Where(y => (y.GetDueDate() ?? to) < (days30))
                                    .Where(y => (y.GetDueDate() ?? to) >= (days60))
                                    .Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
                                    .Sum(y => purchaseInvoiceBalances[y.Key]);

                                // This bucket covers due dates before days60 and on or after
                                // days90, which is days 10 to 39 when To is day 100.
                                var get90Balance = purchaseInvoices.Values.Where(y => (y.GetDueDate() ?? to) < (days60))
                                    .Where(y => (y.GetDueDate() ?? to) >= (days90))
                                    .Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
                                    .Sum(y => purchaseInvoiceBalances[y.Key]);

                                // Anything due before days90, which is day 9 or earlier when To is
                                // day 100, is in the 90+ bucket.
                                var get90PlusBalance = purchaseInvoices.Values.Where(y => (y.GetDueDate() ?? to) < (days90))
                                    .Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
                                    .Sum(y => purchaseInvoiceBalances[y.Key]);

                                // Total sums the same balances without any due-date filter. The
                                // five ranges cover every due date exactly once, so the total
                                // equals the sum of the five buckets.
                                var getTotal = purchaseInvoices.Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
                                    .Sum(y => purchaseInvoiceBalances[y.Key]);
                                #endregion

                                #region Current, Over due, Total
                                // For Overdue Section
                                using (Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px"))
                                {
                                    // The header holds two rows of headings followed by one row of
                                    // bucket amounts, all inside THead.
                                    using (THead())
                                    {
                                        using (Tr())
                                        {
                                                // Current and Total are fully bordered cells on
                                                // either side of the Overdue heading. The second row
                                                // then supplies the four bucket headings that sit
                                                // under Overdue, in the same order as the amounts
                                                // row.
                                                using (Th(null, null, "border: 1px solid #000; text-align: center; vertical-align: middle", null, null, 2))
                                                {
                                                    this.Write("<b>" + Manager.Globalization.Strings.Current + "</b>");
                                                }
                                                using (Th(null, null, "border-top: 1px solid #000; padding: 5px; text-align: center", null, 4, null))
                                                {
                                                    this.Write(Manager.Globalization.Strings.Overdue);
                                                }
                                                using (Th(null, null, "border: 1px solid #000; text-align: center; vertical-align: middle", null, null, 2))
                                                {
                                                    this.Write("<b>" + Manager.Globalization.Strings.Total + "</b>");
                                                }
                                        }
                                        using (Tr())
                                        {
                                            using (Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
                                            {
                                                // The bucket labels are fixed ranges formatted into
                                                // the localised days string. They must stay in step
                                                // with the day offsets computed above.
                                                this.Write("<b>" + string.Format(Manager.Globalization.Strings.XXX_days, "1-30") + "</b>");
                                            }
                                            using (Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
                                            {
                                                this.Write("<b>" + String.Format(Manager.Globalization.Strings.XXX_days, "31-60") + "</b>");
                                            }
                                            using (Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
                                            {
                                                this.Write("<b>" + String.Format(Manager.Globalization.Strings.XXX_days, "61-90") + "</b>");
                                            }
                                            using (Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
                                            {
                                                this.Write("<b>" + String.Format(Manager.Globalization.Strings.XXX_days, "90+") + "</b>");
                                            }
                                        }
                                        // Amounts follow the heading order: current, the four
                                        // overdue buckets, then the total.
                                        using (Tr())
                                        {
                                            using (Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
                                            { 
                                                // A zero bucket prints a dash instead of an amount;
                                                // the total cell below is always formatted, even at
                                                // zero.
                                                if (getCurrentBalance == 0)
                                                {
                                                    this.Write("-");
                                                }
                                                else
                                                {
                                                    this.Write(getCurrentBalance.ToCurrencyString(currency));
                                                }

                                            }
                                            using (Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
                                            {
                                                if (get30Balance == 0)
                                                {
                                                    this.Write("-");
                                                }
                                                else
                                                {
                                                    this.Write(get30Balance.ToCurrencyString(currency));
                                                }

                                            }
                                            using (Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
                                            {
                                                if (get60Balance == 0)
                                                {
                                                    this.Write("-");
                                                }
                                                else
                                                {
                                                    this.Write(get60Balance.ToCurrencyString(currency));
                                                }

                                            }
                                            using (Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
                                            {
                                                if (get90Balance == 0)
                                                {
                                                    this.Write("-");
                                                }
                                                else
                                                {
                                                    this.Write(get90Balance.ToCurrencyString(currency));
                                                }

                                            }
                                            using (Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
                                            {
                                                if (get90PlusBalance == 0)
                                                {
                                                    this.Write("-");
                                                }
                                                else
                                                {
                                                    this.Write(get90PlusBalance.ToCurrencyString(currency));
                                                }

                                            }
                                            using (Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center; font-weight: bold; border-right: 1px solid #000"))
                                            {
                                                // The extra true argument is passed only for this
                                                // total and for the invoice balance column, the two
                                                // bold figures on the page.
                                                this.Write(getTotal.ToCurrencyString(currency, true));

                                            }
                                        }
                                    }
                                }

                                #endregion

                                #region Purchase Invoice
                                // For Purchase Invoice Section
                                foreach (var key in purchaseInvoices.Keys.ToArray())
                                {
                                    // Keys are copied with ToArray before the loop because
                                    // removing from a dictionary while enumerating its own key
                                    // collection throws. Invoices with no payables lines up to To,
                                    // or whose lines sum to zero, are dropped, so the list shows
                                    // only invoices still open.
                                    if (!purchaseInvoiceBalances.ContainsKey(key))
                                    {
                                        purchaseInvoices.Remove(key);
                                        continue;
                                    }

                                    // A nonzero balance of either sign is kept, so an invoice
                                    // whose lines sum above zero stays listed with a negative
                                    // balance.
                                    if (purchaseInvoiceBalances[key] == 0)
                                        purchaseInvoices.Remove(key);
                                }

                                // The Description column appears only when at least one remaining
                                // invoice has a non-blank description. The header and each row
                                // test this same flag so the cells stay under their headings.
                                var hasDescription = purchaseInvoices.Values.Any(x => !String.IsNullOrWhiteSpace(x.Description));

                                // One row per remaining invoice: date, reference, optional
                                // description, original total, balance due and days overdue.
                                using (Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
                                {
                                    using (THead())
                                    {
                                        using (Tr())
                                        {
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Date + "</b>");
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
                                            {
                                                this.Write("<b>" + Strings.Invoice + "</b>");
                                            }

                                            if (hasDescription)
                                            {
                                                using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
                                                {
                                                    this.Write("<b>" + Strings.Description + "</b>");
                                                }
                                            }

                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
                                            {
                                                this.Write("<b>" + Strings.InvoiceTotal + "</b>");
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center; font-weight: bold"))
                                            {
                                                this.Write(Strings.Balance_due);
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 1px; text-align: center"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Overdue + "</b>");
                                            }

                                        }
                                    }

                                    using (TBody())
                                    {
                                        // Remaining invoices are listed in order of issue date.
                                        foreach (var purchaseInvoice in purchaseInvoices.Values.OrderBy(x => x.IssueDate))
                                        {
                                            using (Tr())
                                            {
                                                using (Td(null, "center", "border-left: 1px solid #000; text-align: center; vertical-align: top"))
                                                {
                                                    this.Write(purchaseInvoice.IssueDate.ToLocalShortDisplayString());
                                                }

                                                using (Td(null, "description", "border-left: 1px solid #000; white-space: nowrap; vertical-align: top"))
                                                {
                                                    this.Write(Manager.Globalization.Strings.Invoice + " ");
                                                    // The reference is encoded; the label and the hash
                                                    // sign are written as plain text.
                                                    this.Write("#" + WebUtility.HtmlEncode(purchaseInvoice.Reference));
                                                }

                                                if (hasDescription)
                                                {

                                                    using (Td(null, "description", "border-left: 1px solid #000; vertical-align: top"))
                                                    {
                                                         // When the column is present, an invoice without a
                                                         // description gets an empty encoded cell.
                                                         this.Write(WebUtility.HtmlEncode(purchaseInvoice.Description));    
                                                    }
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000; vertical-align: top"))
                                                {
                                                    // The original invoice total comes from cashBooks,
                                                    // looked up by the invoice key. The next cell shows
                                                    // what remains of it.
                                                    this.Write(cashBooks[purchaseInvoice.Key].ToCurrencyString(currency));
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000; font-weight: bold; vertical-align: top"))
                                                {
                                                    // The remaining balance comes from the grouped sums
                                                    // and is nonzero for every row shown, because zero
                                                    // balances were removed above.
                                                    this.Write(purchaseInvoiceBalances[purchaseInvoice.Key].ToCurrencyString(currency, true));
                                                }
                           
                                                // To get the Overdue time in days
                                                using (Td(null, "center", "border-left: 1px solid #000; text-align: center; white-space: nowrap; vertical-align: top"))
                                                {
                                                    if (purchaseInvoice.GetDueDate() != null)
                                                    {
                                                        // Days overdue are counted from today, not from To,
                                                        // so the same statement printed later shows larger
                                                        // figures. A due date ten days ago gives 10 in the
                                                        // days string, and exactly one day gives the
                                                        // singular string. A due date today or in the
                                                        // future, or no due date at all, gives a dash.
                                                        var overDueInvoice = (DateTimeWithTimeZone.Today - purchaseInvoice.GetDueDate().Value).TotalDays;

                                                        if (overDueInvoice > 0)
                                                        {
                                                            if (overDueInvoice == 1)
                                                            {
                                                                this.Write(Manager.Globalization.Strings._1_day);
                                                                // continue ends this invoice's iteration after the
                                                                // singular text; leaving the enclosing using blocks
                                                                // still closes the cell and row.
                                                                continue;
                                                            }
                                                            this.Write(String.Format(Manager.Globalization.Strings.XXX_days, overDueInvoice.ToString()));
                                                        }
                                                        else
                                                        {
                                                            this.Write("-");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        this.Write("-");
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                #region Query Configuration
                                // Ledger mode takes accrual lines up to To, leaving out the three
                                // automatic allocation types. It keeps payables lines for one of
                                // this supplier's invoices and supplier-credit lines for this
                                // supplier. Lines are sorted by date. On the same date, lines with
                                // a negative amount come first, because the sort is descending on
                                // a bool and true sorts after false.
                                var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(
                                    this.Objects,
                                    this.FileID.Value, AccountingBasis.Accrual)
                                    .Where(x => x.Date <= this.To)
                                    .Where(x => x.Type != TransactionType.AutomaticSupplierCreditAllocation &&
                                        x.Type != TransactionType.AutomaticPurchaseInvoiceCreditAllocation &&
                                        x.Type != TransactionType.AutomaticPurchaseInvoiceOverpaymentAllocation)
                                    .Where(x => ((x.Account == ChartOfAccounts.AccountsPayable &&
                                        purchaseInvoices.ContainsKey(x.PurchaseInvoice.Value)) ||
                                        (x.Account == ChartOfAccounts.SupplierCredits &&
                                        x.Supplier.Value == this.Supplier)))
                                    .OrderBy(x => x.Date)
                                    .ThenByDescending(x => x.AccountAmount < 0)
                                    .ToArray();
                                #endregion

                                // Columns are date, description, debit, credit and running
                                // balance.
                                using (Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
                                {
                                    using (THead())
                                    {
                                        using (Tr())
                                        {
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Date + "</b>");
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Description + "</b>");
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Debit + "</b>");
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Credit + "</b>");
                                            }
                                            using (Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
                                            {
                                                this.Write("<b>" + Manager.Globalization.Strings.Balance + "</b>");
                                            }
                                        }
                                    }

                                    using (TBody())
                                    {
                                        // The opening balance is the signed sum of every selected
                                        // line dated before From. A sum of -1200 means 1200 on the
                                        // credit side.
                                        var runningBalance = transactions.Where(x => x.Date < this.From.Value)
                                            .Sum(x => x.AccountAmount);

                                        // Opening Balance
                                        if (runningBalance != 0)
                                        {
                                            // The opening row is written only when that sum is
                                            // nonzero. It is dated From, whatever dates its lines
                                            // had.
                                            using (Tr())
                                            {
                                                using (Td(null, "center", "border-left: 1px solid #000; text-align: center"))
                                                {
                                                    this.Write(this.From.Value.ToLocalShortDisplayString());
                                                }

                                                using (Td(null, "description", "border-left: 1px solid #000"))
                                                {
                                                    this.Write(Manager.Globalization.Strings.Opening_balance);
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000"))
                                                {
                                                    // A positive opening sum goes in Debit. A negative
                                                    // one is negated and goes in Credit. The balance
                                                    // cell shows the signed figure through the Dr/Cr
                                                    // formatter.
                                                    if (runningBalance > 0)
                                                        this.Write(runningBalance.ToCurrencyString(currency));
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000"))
                                                {
                                                    if (runningBalance < 0)
                                                        this.Write((runningBalance * -1).ToCurrencyString(currency));
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000; font-weight: bold"))
                                                {
                                                    this.Write(runningBalance.ToCurrencyStringAsDrCr(currency));
                                                }
                                            }
                                        }

                                        // Each line from From onwards is added before its row is
                                        // written, so the balance cell shows the balance after
                                        // that line. Continuing from an opening of -1200, a line
                                        // of +400 shows 400 under Debit and a balance of -800.
                                        foreach (var transaction in transactions.Where(x => x.Date >= this.From.Value))
                                        {
                                            runningBalance += transaction.AccountAmount;

                                            using (Tr())
                                            {
                                                using (Td(null, "center", "border-left: 1px solid #000; text-align: center"))
                                                {
                                                    this.Write(transaction.Date.ToLocalShortDisplayString());
                                                }

                                                using (Td(null, "description", "border-left: 1px solid #000"))
                                                {
                                                    // Descriptions depend on the transaction type. Debit
                                                    // notes use a fixed English label, journal entries
                                                    // prefer their own description, and receipts are
                                                    // labelled as refunds. Each label appends the
                                                    // encoded reference when there is one.
                                                    switch (transaction.Type)
                                                    {
                                                        case TransactionType.DebitNote:
                                                            {
                                                                this.Write("Debit Note");
                                                                if (!String.IsNullOrWhiteSpace(transaction.Reference))
                                                                    this.Write(" " + WebUtility.HtmlEncode(transaction.Reference));

                                                                break;
                                                            }
                                                        case TransactionType.JournalEntry:
                                                            {
                                                                // A journal entry's own description replaces the
                                                                // label and reference entirely; only a blank
                                                                // description falls back to the journal label.
                                                                if (!String.IsNullOrWhiteSpace(transaction.Description))
                                                                    this.Write(WebUtility.HtmlEncode(transaction.Description));
                                                                else
                                                                {
                                                                    this.Write(Manager.Globalization.Strings.Journal_entry);
                                                                    if (!String.IsNullOrWhiteSpace(transaction.Reference))
                                                                        this.Write(" " + WebUtility.HtmlEncode(transaction.Reference));
                                                                }

                                                                break;
                                                            }
                                                        case TransactionType.Payment:
                                                            {
                                                                this.Write(Manager.Globalization.Strings.Payment);
                                                                if (!String.IsNullOrWhiteSpace(transaction.Reference))
                                                                    this.Write(" " + WebUtility.HtmlEncode(transaction.Reference));

                                                                break;
                                                            }
                                                        case TransactionType.Receipt:
                                                            {
                                                                this.Write(Manager.Globalization.Strings.Refund);
                                                                if (!String.IsNullOrWhiteSpace(transaction.Reference))
                                                                    this.Write(" " + WebUtility.HtmlEncode(transaction.Reference));

                                                                break;
                                                            }
                                                        case TransactionType.PurchaseInvoice:
                                                            {
                                                                this.Write(Manager.Globalization.Strings.Invoice);
                                                                if (!String.IsNullOrWhiteSpace(transaction.Reference))
                                                                    this.Write(" " + WebUtility.HtmlEncode(transaction.Reference));

                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                this.Write(WebUtility.HtmlEncode(transaction.Description));
                                                                // Any other type prints its encoded description
                                                                // followed directly by the type name.
                                                                this.Write(transaction.Type.ToString());
                                                                break;
                                                            }
                                                    }
                                                }

                                                // When the transaction has a view URL, the Debit or
                                                // Credit amount becomes a link; without one the
                                                // amount is plain text.
                                                var viewUrl = transaction.GetViewUrl(this.FileID.Value);
                                                using (Td(null, "amount", "border-left: 1px solid #000"))
                                                {
                                                    // At most one of Debit and Credit is filled per row,
                                                    // chosen by the sign of the amount. A zero amount
                                                    // leaves both empty but still moves the row's
                                                    // balance by nothing.
                                                    if (transaction.AccountAmount > 0)
                                                    {
                                                        if (viewUrl != null)
                                                        {
                                                            using (A(viewUrl.ToUrl()))
                                                                this.Write(transaction.AccountAmount.ToCurrencyString(currency));
                                                        }
                                                        else
                                                            this.Write(transaction.AccountAmount.ToCurrencyString(currency));
                                                    }
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000"))
                                                {
                                                    // Negative amounts are negated so the Credit column
                                                    // always shows positive figures.
                                                    if (transaction.AccountAmount < 0)
                                                    {
                                                        if (viewUrl != null)
                                                        {
                                                            using (A(viewUrl.ToUrl()))
                                                                this.Write((transaction.AccountAmount * -1).ToCurrencyString(currency));
                                                        }
                                                        else
                                                            this.Write((transaction.AccountAmount * -1).ToCurrencyString(currency));
                                                    }
                                                }

                                                using (Td(null, "amount", "border-left: 1px solid #000; font-weight: bold"))
                                                {
                                                    // The running balance after this line, signed and
                                                    // shown through the Dr/Cr formatter like the opening
                                                    // row.
                                                    this.Write(runningBalance.ToCurrencyStringAsDrCr(currency));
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
}
