/*
 * Renders a transaction's lines as an HTML table with a totals block below it, writing into
 * another handler's response. The caller fills the public fields and then calls Write. Write
 * cleans up Lines, loads the currency, tax code and item lookups for the current file, and decides
 * from the lines which optional columns to show. It then writes a header row and one body row per
 * line, adding up the rounded total and the tax per component as it goes. After a blank spacer row
 * come the summary rows: subtotal, taxes, rounding, total, withholding, late fees, amount credited
 * or paid, and balance due.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Master;
using Manager.Query;
using HttpFramework;
using Manager;
using ManagerServer.Extensions;
using Manager.Model.Enums;

namespace ManagerServer.Extensions
{
	/// <summary>
	/// Uses the handler's Table/Tr/Td/Write helpers. The constructor copies another handler's
	/// context, so the output lands in that handler's response.
	/// </summary>
	internal sealed class TransactionLines : HttpHandler
	{
		/// <summary>
		/// May be null or hold null entries, because Write replaces both. Each line's Amount is a
		/// unit price, except for payments and receipts, where it is the whole amount.
		/// </summary>
		public Manager.Model.TransactionLine[] Lines;
		public Guid Key;
		/// <summary>
		/// When set and different from the final total, adds the amount credited/paid row and the
		/// balance due row.
		/// </summary>
		public decimal? AmountDue;
		/// <summary>
		/// Only affects the balance due label, and only when AmountDue is above zero.
		/// </summary>
		public DateTime? DueDate;
		/// <summary>
		/// When true, tax is taken out of the line amounts instead of added to them, and tax rows
		/// read as "Includes" labels.
		/// </summary>
		public bool AmountsIncludeTax;
		/// <summary>
		/// Picks the Amount_paid label over Amount_credited in the amount due section.
		/// </summary>
		public bool PurchaseInvoice;
		/// <summary>
		/// Fallback text for lines whose own description is null or whitespace.
		/// </summary>
		public string Description;
		/// <summary>
		/// Null means the file's base currency is used for formatting and digit counts.
		/// </summary>
		public Guid? Currency;
		/// <summary>
		/// RoundDown floors the grand total to a whole unit and Nearest rounds it half away from
		/// zero. Any other value leaves the total unrounded.
		/// </summary>
		public RoundingMethod RoundingMethod;
		/// <summary>
		/// Payment and Receipt both make GetAmount ignore discount and quantity, and both hide the
		/// unit price column.
		/// </summary>
		public bool Payment;
		public bool Receipt;
		/// <summary>
		/// A nonzero value adds a late fee row and is added into the amount credited/paid figure.
		/// </summary>
		public decimal LateFeeCharges;
		/// <summary>
		/// A percentage that is applied only when it is above 0 and at most 100.
		/// </summary>
		public decimal? TaxDeductionAtSource;
		
		/// <summary>
		/// Copies request, response, application and file ID, so Write sends its output to the same
		/// response and reads Objects for the same file.
		/// </summary>
		public TransactionLines (HttpHandler httpHandler)
		{
			this.Request     = httpHandler.Request;
			this.Response    = httpHandler.Response;
			this.Application = httpHandler.Application;
			this.FileID      = httpHandler.FileID;
		}
		
		/// <summary>
		/// Applies the discount percentage, then the quantity. For example, Amount 50, Discount 10
		/// and Qty 3 give 50/100*90 = 45, then 45*3 = 135. A null discount or quantity is skipped,
		/// so a missing quantity acts as 1. The result is not rounded here; Write rounds it.
		/// </summary>
		private decimal GetAmount (Manager.Model.TransactionLine line)
		{
			if (Payment)
				return line.Amount;
			if (Receipt)
				return line.Amount;
			decimal amount = line.Amount;
			if (line.Discount != null)
				amount = amount / 100 * (100 - line.Discount.Value);
			if (line.Qty != null)
				amount = amount * line.Qty.Value;
			return amount;
		}
		
		public void Write ()
		{
			// Replaces null entries in the caller's own array, so the code below can read line
			// fields without null checks.
			if (Lines == null)
				Lines = new Manager.Model.TransactionLine[0];
			
			for (int i = 0; i < Lines.Length; i++)
			{
				if (Lines[i] == null)
					Lines[i] = new Manager.Model.TransactionLine();
			}
			
			var baseCode  = Manager.Query.BaseCurrency.GetBaseCurrency(this.Objects, this.FileID.Value);
			// The decimal digit count of this currency sets the rounding of line amounts.
			var code      = Currency ?? baseCode;
			var prefSuff  = this.Objects.Get(this.FileID.Value).OfType<Manager.Model.CurrencyPrefixSuffix>().FirstOrDefault(x => (x.Key == Manager.Serialization.CurrencyPrefixSuffix)) ?? new CurrencyPrefixSuffix();
			var prefix    = prefSuff.Prefix;
			var suffix    = prefSuff.Suffix;
			
			// The prefix and suffix are later written raw into markup, so they are HTML-encoded
			// and joined to the number with a non-breaking space.
			if (!String.IsNullOrWhiteSpace(prefix))
				prefix = System.Net.WebUtility.HtmlEncode(prefix) + "&nbsp;";
			
			if (!String.IsNullOrWhiteSpace(suffix))
				suffix = "&nbsp;" + System.Net.WebUtility.HtmlEncode(suffix);
			
			if (baseCode != null)
			{
				prefix = null;
				suffix = null;
			}
			
			int decimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits(code);
			
			// taxTotalAmount starts with one zero entry per distinct name of a nonzero-rate
			// component across all tax codes. Same-named components from different codes therefore
			// add into one total.
			var taxCodeList    = Manager.Query.TaxCodes.GetTaxCodes(this.Objects, this.FileID.Value).ToDictionary(x => x.Key);
			var taxTotalAmount = taxCodeList.Values.SelectMany(x => x.Components).Where(x => x.Rate != 0).Select(x => x.Name).Distinct().ToDictionary(x => x, x => 0m);
			
			int decimalDigitsC = Manager.Model.Master.Currencies.GetDecimalDigits(code);
			
			var sales            = this.Objects.Get(this.FileID.Value).OfType<Manager.Model.SalesInvoiceItem>().ToDictionary(x => x.Key);
			var inventorySales   = this.Objects.Get(this.FileID.Value).OfType<Manager.Model.PurchaseInvoiceItem>().ToDictionary(x => x.Key);
			var inventoryItems   = this.Objects.Get(this.FileID.Value).OfType<Manager.Model.InventoryItem>().ToDictionary(x => x.Key);
			var inventoryKits    = this.Objects.Get(this.FileID.Value).OfType<Manager.Model.InventoryKit>().ToDictionary(x => x.Key);
			// True when any line has a quantity. It controls the quantity and unit price columns.
			var first            = Lines.Any(x => x.Qty != null);
			// The item column appears if any line names an Item, or posts to the inventory sales
			// or inventory on hand account without one.
			var useItem          = Lines.Any
			(delegate (Manager.Model.TransactionLine x)
				{
					if (x.Item == null)
					{
						if ((x.Account == ChartOfAccounts.InventorySales) || (x.Account == ChartOfAccounts.InventoryOnHand))
							return true;
						
						return false;
					}
					
					return true;
				}
			);
			// Collects the distinct tax codes, null included, of lines with a nonzero amount. Two
			// or more, such as {A, null}, show the tax column. A single code shows it only if that
			// code exists with a zero effective rate. Otherwise the single nonzero tax appears
			// only in the summary rows.
			var taxCodeGroup     = Lines.Where(x => GetAmount(x) != 0).Select(x => x.TaxCode).Distinct().ToArray();
			var useTaxHeader     = taxCodeGroup.Length > 1;
				
			if ((taxCodeGroup.Length == 1) && (taxCodeGroup[0] != null) && (taxCodeList.ContainsKey(taxCodeGroup[0].Value)) && (taxCodeList[taxCodeGroup[0].Value].GetEffectiveRate() == 0))
				useTaxHeader = true;
			
			var useDiscount      = Lines.Any(x => ((x.Discount != null) && (x.Discount.Value != 0)));
			
			// Maps a key to a unit name. The billable time account maps to "hours", inventory
			// items (keyed by item) map to their UnitName, and other accounts map to null. Only
			// lines with a quantity or a nonzero amount count. Inventory lines whose item is not
			// found add nothing.
			var units            = new Dictionary<Guid, string>();
				
			foreach (var line in Lines)
			{
				if (((line.Qty != null) || (line.Amount != 0)) && (line.Account == ChartOfAccounts.BillableTimeInvoiced))
				{
					if (!units.ContainsKey(line.Account.Value))
						units.Add(line.Account.Value, Manager.Globalization.Strings.Hours.ToLower());
					
					continue;
				}
				
				if (((line.Qty != null) || (line.Amount != 0)) && ((line.Account == ChartOfAccounts.InventoryOnHand) || (line.Account == ChartOfAccounts.InventorySales)))
				{
					if ((line.InventoryItem != null) && (inventoryItems.ContainsKey(line.InventoryItem.Value)))
					{
						var invItem = inventoryItems[line.InventoryItem.Value];
						
						if (units.ContainsKey(invItem.Key))
							continue;
						
						units.Add(invItem.Key, invItem.UnitName);
						
						continue;
					}
					
					continue;
				}
				
				if (((line.Qty != null) || (line.Amount != 0)) && (line.Account != null) && (!units.ContainsKey(line.Account.Value)))
					units.Add(line.Account.Value, null);
			}
			
			// True only when every collected value is the same non-blank name. For example, two
			// items in "kg" give a "Kg" header, while "kg" plus a plain account (null) gives two
			// values and a Qty header. With no entries the count is 0 and the result is false.
			var allHaveTheSameUnit = units.Values.Distinct().Count() == 1;
			
			var unit = String.Empty;
			
			if (allHaveTheSameUnit)
			{
				unit = units.Values.Distinct().First();
				
				if (String.IsNullOrWhiteSpace(unit))
					allHaveTheSameUnit = false;
			}
			
			// Each optional column's condition is repeated in the header, the body rows, the
			// spacer row and the columns count, so colspans line up.
			using (var table = this.Table(null, "invoice-lines", "width: 100%; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000", null, null))
			{
				using (this.THead())
				using (var row = this.Tr())
				{
					if (useItem)
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; padding-right: 20px; text-align: left; width: 1px; white-space: nowrap"))
						this.Write("<b>" + Strings.Item + "</b>");
					
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
						this.Write("<b>" + Strings.Description + "</b>");
					
					if (first)
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 40px; text-align: center"))
					{
						if (allHaveTheSameUnit)
						{
							var unitVal = unit;
							
							// The unit is not blank here, so it has a first character. Only that
							// letter is capitalised for the header.
							if (Char.IsLower(unit[0]))
								unitVal = Char.ToUpper(unit[0]) + unit.Substring(1);
							
							this.Write("<b>" + System.Net.WebUtility.HtmlEncode(unitVal) + "</b>");
						}
						else
							this.Write("<b>" + Strings.Qty + "</b>");
					}
					
					if (first && !Payment && !Receipt)
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; text-align: center"))
						this.Write("<b>" + Strings.Unit_price + "</b>");
					
					if (useDiscount)
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 60px; text-align: center"))
						this.Write("<b>" + Strings.Discount + "</b>");
					
					if (useTaxHeader)
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; text-align: center"))
						this.Write("<b>" + Strings.Tax + "</b>");
					
					using (this.Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; text-align: center"))
						this.Write("<b>" + Strings.Amount + "</b>");
				}
				
				// The sum of the rounded line amounts, before any tax is added.
				var total = 0m;
				
				using (var body = this.TBody())
				{
					foreach (var line in Lines)
					{
						var amount = GetAmount(line);
						
						// Rounding each line before summing and taxing keeps the total equal to
						// the sum of the amounts shown. With 2 digits, 10.125 becomes 10.13.
						amount   = Math.Round(amount, decimalDigits, MidpointRounding.AwayFromZero);
						total   = total + amount;
						
						// Lines with a null or unknown tax code add no tax. CalculateTaxAmounts
						// returns pairs of component name and amount, added here by name.
						if ((line.TaxCode != null) && (taxCodeList.ContainsKey(line.TaxCode.Value)))
						{
							var taxItem = taxCodeList[line.TaxCode.Value];
							
							var result = taxItem.CalculateTaxAmounts(amount, decimalDigits, AmountsIncludeTax);
							
							foreach (var c in result)
								taxTotalAmount[c.Item1] += c.Item2;
						}
						
						using (var row = this.Tr())
						{
							var itemDescription = (!String.IsNullOrWhiteSpace(line.Description) ? line.Description : Description);
							
							if (useItem)
							using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-left: 10px; padding-right: 20px; width: 1px; white-space: nowrap; vertical-align: top"))
							{
								// Tries a sales item name, then a purchase item name, then an
								// inventory item code, then an inventory kit name (sales account
								// only). If none match, the cell stays empty.
								if ((line.Item != null) && (sales.ContainsKey(line.Item.Value)))
									this.Write(System.Net.WebUtility.HtmlEncode(sales[line.Item.Value].Name));
								else if ((line.Item != null) && (inventorySales.ContainsKey(line.Item.Value)))
									this.Write(System.Net.WebUtility.HtmlEncode(inventorySales[line.Item.Value].Name));
								else if ((line.InventoryItem != null) && ((line.Account == ChartOfAccounts.InventorySales) || (line.Account == ChartOfAccounts.InventoryOnHand)) && (inventoryItems.ContainsKey(line.InventoryItem.Value)))
									this.Write(System.Net.WebUtility.HtmlEncode(inventoryItems[line.InventoryItem.Value].Code));
								else if ((line.InventoryItem != null) && (line.Account == ChartOfAccounts.InventorySales) && (inventoryKits.ContainsKey(line.InventoryItem.Value)))
									this.Write(System.Net.WebUtility.HtmlEncode(inventoryKits[line.InventoryItem.Value].Name));
							}
							
							using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-left: 10px"))
							this.Write(System.Net.WebUtility.HtmlEncode(itemDescription).IfEmptyReplaceWith("&nbsp;").Replace("\n","<br />"));
							
							if (first)
							using (var td = this.Td(null, null, "border-left: 1px solid #000; vertical-align: top; padding: 5px; text-align: center"))
							{
								// A null quantity shows as 1, matching how GetAmount treats it.
								// Lines with no quantity and a zero amount show nothing.
								if ((line.Qty != null) || (line.Amount != 0))
								{
									this.Write((line.Qty ?? 1).ToString());
									
									// With no shared unit, each row adds its own unit after the
									// number.
									if (!allHaveTheSameUnit)
									{
										if (line.Account == ChartOfAccounts.BillableTimeInvoiced)
											this.Write("&nbsp;" + Strings.Hours.ToLower());
										
										if (((line.Account == ChartOfAccounts.InventoryOnHand) || (line.Account == ChartOfAccounts.InventorySales)) && (line.InventoryItem != null) && (inventoryItems.ContainsKey(line.InventoryItem.Value)))
										{
											var invItem = inventoryItems[line.InventoryItem.Value];
											
											if (!String.IsNullOrWhiteSpace(invItem.UnitName))
												this.Write("&nbsp;" + System.Net.WebUtility.HtmlEncode(invItem.UnitName));
										}
									}
								}
							}
							
							if (first && !Payment && !Receipt)
							using (var td = this.Td(null, null, "border-left: 1px solid #000; vertical-align: top; padding: 5px; padding-right: 10px; text-align: right"))
							{
								// Shows the raw line Amount, which is before the discount and
								// quantity are applied.
								if (line.Amount != 0)
									this.Write(line.Amount.ToCurrencyString(code, false));
							}
							
							if (useDiscount)
							using (var td = this.Td(null, null, "border-left: 1px solid #000; vertical-align: top; padding: 5px; padding-right: 10px; text-align: center"))
							{
								if ((line.Discount != null) && (line.Discount.Value != 0))
									this.Write(line.Discount.Value.ToNumberString() + " " + CultureInfo.CurrentCulture.NumberFormat.PercentSymbol);
							}
							
							if (useTaxHeader)
							using (var td = this.Td(null, null, "border-left: 1px solid #000; vertical-align: top; padding: 5px; text-align: center"))
							{
								// Shows a dash when the line amount is zero or the tax code is
								// null or not found.
								if (GetAmount(line) == 0)
									this.Write("-");
								else if (line.TaxCode == null)
									this.Write("-");
								else if (!taxCodeList.ContainsKey(line.TaxCode.Value))
									this.Write("-");
								else
									this.Write(System.Net.WebUtility.HtmlEncode(taxCodeList[line.TaxCode.Value].Name));
							}
							
							using (var td = this.Td(null, null, "border-left: 1px solid #000; vertical-align: top; padding: 5px; padding-right: 10px; text-align: right"))
							{
								// Shows the rounded amount. Zero is left blank.
								if (amount != 0)
									this.Write(amount.ToCurrencyString(code, false));
							}
						}
					}
					
					// A spacer row with one blank cell for each column shown.
					using (var row = this.Tr())
					{
						if (useItem)
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-left: 10px"))
							this.Write("&nbsp;");
						
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-left: 10px"))
							this.Write("&nbsp;");
						
						if (first)
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-right: 10px"))
							this.Write("&nbsp;");
						
						if (first && !Payment && !Receipt)
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-right: 10px"))
							this.Write("&nbsp;");
						
						if (useDiscount)
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-right: 10px"))
							this.Write("&nbsp;");
						
						if (useTaxHeader)
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-right: 10px"))
							this.Write("&nbsp;");
						
						using (var td = this.Td(null, null, "border-left: 1px solid #000; padding: 5px; padding-right: 10px"))
							this.Write("&nbsp;");
					}
					
					var balanceDue = Manager.Globalization.Strings.Balance_due;

					if ((DueDate != null) && ((AmountDue ?? 0) > 0))
						balanceDue = String.Format(Manager.Globalization.Strings.Balance_due_on_XXX, DueDate.Value.ToLocalShortDisplayString());
					
					// Adds all collected tax only when amounts exclude tax. When they include it,
					// totalTax starts equal to total.
					var totalTax = total;
					
					if (!AmountsIncludeTax)
						totalTax = totalTax + taxTotalAmount.Sum(x => x.Value);
					
					var rounding = 0.0m;
					
					// For example, 123.45 floors to 123, so rounding is -0.45. For a negative
					// total, -2.3 floors to -3, so rounding is -0.7.
					if (RoundingMethod == Manager.Model.Enums.RoundingMethod.RoundDown)
					{
						rounding = Math.Floor(totalTax) - totalTax;
						totalTax = totalTax + rounding;
					}
					
					if (RoundingMethod == Manager.Model.Enums.RoundingMethod.Nearest)
					{
						// 123.45 becomes 123 (-0.45) and 123.5 becomes 124 (+0.5).
						rounding = Math.Round(totalTax, 0, MidpointRounding.AwayFromZero) - totalTax;
						totalTax = totalTax + rounding;
					}
					
					// Counts the cells before the amount column. It is used as the colspan of
					// every summary label.
					var columns = 1;
					
					if (useItem)
						columns += 1;
					
					if (first)
						columns += 1;
					
					if (first && !Payment && !Receipt)
						columns += 1;
					
					if (useDiscount)
						columns += 1;
					
					if (useTaxHeader)
						columns += 1;
					
					using (var row = this.Tr())
					{
						// If tax or rounding changed the figure, this row is a plain Subtotal and
						// a bold Total follows later. Otherwise this row is the bold Total.
						using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px; border-top: 1px solid #000", null, columns))
							this.Write(totalTax != total ? Strings.Subtotal : ("<b>" + Strings.Total + "</b>"));
						
						using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; border-top: 1px solid #000; white-space: nowrap", null, null))
							this.Write(totalTax != total ? total.ToCurrencyString(Currency ?? baseCode).Trim() : ("<b>" + prefix + totalTax.ToCurrencyString(Currency ?? baseCode) + suffix + "</b>"));
					}
					
					// One row per tax component with a nonzero sum. In inclusive mode the label
					// reads as an "Includes" line.
					foreach (var taxAmount in taxTotalAmount)
					{
						if (taxAmount.Value != 0)
						{
							using (var row = this.Tr())
							{
								using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
								{
									if (AmountsIncludeTax)
										this.Write(String.Format(Manager.Globalization.Strings.Includes_XXX, System.Net.WebUtility.HtmlEncode(taxAmount.Key)));
									else
										this.Write(System.Net.WebUtility.HtmlEncode(taxAmount.Key));
								}
								
								using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap", null, null))
									this.Write(taxAmount.Value.ToCurrencyString(Currency ?? baseCode));
							}
						}
					}
					
					// Shown only when the grand total differs from the subtotal. The rounding row
					// appears only if rounding is nonzero.
					if (totalTax != total)
					{
						if (rounding != 0)
						using (var row = this.Tr())
						{
							using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
								this.Write(Strings.Rounding);
							
							using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap", null, null))
								this.Write(prefix + rounding.ToCurrencyString(Currency ?? baseCode) + suffix);
						}
						
						using (var row = this.Tr())
						{
							using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
								this.Write("<b>" + Strings.Total + "</b>");
							
							using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; width: 100px; white-space: nowrap; font-weight: bold", null, null))
								this.Write(prefix + totalTax.ToCurrencyString(Currency ?? baseCode) + suffix);
						}
					}
					
					// For example, totalTax 1000 at 2% gives 20, rounded to the currency digits. A
					// rate outside (0, 100] leaves this at 0.
					var tdsAmount = 0m;
					
					if ((this.TaxDeductionAtSource != null) && (this.TaxDeductionAtSource.Value > 0) && (this.TaxDeductionAtSource <= 100))
					{
						tdsAmount = ((totalTax / 100) * this.TaxDeductionAtSource.Value);
						
						tdsAmount = Math.Round(tdsAmount, decimalDigitsC, MidpointRounding.AwayFromZero);
						
						if (tdsAmount != 0)
						{
							using (var row = this.Tr())
							{
								using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
									this.Write(Strings.WithholdingTax + " " + this.TaxDeductionAtSource.Value.ToNumberString() + "%");
								
								using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; width: 100px; white-space: nowrap", null, null))
									this.Write(prefix + tdsAmount.ToCurrencyString(Currency ?? baseCode) + suffix);
							}
						}
					}
					
					// The late fee is shown as entered, without rounding.
					if (LateFeeCharges != 0)
					using (var row = this.Tr())
					{
						using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
							this.Write(Strings.LatePaymentFees);
						
						using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap", null, null))
							this.Write(prefix + LateFeeCharges.ToCurrencyString(Currency ?? baseCode) + suffix);
					}
					
					// Amount credited/paid = totalTax - AmountDue + late fees - withholding. For
					// example, 1000 - 600 + 0 - 0 = 400, or with 20 withheld and AmountDue 580,
					// 1000 - 580 - 20 = 400. A zero result skips that row, but the balance due row
					// still appears.
					if ((AmountDue != null) && (totalTax != AmountDue.Value))
					{
						var amountDue = totalTax - AmountDue.Value + LateFeeCharges - tdsAmount;
						
						if (amountDue != 0)
						{
							using (var row = this.Tr())
							{
								using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
								{
									if (PurchaseInvoice)
										this.Write(Strings.Amount_paid);
									else
										this.Write(Strings.Amount_credited);
								}
								
								using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap", null, null))
									this.Write(prefix + amountDue.ToCurrencyString(Currency ?? baseCode) + suffix);
							}
						}
						
						// The final row shows AmountDue itself as the balance, with the dated
						// label when one applies.
						using (var row = this.Tr())
						{
							using (var td = this.Td(null, null, "padding: 5px; text-align: right; padding-right: 10px", null, columns))
								this.Write("<b>" + balanceDue + "</b>");
							
							using (var td = this.Td(null, null, "padding: 5px 10px; text-align: right; border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px; white-space: nowrap", null, null))
								this.Write("<b>" + prefix + AmountDue.Value.ToCurrencyString(Currency ?? baseCode) + suffix + "</b>");
						}
					}
				}
			}
		}
	}
}
