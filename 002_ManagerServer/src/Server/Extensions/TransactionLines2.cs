/*
 * Renders a transaction's lines as an HTML table, with optional per-line columns and a footer of
 * subtotal, tax, rounding, withholding, late fee and balance rows. The constructor copies the
 * calling handler's request context and the transaction values. It then opens a div, table, thead,
 * row and a full-width heading cell and leaves them all open, so the caller can write its own
 * heading into that cell. Dispose closes that cell and row, picks the columns to show, and writes
 * the column headings, one body row per line and the footer rows. It then closes the remaining
 * elements in reverse order. GetAmount supplies each line's net amount to the column choices, the
 * body rows and the tax totals.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.Extensions
{
    using HttpFramework;
    using HttpFramework.Html;

    /// <summary>
    /// * Precondition: There should not be any Element(s) in the 'html' which has not ended, when an instance of this class is disposed.
    /// </summary>
    internal sealed class TransactionLines2 : ManagerServer.HttpHandler, IDisposable
    {
        /// <summary>
        /// Lines to render; Dispose turns null into an empty array and replaces null entries with
        /// empty lines before anything reads them.
        /// </summary>
        TransactionLine[] Lines;
        /// <summary>
        /// When set and different from the computed total, Dispose adds an amount credited or paid
        /// row and a balance due row showing this value.
        /// </summary>
        decimal? AmountDue;
        DateTime? DueDate;
        /// <summary>
        /// When true, tax is treated as already inside the line amounts: it is not added to the
        /// total, and tax rows are labelled as included.
        /// </summary>
        bool AmountsIncludeTax;
        bool PurchaseInvoice;
        string Description;
        /// <summary>
        /// Transaction currency, or the base currency when none was passed; whenever it has a
        /// value, Dispose drops the prefix and suffix.
        /// </summary>
        Guid? Currency;
        /// <summary>
        /// RoundDown and Nearest adjust the grand total to a whole number in Dispose; any other
        /// value leaves the total unchanged.
        /// </summary>
        RoundingMethod RoundingMethod;
        /// <summary>
        /// When Payment or Receipt is true, GetAmount ignores discount and quantity, and the unit
        /// price column is hidden.
        /// </summary>
        bool Payment;
        bool Receipt;
        /// <summary>
        /// Shown as its own row when nonzero and added into the credited amount; it is never added
        /// to the total.
        /// </summary>
        decimal LateFeeCharges;
        /// <summary>
        /// Percentage applied to the total; only values above 0 and up to 100 are used, others are
        /// ignored.
        /// </summary>
        decimal? TaxDeductionAtSource = null;
        /// <summary>
        /// Fixed amount; its row appears whenever a value is given, even zero, and a nonzero value
        /// is subtracted from the credited amount.
        /// </summary>
        decimal? WithholdingTaxAmount = null;

        public TransactionLines2(ManagerServer.HttpHandler httpHandler, TransactionLine[] lines = null, decimal? amountDue = null,
            DateTime? dueDate = null, bool amountsIncludeTax = false, bool purchaseInvoice = false, string description = null, Guid? currency = null,
            RoundingMethod roundingMethod = RoundingMethod.None, bool payment = false, bool receipt = false, decimal lateFeeCharges = 0, decimal? taxDeductionAtSource = null, decimal? withholdingTaxAmount = null)
        {
            // Copies the calling handler's request, response, application and file so this
            // instance works on the same request and file.
            this.Request = httpHandler.Request;
            this.Response = httpHandler.Response;
            this.Application = httpHandler.Application;
            this.FileID = httpHandler.FileID;
            this.Lines = lines;
            this.AmountDue = amountDue;
            this.DueDate = dueDate;
            this.AmountsIncludeTax = amountsIncludeTax;
            this.PurchaseInvoice = purchaseInvoice;
            this.Description = description;

            this.Currency = Manager.Query.BaseCurrency.GetBaseCurrency(this.Objects, this.FileID.Value); // Base currency.
            // The passed currency wins and the base currency is the fallback, so Currency stays
            // null only when both are null.
            this.Currency = (currency == null) ? this.Currency : currency; // Transaction currency.

            this.RoundingMethod = roundingMethod;
            this.Payment = payment;
            this.Receipt = receipt;
            this.LateFeeCharges = lateFeeCharges;
            this.TaxDeductionAtSource = taxDeductionAtSource;
            this.WithholdingTaxAmount = withholdingTaxAmount;

            // These elements stay open after the constructor returns, nested div, table, thead,
            // row, cell; the caller writes its heading into the cell, and colspan 99 lets that
            // cell span however many columns Dispose later shows.
            this.div = this.Div(style: "padding-right: 1px");
            this.table = this.Table(style: "width: 100%; margin-bottom: 0px");

            this.thead = this.THead();
                this.tr = this.Tr();
                    this.th = this.Th(colspan: 99, style: "font-weight: normal");

        }

        public void Dispose()
        {
            // Closing the caller's cell and row first makes the column heading row written below a
            // sibling row in the same thead.
            this.th.Dispose();
                this.tr.Dispose();
            // A null Lines is treated as no lines, giving only Description and Amount columns and
            // zero totals.
            if (this.Lines == null)
            {
                this.Lines = new TransactionLine[] { };
            }

            // Null entries are replaced in the array the caller passed, so the later loops and
            // LINQ queries can read every line without null checks.
            for (int i = 0; i < this.Lines.Length; i++)
            {
                if (this.Lines[i] == null)
                {
                    this.Lines[i] = new TransactionLine();
                }
            }

            // Uses the file's stored currency prefix and suffix setting, or a new default instance
            // when none is stored.
            CurrencyPrefixSuffix prefixSuffix = this.Objects.Get(this.FileID.Value).OfType<CurrencyPrefixSuffix>().FirstOrDefault(x => x.Key == Manager.Serialization.CurrencyPrefixSuffix) ?? new CurrencyPrefixSuffix();
            string prefix = prefixSuffix.Prefix;
            string suffix = prefixSuffix.Suffix;
            // Non-breaking spaces keep a nonblank prefix or suffix on the same line as the number
            // it decorates.
            if (string.IsNullOrWhiteSpace(prefix) == false) { prefix += "&nbsp;"; }
            if (string.IsNullOrWhiteSpace(suffix) == false) { suffix = "&nbsp;" + suffix; }
            // Prefix and suffix therefore decorate amounts only when neither a transaction
            // currency nor a base currency exists.
            if (this.Currency.HasValue == true) { prefix = null; suffix = null; }

            // Currency decimal digits.
            int decimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits(this.Currency);

            // Tax codes keyed by Key so each line's TaxCode can be resolved; ToDictionary throws
            // if two codes share a key.
            Dictionary<Guid, Manager.Query.TaxCodes.Item> taxCodes = Manager.Query.TaxCodes.GetTaxCodes(this.Objects, this.FileID.Value).ToDictionary(x => x.Key);
            // One running total per distinct component name with a nonzero rate, all starting at
            // zero; components with the same name in different codes add into one footer row.
            Dictionary<string, decimal> taxTotalAmounts = taxCodes.Values.SelectMany(x => x.Components).Where(x => x.Rate != 0).Select(x => x.Name).Distinct().ToDictionary(x => x, x => 0M);

            int taxDecimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits(this.Currency);

            // Item lookups keyed by Key, used only for the item cell and for inventory unit names;
            // ToDictionary throws on duplicate keys.
            var salesInvoiceItems = this.Objects.Get(this.FileID.Value).OfType<SalesInvoiceItem>().ToDictionary(x => x.Key);
            var purchaseInvoiceItems = this.Objects.Get(this.FileID.Value).OfType<PurchaseInvoiceItem>().ToDictionary(x => x.Key);
            var inventoryItems = this.Objects.Get(this.FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);
            var inventoryKits = this.Objects.Get(this.FileID.Value).OfType<InventoryKit>().ToDictionary(x => x.Key);

            // Quantity column appears if any line has a quantity; item column appears if any line
            // names an item or uses an inventory account.
            bool showQty = this.Lines.Any(x => x.Qty.HasValue == true);
            bool showItem = this.Lines.Any(x => x.Item.HasValue == true || x.Account == ChartOfAccounts.InventorySales || x.Account == ChartOfAccounts.InventoryOnHand);
            // Distinct tax codes among lines with a nonzero net amount, where null counts as its
            // own value.
            Guid?[] taxes = this.Lines.Where(x => this.GetAmount(x) != 0).Select(x => x.TaxCode).Distinct().ToArray();
            // The tax column shows when lines use more than one value, e.g. one taxed and one
            // untaxed line, or when the single code used is known and has a zero effective rate; a
            // single nonzero code stays hidden because its total appears in the footer.
            bool showTax = taxes.Length > 1; if ((taxes.Length == 1) && (taxes[0] != null) && (taxCodes.ContainsKey(taxes[0].Value)) && (taxCodes[taxes[0].Value].GetEffectiveRate() == 0)) { showTax = true; }
            // Discount column appears only if some line has a nonzero discount.
            bool showDiscount = this.Lines.Any(x => x.Discount.HasValue == true && x.Discount.Value != 0);

            // Maps each distinct account or inventory item among lines with a quantity or amount
            // to its unit name, or to null when it has none.
            Dictionary<Guid, string> units = new Dictionary<Guid, string>();
            foreach (var line in this.Lines)
            {
                // Lines with neither a quantity nor an amount have no effect on the unit choice.
                if (line.Qty.HasValue == false && line.Amount == 0) { continue; }
                else if (line.Account == ChartOfAccounts.BillableTimeInvoiced)
                {
                    // Billable time lines are keyed by account and measured in lowercase hours.
                    if (units.ContainsKey(line.Account.Value) == false) { units.Add(line.Account.Value, Strings.Hours.ToLower()); }
                }
                else if (line.Account == ChartOfAccounts.InventoryOnHand || line.Account == ChartOfAccounts.InventorySales)
                {
                    // Inventory lines without a known inventory item are skipped rather than
                    // adding a null unit.
                    if (line.InventoryItem.HasValue == false || inventoryItems.ContainsKey(line.InventoryItem.Value) == false) { continue; }
                    var ii = inventoryItems[line.InventoryItem.Value];
                    if (units.ContainsKey(ii.Key) == true) { continue; }
                    units.Add(ii.Key, ii.UnitName);
                }
                else if (line.Account != null && units.ContainsKey(line.Account.Value) == false)
                {
                    // Any other account adds a null unit, which prevents a shared unit heading
                    // whenever other units are also present.
                    units.Add(line.Account.Value, null);
                    continue;
                }
            }
            // True only when every collected entry has the same single unit, e.g. two inventory
            // items both in "kg"; an empty map gives a count of 0 and false.
            bool showUnits = units.Values.Distinct().Count() == 1;
            string bu = String.Empty;
            if (showUnits)
            {
                bu = units.Values.Distinct().First();
                // A blank or null shared unit falls back to the plain Qty heading, which also
                // ensures bu is nonempty before bu[0] is read.
                if (string.IsNullOrWhiteSpace(bu)) { showUnits = false; }
            }

            // Column headings go in the order Item, Description, Qty, Unit price, Discount, Tax,
            // Amount; each optional column uses the same condition in the body rows, the spacer
            // row and the span count, so all four places must change together.
            using (var tr = this.Tr())
            {
                if (showItem) { using (var th = this.Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; border-top: 1px solid #000; padding-right: 20px; text-align: left; width: 1px; white-space: nowrap")) { th.Write("<b>" + Strings.Item + "</b>"); } }
                using (var th = this.Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left; border-top: 1px solid #000")) { th.Write("<b>" + Strings.Description + "</b>"); }
                // With a shared unit, the heading becomes that unit with its first letter
                // capitalised and HTML-encoded, e.g. "kg" becomes "Kg".
                if (showQty) { using (var th = this.Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 40px; text-align: center; border-top: 1px solid #000")) { if (showUnits == true) { string x = bu; if (char.IsLower(bu[0])) { x = char.ToUpper(bu[0]) + bu.Substring(1); } th.Write("<b>" + System.Net.WebUtility.HtmlEncode(x) + "</b>"); } else { th.Write("<b>" + Strings.Qty + "</b>"); } } }
                // Unit price is hidden for payments and receipts, where GetAmount ignores quantity
                // and discount.
                if (showQty && this.Payment == false && this.Receipt == false) { using (var th = this.Th(style: "border-left: 1px solid #000; border-top: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; text-align: center")) { th.Write("<b>" + Strings.Unit_price + "</b>"); } }
                if (showDiscount == true) { using (var th = this.Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; border-top: 1px solid #000; padding: 5px; width: 60px; text-align: center")) { th.Write("<b>" + Strings.Discount + "</b>"); } }
                if (showTax == true) { using (var th = this.Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; border-top: 1px solid #000; width: 80px; text-align: center")) { th.Write("<b>" + Strings.Tax + "</b>"); } }
                using (var th = this.Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; border-top: 1px solid #000; text-align: center; border-right: 1px solid #000")) { th.Write("<b>" + Strings.Amount + "</b>"); }
            }

            // The thead must be closed before the tbody opens.
            this.thead.Dispose();
                using (var tbody = this.TBody())
                {
                    // subTotal adds the rounded line amounts, so it equals the sum of the amounts
                    // shown in the rows.
                    decimal subTotal = 0;
                    foreach (var line in this.Lines)
                    {
                        decimal amt = this.GetAmount(line);
                        // Rounds to the currency's digits with midpoints away from zero, e.g. with
                        // 2 digits 10.005 becomes 10.01.
                        amt = Math.Round(amt, this.RoundingMethod == RoundingMethod.None ? decimalDigits : decimalDigits, MidpointRounding.AwayFromZero);
                        subTotal += amt;

                        // Tax is computed from the rounded amount; each name and amount pair
                        // returned adds to its running total, and lines with no or unknown code
                        // add no tax.
                        if (line.TaxCode != null && taxCodes.ContainsKey(line.TaxCode.Value))
                        {
                            foreach (var x in taxCodes[line.TaxCode.Value].CalculateTaxAmounts(amt, taxDecimalDigits, this.AmountsIncludeTax))
                            {
                                taxTotalAmounts[x.Item1] += x.Item2;
                            }
                        }

                        using (var tr = this.Tr())
                        {
                            // A blank line description falls back to the transaction description.
                            string description = string.IsNullOrWhiteSpace(line.Description) == false ? line.Description : this.Description;
                            if (showItem)
                            {
                                using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-left: 10px; padding-right: 20px; width: 1px; white-space: nowrap; vertical-align: top"))
                                {
                                // The item cell shows the first match among the sales invoice item
                                // name, purchase invoice item name, inventory item code (inventory
                                // accounts) and inventory kit name (sales only); otherwise it
                                // stays empty.
                                if (line.Item.HasValue && salesInvoiceItems.ContainsKey(line.Item.Value)) { td.Write(System.Net.WebUtility.HtmlEncode(salesInvoiceItems[line.Item.Value].Name)); }
                                else if (line.Item.HasValue && purchaseInvoiceItems.ContainsKey(line.Item.Value)) { td.Write(System.Net.WebUtility.HtmlEncode(purchaseInvoiceItems[line.Item.Value].Name)); }
                                else if (line.InventoryItem.HasValue && (line.Account == ChartOfAccounts.InventorySales || line.Account == ChartOfAccounts.InventoryOnHand) && inventoryItems.ContainsKey(line.InventoryItem.Value)) { td.Write(System.Net.WebUtility.HtmlEncode(inventoryItems[line.InventoryItem.Value].Code)); }
                                else if (line.InventoryItem.HasValue && line.Account == ChartOfAccounts.InventorySales && inventoryKits.ContainsKey(line.InventoryItem.Value)) { td.Write(System.Net.WebUtility.HtmlEncode(inventoryKits[line.InventoryItem.Value].Name)); }
                                }
                            }
                            // Encoding happens before newlines become <br /> so the inserted tags
                            // are not escaped.
                            using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-left: 10px")) { td.Write(System.Net.WebUtility.HtmlEncode(description).IfEmptyReplaceWith("&nbsp;").Replace("\n", "<br />")); }
                            if (showQty)
                            {
                                using (var td = this.Td(style: "border-left: 1px solid #000; vertical-align: top; padding: 5px; text-align: center"))
                                {
                                    // Empty lines get a blank cell; a line with an amount but no
                                    // quantity shows 1, matching GetAmount, which then leaves the
                                    // amount unmultiplied.
                                    if (line.Qty.HasValue || line.Amount != 0)
                                    {
                                        td.Write((line.Qty ?? 1).ToString());
                                        // The per-cell unit is written only when the heading does
                                        // not already carry a shared unit.
                                        if (showUnits == false)
                                        {
                                            if (line.Account == ChartOfAccounts.BillableTimeInvoiced) { td.Write("&nbsp;" + Strings.Hours.ToLower()); }
                                            else if ((line.Account == ChartOfAccounts.InventorySales || line.Account == ChartOfAccounts.InventoryOnHand) && line.InventoryItem.HasValue && inventoryItems.ContainsKey(line.InventoryItem.Value)) { var unit = inventoryItems[line.InventoryItem.Value]; if (string.IsNullOrWhiteSpace(unit.UnitName) == false) { td.Write("&nbsp;" + System.Net.WebUtility.HtmlEncode(unit.UnitName)); } }
                                        }
                                    }
                                }
                            }
                            if (showQty && this.Payment == false && this.Receipt == false)
                            {
                                using (var td = this.Td(style: "border-left: 1px solid #000; vertical-align: top; padding: 5px; padding-right: 10px; text-align: right; white-space: nowrap"))
                                {
                                    // Unit price is the raw line amount, before discount and
                                    // quantity; zero leaves the cell blank.
                                    if (line.Amount != 0) { td.Write(line.Amount.ToCurrencyString(this.Currency, false)); }
                                }
                            }
                            if (showDiscount == true)
                            {
                                using (var td = Td(style: "border-left: 1px solid #000; vertical-align: top; padding: 5px; padding-right: 10px; text-align: center"))
                                {
                                    if (line.Discount.HasValue && line.Discount.Value != 0)
                                    {
                                        // The discount is followed by the current culture's
                                        // percent symbol.
                                        td.Write(line.Discount.Value.ToNumberString() + " " + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol);
                                    }
                                }
                            }
                            if (showTax == true)
                            {
                                using (var td = this.Td(style: "border-left: 1px solid #000; vertical-align: top; padding: 5px; text-align: center"))
                                {
                                    // A dash is shown for zero-amount lines, matching the taxes
                                    // array that ignores them, and for lines with no or unknown
                                    // tax code.
                                    if (this.GetAmount(line) == 0) { td.Write("-"); }
                                    else if (line.TaxCode == null) { td.Write("-"); }
                                    else if (taxCodes.ContainsKey(line.TaxCode.Value) == false) { td.Write("-"); }
                                    else { td.Write(System.Net.WebUtility.HtmlEncode(taxCodes[line.TaxCode.Value].Name)); }
                                }
                            }
                            using (var td = this.Td(style: "border-left: 1px solid #000; vertical-align: top; padding: 5px; padding-right: 10px; text-align: right; white-space: nowrap; border-right: 1px solid #000"))
                            {
                                // Shows the rounded line amount; zero leaves the cell blank.
                                if (amt != 0) { td.Write(amt.ToCurrencyString(this.Currency, false)); }
                            }
                        }
                    }

                    // Spacer row with one blank cell per visible column, separating the lines from
                    // the footer.
                    using (var tr = Tr())
                    {
                        if (showItem) { using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-left: 10px")) { td.Write(("&nbsp;")); } }
                        using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-left: 10px")) { td.Write(("&nbsp;")); }
                        if (showQty) { using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-right: 10px")) { td.Write(("&nbsp;")); } }
                        if (showQty && this.Payment == false && this.Receipt == false) { using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-right: 10px")) { td.Write(("&nbsp;")); } }
                        if (showDiscount == true) { using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-right: 10px")) { td.Write(("&nbsp;")); } }
                        if (showTax == true) { using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-right: 10px")) { td.Write(("&nbsp;")); } }
                        using (var td = this.Td(style: "border-left: 1px solid #000; padding: 5px; padding-right: 10px; border-right: 1px solid #000")) { td.Write(("&nbsp;")); }
                    }

                    // The due date is added to the balance label only when a date is set and
                    // AmountDue is positive; a null AmountDue makes the comparison false.
                    string d = Manager.Globalization.Strings.Balance_due;
                    if (this.DueDate.HasValue == true && this.AmountDue > 0) { d = string.Format(Manager.Globalization.Strings.Balance_due_on_XXX, this.DueDate.Value.ToLocalShortDisplayString()); }

                    // Tax-exclusive amounts add all component totals to the total; tax-inclusive
                    // amounts leave total equal to subTotal.
                    decimal total = subTotal;
                    if (this.AmountsIncludeTax == false) { total += taxTotalAmounts.Sum(x => x.Value); }
                    decimal rounding = 0;
                    // RoundDown floors, e.g. 123.45 gives total 123 and rounding -0.45, while
                    // -12.3 gives -13 and -0.7; Nearest turns 123.50 into 124 with rounding 0.50.
                    if (this.RoundingMethod == Manager.Model.Enums.RoundingMethod.RoundDown) { rounding = Math.Floor(total) - total; total += rounding; }
                    if (this.RoundingMethod == Manager.Model.Enums.RoundingMethod.Nearest) { rounding = Math.Round(total, 0, MidpointRounding.AwayFromZero) - total; total += rounding; }

                    // span counts the visible columns except Amount, so footer labels fill
                    // everything left of the amount column; e.g. Item, Description and Qty with
                    // unit price give 4.
                    int span = 1;
                    if (showItem) { span++; }
                    if (showQty) { span++; }
                    if (showQty && this.Payment == false && this.Receipt == false) { span++; }
                    if (showDiscount == true) { span++; }
                    if (showTax == true) { span++; }

                    using (var tr = this.Tr())
                    {
                        using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px; border-top: 1px solid #000", colspan: span))
                        {
                            // If tax or rounding changed the total, this first footer row is the
                            // subtotal; otherwise it is the bold total with prefix and suffix, and
                            // no separate total row follows.
                            if (total != subTotal) { td.Write(Manager.Globalization.Strings.Subtotal); }
                            else { td.Write("<b>" + Manager.Globalization.Strings.Total + "</b>"); }
                        }
                        using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; border-top: 1px solid #000; white-space: nowrap"))
                        {
                            if (total != subTotal) { td.Write(subTotal.ToCurrencyString(this.Currency).Trim()); }
                            else { td.Write("<b>" + prefix + total.ToCurrencyString(this.Currency) + suffix + "</b>"); }
                        }
                    }
                    // One row per tax component with a nonzero total; tax-inclusive rows use the
                    // Includes_XXX format around the encoded name.
                    foreach (var x in taxTotalAmounts)
                    {
                        if (x.Value == 0) { continue; }
                        using (var tr = this.Tr())
                        {
                            using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                            {
                                if (this.AmountsIncludeTax == true) { td.Write(string.Format(Manager.Globalization.Strings.Includes_XXX, System.Net.WebUtility.HtmlEncode(x.Key))); }
                                else { td.Write(System.Net.WebUtility.HtmlEncode(x.Key)); }
                            }

                            using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap"))
                            {
                                td.Write(x.Value.ToCurrencyString(this.Currency));
                            }
                        }
                    }

                    // A rounding row appears only when rounding is nonzero, followed by the bold
                    // total row.
                    if (total != subTotal)
                    {
                        if (rounding != 0)
                        {
                            using (var tr = this.Tr())
                            {
                                using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                                {
                                    td.Write(Manager.Globalization.Strings.Rounding);
                                }
                                using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap"))
                                {
                                    td.Write(prefix + rounding.ToCurrencyString(this.Currency) + suffix);
                                }
                            }
                        }
                        using (var tr = this.Tr())
                        {
                            using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                            {
                                td.Write("<b>" + Manager.Globalization.Strings.Total + "</b>");
                            }
                            using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; width: 100px; white-space: nowrap; font-weight: bold"))
                            {
                                td.Write(prefix + total.ToCurrencyString(this.Currency) + suffix);
                            }
                        }
                    }

                    // taxDed stays 0 without a valid percentage, leaving the credited amount below
                    // unaffected.
                    decimal taxDed = 0;
                    if ((this.TaxDeductionAtSource.HasValue) && (this.TaxDeductionAtSource.Value > 0) && (this.TaxDeductionAtSource.Value <= 100))
                    {
                        // E.g. total 1000.00 at 2.5 gives 25.00, rounded to the currency's digits
                        // with midpoints away from zero.
                        taxDed = (total / 100) * this.TaxDeductionAtSource.Value;
                        taxDed = Math.Round(taxDed, decimalDigits, MidpointRounding.AwayFromZero);

                        if (taxDed != 0)
                        {
                            using (var tr = this.Tr())
                            {
                                using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                                {
                                    td.Write(Manager.Globalization.Strings.WithholdingTax + " " + this.TaxDeductionAtSource.Value.ToNumberString() + "%");
                                }
                                using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; width: 100px; white-space: nowrap"))
                                {
                                    td.Write(prefix + taxDed.ToCurrencyString(this.Currency) + suffix);
                                }
                            }
                        }
                    }

                    // This row appears whenever an amount was given, including zero.
                    if (this.WithholdingTaxAmount.HasValue)
                    {
                        using (var tr = this.Tr())
                        {
                            using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                            {
                                td.Write(Manager.Globalization.Strings.WithholdingTax);
                            }
                            using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; width: 100px; white-space: nowrap"))
                            {
                                td.Write(prefix + this.WithholdingTaxAmount.Value.ToCurrencyString(this.Currency) + suffix);
                            }
                        }
                    }

                    // Late fees show only when nonzero and are not added into total.
                    if (this.LateFeeCharges != 0)
                    {
                        using (var tr = this.Tr())
                        {
                            using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                            {
                                td.Write(Manager.Globalization.Strings.LatePaymentFees);
                            }
                            using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap"))
                            {
                                td.Write(prefix + this.LateFeeCharges.ToCurrencyString(this.Currency) + suffix);
                            }
                        }
                    }

                    // Credit and balance rows appear only when AmountDue is set and differs from
                    // the total; an AmountDue equal to the total shows neither.
                    if (this.AmountDue.HasValue && total != this.AmountDue.Value)
                    {
                        // E.g. total 1000, AmountDue 600, no late fee, taxDed 25 and no
                        // withholding give 1000 - 600 + 0 - 25 = 375.
                        decimal amountCred = total - this.AmountDue.Value + this.LateFeeCharges - taxDed;

                        if ((this.WithholdingTaxAmount ?? 0) != 0)
                        {
                            amountCred = amountCred - (this.WithholdingTaxAmount ?? 0);
                        }
                        if (amountCred != 0)
                        {
                            using (var tr = this.Tr())
                            {
                                using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                                {
                                    // The credited row is labelled as paid for purchase invoices
                                    // and as credited otherwise.
                                    if (PurchaseInvoice == true) { td.Write(Manager.Globalization.Strings.Amount_paid); }
                                    else { td.Write(Manager.Globalization.Strings.Amount_credited); }
                                }
                                using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap"))
                                {
                                    string pp = prefix + amountCred.ToCurrencyString(this.Currency) + suffix;
                                    td.Write(pp);
                                }
                            }
                        }
                        // The balance due row is always written in this branch, even when the
                        // credited amount is zero and its row was skipped.
                        using (var tr = this.Tr())
                        {
                            using (var td = this.Td(style: "padding: 5px; text-align: right; padding-right: 10px", colspan: span))
                            {
                                td.Write("<b>" + d + "</b>");
                            }
                            using (var td = this.Td(style: "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap"))
                            {
                                td.Write("<b>" + prefix + this.AmountDue.Value.ToCurrencyString(this.Currency) + suffix + "</b>");
                            }
                        }
                    }
                }
            // Closing the table and then the div ends the wrapper the constructor opened.
            this.table.Dispose();

        this.div.Dispose();
        }

        /// <summary>
        /// Net line amount, unrounded, so callers must round; for a payment or receipt it is the
        /// raw amount, otherwise the discount percent is applied before multiplying by quantity,
        /// e.g. 50 at 10% and quantity 3 gives 50 / 100 * 90 = 45, times 3 = 135; with no quantity
        /// the amount counts as a single unit.
        /// </summary>
        private decimal GetAmount(TransactionLine line)
        {
            if (this.Payment == true) { return line.Amount; }
            if (this.Receipt == true) { return line.Amount; }
            decimal amt = line.Amount;
            if (line.Discount.HasValue == true) { amt = (amt / 100) * (100 - line.Discount.Value); }
            if (line.Qty.HasValue == true) { amt = amt * line.Qty.Value; }
            return amt;
        }


        /// <summary>
        /// Elements opened by the constructor; Dispose closes th and tr first, thead after the
        /// headings, and table and div last.
        /// </summary>
        Div div;
          Table table;

        THead thead;
          Tr tr;
            Th th;

    }
}
