/*
 * Renders the editable line-item grid of a transaction form as an HTML table whose cells carry
 * Knockout data-bind expressions for a client-side view model. GridRendered takes the request,
 * response, application and file of an existing HtmlResource, so Render writes into that
 * resource's output. Render first gathers server data for the file: the base currency code, the
 * tax codes, whether tracking codes, sales items or purchase items exist, and which
 * chart-of-accounts entries the caller's flags allow. It then writes a header row, one template
 * row repeated for each line of the view-model collection named by propertyName, an optional
 * totals row, and an add-line button group. The header, template and totals rows add cells under
 * the same conditions and in the same order, so a change to one must be mirrored in the others or
 * the columns stop lining up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.Helpers.Forms
{
	using Extensions;
	using HttpFramework;
	using HttpHandlers;
	using HttpHandlers.Special;
	using Manager.Model;
	using Manager.Query;

	/// <summary>
	/// Writes markup through the inherited HtmlResource helpers such as Table, Tr, Td and
	/// InputText; each element helper sits in a using block, so the element ends when its block
	/// ends and nesting follows the block structure.
	/// </summary>
	sealed class GridRendered
		: HtmlResource
	{
		public sealed class Account
		{
			public Guid Key;
			public ChartOfAccountsCategory Category;
			public string Name;
		}

		/// <summary>
		/// Copies the four context members from the given resource instead of keeping a reference
		/// to it, so later writes go to the same Response and lookups use the same Application and
		/// FileID; htmlResource must not be null.
		/// </summary>
		public GridRendered(HtmlResource htmlResource)
		{
			this.Request = htmlResource.Request;
			this.Response = htmlResource.Response;
			this.Application = htmlResource.Application;
			this.FileID = htmlResource.FileID;
		}

		/// <summary>
		/// Builds a self-invoking JavaScript expression that evaluates currencyExpression on the
		/// client and, if that throws (for example because an object along its path is null),
		/// returns the base currency code as a quoted string. With expression "$root.a.b" and code
		/// "X" the result is function() { try { return $root.a.b; } catch(error) { return 'X'; }
		/// }(). Both arguments are inserted as given, so the caller must pass valid script.
		/// </summary>
		string getFunction(string currencyExpression, string baseCurrencySymbol)
		{
			return "function() { try { return " + currencyExpression + "; } catch(error) { return '" + baseCurrencySymbol + "'; } }()";
		}

		/// <summary>
		/// Writes the whole grid for the collection named by propertyName, and the view model must
		/// expose that collection together with Add, Add5, Add10, Add20 and Remove functions
		/// carrying the same suffix. Each bool either adds a column or lets one control account
		/// into the account dropdown. The flags for tax liability, cash at bank, cash on hand,
		/// receivables, payables, retained earnings and the amount column default to true, and the
		/// others default to false. fileId must have a value, because .Value is read on it
		/// throughout.
		/// </summary>
		public void Render(
			string propertyName = null,
			Guid? fileId = null,
			bool descriptionColumn = false,
			bool debitsCreditsColumns = false,
			bool unitPriceColumn = false,
			bool salesInvoiceItemColumn = false,
			bool taxLiabilityAccount = true,
			bool cashAtBankAccount = true,
			bool cashOnHandAccount = true,
			bool accountsReceivableAccount = true,
			bool accountsPayableAccount = true,
			bool retainedEarningsAccount = true,
			bool expenseAccountsFirst = false,
			bool amountColumn = true,
			bool purchaseInvoiceItemsColumn = false,
			bool discountColumn = false,
			bool inventoryOnHandAccount = false,
			bool openingBalanceEquity = false,
			bool salesOfInventoryItems = false,
			bool accountColumn = false,
			bool qtyColumn = false,
			bool fixedAssets = false,
			bool capitalAccounts = false,
			bool workInProgressIncome = false,
			bool workInProgressBilled = false,
			bool gainLossOnDisposal = false,
			bool multiline = false,
			string descriptionPlaceholder = null,
			bool hideDescriptionOnSingleLineItem = false,
			bool employeeClearingAccount = false,
			bool payrollLiabilities = false,
			bool expenseClaims = false,
			bool billableExpenses = false,
			bool billableExpensesWithoutSubaccount = false,
			string currencyExpression = null,
			bool intangibleAssets = false,
			bool withholdingTax = false)
		{
			// A null base currency turns off every currency addon and leaves the currency
			// attribute on account options empty; fileId.Value throws InvalidOperationException
			// when fileId is null.
			var baseCurrencyID = Manager.Query.BaseCurrency.GetBaseCurrency(this.Objects, fileId.Value);
			// Maps each master currency key to its code; a lookup with a key missing from this map
			// throws KeyNotFoundException.
			var currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);
			string baseCurrencySymbol = null;
			if (baseCurrencyID.HasValue)
				baseCurrencySymbol = currencies[baseCurrencyID.Value];

			// Tax codes are read through this.FileID, copied in the constructor, and not through
			// the fileId argument; an empty result removes the tax column from the header,
			// template and totals rows alike.
			var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(this.Objects, this.FileID.Value);

			// The tracking-code column appears only if the file holds at least one TrackingCode.
			var hasTrackingCode = this.Objects.Get(fileId.Value).OfType<TrackingCode>().Any();

			// A requested sales item column is switched off when the file has no sales invoice
			// items; later code reads the corrected flag, so the header, template and totals rows
			// stay consistent.
			if (salesInvoiceItemColumn)
				if (!this.Objects.Get(fileId.Value).OfType<SalesInvoiceItem>().Any())
					salesInvoiceItemColumn = false;

			// Same correction for purchase invoice items.
			if (purchaseInvoiceItemsColumn)
				if (!this.Objects.Get(fileId.Value).OfType<PurchaseInvoiceItem>().Any())
					purchaseInvoiceItemsColumn = false;

			// Collects the accounts offered in the dropdown. Suspense is always skipped, and the
			// empty option with the Suspense placeholder stands for it instead. The else-if chain
			// stops at the first match, so a general-ledger account is always admitted and never
			// reaches the control-account tests. Each control account is admitted only when its
			// flag is set, and some flags admit two keys: accountsReceivableAccount admits
			// AccountsReceivable and CustomerCredits, accountsPayableAccount admits
			// AccountsPayable and SupplierCredits, and fixedAssets admits FixedAssets and
			// FixedAssetsLossOnDisposal.
			var validAccountKeys = new List<Accounts.Account>();
			foreach (var x in Accounts.GetAccounts(this))
			{
				if (x.Key == ChartOfAccounts.Suspense)
					continue;

				if (x.IsGeneralLedgerAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.ExpenseClaims && expenseClaims)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.CashAtBank && cashAtBankAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.CashOnHand && cashOnHandAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.AccountsReceivable && accountsReceivableAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.CustomerCredits && accountsReceivableAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.BillableExpensesAssetAccount && (billableExpenses || billableExpensesWithoutSubaccount))
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.InventoryOnHand && inventoryOnHandAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.InventorySales && salesOfInventoryItems)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.AccountsPayable && accountsPayableAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.SupplierCredits && accountsPayableAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.RetainedEarnings && retainedEarningsAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.TaxLiability && taxLiabilityAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.FixedAssets && fixedAssets)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.FixedAssetsLossOnDisposal && fixedAssets)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.IntangibleAssets && intangibleAssets)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.BillableTimeInvoiced && workInProgressIncome)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.CapitalAccounts && capitalAccounts)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.EmployeeClearingAccount && employeeClearingAccount)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.PayrollLiabilities && payrollLiabilities)
					validAccountKeys.Add(x);
				else if (x.Key == ChartOfAccounts.WithholdingTax && withholdingTax)
					validAccountKeys.Add(x);
			}
			// Set of admitted keys; below it decides which sub-selector cells and foreign-currency
			// cells are written at all.
			var accountKeys = new HashSet<Guid>(validAccountKeys.Select(x => x.Key));

			// Client-side test that the current line's account is InventorySales or
			// InventoryOnHand; in the conditional Qty cell it switches between an editable box and
			// a disabled one.
			var v = "(Account() != null && (Account().id == '" + ChartOfAccounts.InventorySales.ToString() + "' || Account().id == '" + ChartOfAccounts.InventoryOnHand.ToString() + "'))";
			// Client-side test that any line in $root.Lines() uses an inventory account; when
			// qtyColumn is false it shows or hides the whole Qty column. Example: with two lines,
			// one on InventoryOnHand, it returns true and the column appears, and the other line
			// shows the disabled box chosen by v.
			var showQtyCondition = "(function() { for (i = 0; i < $root.Lines().length; i++) { var line = $root.Lines()[i]; if (line.Account() != null && (line.Account().id == '" + ChartOfAccounts.InventoryOnHand.ToString() + "' || line.Account().id == '" + ChartOfAccounts.InventorySales.ToString() + "')) return true; }; return false; }())";

			// The header row, the template row and the totals row all live in this single table.
			using (var table = this.Table(style: "margin-left: -20px"))
			{
				using (this.THead())
				using (var tr = this.Tr())
				{
					// Empty header cell above the drag-handle column of the template row.
					using (this.Th())
					{
					}
					if (salesInvoiceItemColumn)
					{
						using (this.Th(style: "text-align: left; min-width: 150px"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Item);
					}
					if (purchaseInvoiceItemsColumn)
					{
						using (this.Th(style: "text-align: left; min-width: 150px"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Item);
					}
					if (accountColumn)
					{
						// The account header spans three columns: the account select, plus the two
						// columns that a sub-selector (bank account, invoice, customer and the
						// like) takes when one is visible.
						using (this.Th(colspan: 3, style: "text-align: left; min-width: 300px"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Account);
					}
					if (descriptionColumn)
					{
						// With hideDescriptionOnSingleLineItem the header shows only while Lines()
						// has more than one entry; the template and totals cells use the same kind
						// of test, so the column hides as a whole.
						using (this.Th(dataBindValue: hideDescriptionOnSingleLineItem ? "visible: (Lines().length > 1)" : null, style: "text-align: left"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Description);
					}
					if (qtyColumn)
					{
						using (this.Th(style: "text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Qty);
					}
					if (unitPriceColumn)
					{
						using (this.Th(style: "text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Unit_price);
					}
					// Without an explicit Qty column, a conditional one is still written, and the
					// client shows it only while some line uses an inventory account.
					if (!qtyColumn)
					{
						using (this.Th(style: "text-align: center", dataBindValue: "visible: " + showQtyCondition))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Qty);
					}
					if (discountColumn)
					{
						using (this.Th(style: "text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Discount);
					}
					if (amountColumn)
					{
						using (this.Th(style: "text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Amount);
					}
					if (debitsCreditsColumns)
					{
						using (this.Th(style: "text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Debit);

						using (this.Th(style: "text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Credit);
					}
					// The tax column needs a money column (amount or debit/credit) and at least
					// one tax code.
					if ((debitsCreditsColumns || amountColumn) && taxCodes.Any())
					{
						using (this.Th(style: "min-width: 100px; text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.Tax);
					}
					if (hasTrackingCode)
					{
						using (this.Th(style: "min-width: 100px; text-align: center"))
							using (var lbl = this.Label())
								this.Write(Manager.Globalization.Strings.TrackingCode);
					}
				}

				// The tbody is bound with a sortable binding to the collection named by
				// propertyName; the single row written inside is the per-line template, and cells
				// with the sortableHandle class are the drag grips.
				using (this.TBody("sortable: { data: " + propertyName + ", options: { handle: '.sortableHandle', cursor: 'move' } }"))
				using (var tr = this.Tr())
				{
					// The grip image is transparent when there is one line and drawn at 0.25
					// opacity when there are more, because reordering needs at least two lines.
					using (this.Td(@class: "sortableHandle", style: "cursor: move"))
						this.Img("resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root." + propertyName + "().length > 1) ? '0.25' : '0' }");

					if (salesInvoiceItemColumn)
					{
						// Hidden input bound to the line's Item; its autocomplete attribute holds
						// the URL the client uses to search this file's sales invoice items.
						using (this.Td(style: "vertical-align: top; min-width: 150px"))
							this.InputHidden(dataBindValue: "select2data: Item", attributes: new[] {
								Tuple.Create("width", "100%"),
								Tuple.Create("autocomplete", new SalesInvoiceItemAutocomplete { FileID = fileId.Value }.ToUrl()),
							});
					}

					if (purchaseInvoiceItemsColumn)
					{
						using (this.Td(style: "vertical-align: top; min-width: 150px"))
							this.InputHidden(dataBindValue: "select2data: Item", attributes: new[] {
								Tuple.Create("width", "100%"),
								Tuple.Create("placeholder", Manager.Globalization.Strings.Item),
								Tuple.Create("autocomplete", new PurchaseInvoiceItemAutocomplete { FileID = fileId.Value }.ToUrl()),
							});
					}

					if (accountColumn)
					{
						// Accounts that have a second selector beside the account select. While a
						// line uses one of them, the account cell shrinks to colspan 1 so that a
						// two-column sub-selector fits into the three columns the header reserves;
						// otherwise the cell spans all 3. BillableExpensesAssetAccount is added
						// only with billableExpenses, matching the condition on its Customer cell
						// below.
						var accountsSupportingContraAccounts = new List<Guid> {
							ChartOfAccounts.CashAtBank,
							ChartOfAccounts.CashOnHand,
							ChartOfAccounts.AccountsPayable,
							ChartOfAccounts.AccountsReceivable,
							ChartOfAccounts.InventorySales,
							ChartOfAccounts.InventoryOnHand,
							ChartOfAccounts.CustomerCredits,
							ChartOfAccounts.SupplierCredits,
							ChartOfAccounts.FixedAssets,
							ChartOfAccounts.CapitalAccounts,
							ChartOfAccounts.EmployeeClearingAccount,
							ChartOfAccounts.ExpenseClaims,
							ChartOfAccounts.IntangibleAssets,
						};
						if (billableExpenses)
							accountsSupportingContraAccounts.Add(ChartOfAccounts.BillableExpensesAssetAccount);

						// Joins the keys into one client expression; for keys A and B it yields
						// (Account().id == 'A' || Account().id == 'B').
						var condition = "(" +  string.Join(" || ", accountsSupportingContraAccounts.Select(x => "Account().id == '" + x.ToString() + "'").ToArray()) + ")";
						var colspan = string.Format("Account() != null && {0} ? '1' : '3'", condition);

						using (this.Td(style: "vertical-align: top", dataBindValue: "attr: { colspan: " + colspan + " }"))
						using (var sel = this.Select(dataBindValue: "select2data: Account", attributes: new[] {
								Tuple.Create("placeholder", Manager.Globalization.Strings.Suspense),
								Tuple.Create("width", "100%"),
							}))
						{
							// The leading empty option lets the select show its Suspense
							// placeholder while no account is chosen.
							this.Option();
							// Categories are ordered by enum value, or with Expense first when
							// expenseAccountsFirst is set: OrderByDescending on a bool puts true
							// before false, and ThenBy keeps enum order for the rest. ToArray
							// fixes the ordering once before the loop.
							var accountsByCategory = validAccountKeys
								.GroupBy(x => x.Category);

							if (expenseAccountsFirst)
								accountsByCategory = accountsByCategory.OrderByDescending(x => x.Key == ChartOfAccountsCategory.Expense)
								.ThenBy(x => (int)x.Key);
							else
								accountsByCategory = accountsByCategory.OrderBy(x => (int)x.Key);

							accountsByCategory = accountsByCategory.ToArray();

							foreach (var grp in accountsByCategory)
							{
								// Within a category, accounts with a Code sort ascending by it and
								// accounts without one come last, because null becomes
								// int.MaxValue; ties are ordered by Name. Example: codes 200,
								// null, 100 give 100, 200, then the uncoded account.
								var accounts = grp.OrderBy(x => x.Code ?? int.MaxValue)
									.ThenBy(x => x.Name)
									.ToArray();
								if (accounts.Any())
								{
									using (this.OptGroup(label: grp.Key.ToDisplayString()))
									{
										// Each option carries the account's default tax code and
										// its currency code as attributes for client script; an
										// account without its own currency gets the base currency
										// code, and with no base currency the attribute is empty.
										foreach (var add in accounts)
											this.Option(value: add.Key.ToString(), name: add.NameWithCode, attributes: new[] {
												Tuple.Create("TaxCode", add.TaxCode.HasValue ? add.TaxCode.Value.ToString() : ""),
												Tuple.Create("currency", baseCurrencyID.HasValue ? currencies[add.Currency ?? baseCurrencyID.Value] : ""),
											});
									}
								}
							}
						}

						// Each sub-selector cell is written only when its account is admitted,
						// spans two columns and is visible only while the line's account equals
						// that key. Because the keys differ, only one account's cells show per
						// line, and together with the colspan-1 account cell they fill the three
						// header columns.
						if (accountKeys.Contains(ChartOfAccounts.CashAtBank))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.CashAtBank + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: BankAccount", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.Bank_account),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new BankAccountAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.CashOnHand))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.CashOnHand + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: CashAccount", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.CashAccount),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new CashAccountAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.AccountsReceivable))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.AccountsReceivable + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: SalesInvoice", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.SalesInvoice),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new SalesInvoiceAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.AccountsPayable))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.AccountsPayable + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: PurchaseInvoice", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.PurchaseInvoice),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new PurchaseInvoiceAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						// Requires billableExpenses itself, so billableExpensesWithoutSubaccount
						// admits the account without a Customer selector and without shrinking the
						// account cell.
						if (accountKeys.Contains(ChartOfAccounts.BillableExpensesAssetAccount) && billableExpenses)
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.BillableExpensesAssetAccount + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: Customer", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.Customer),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new CustomerAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						// CustomerCredits and BillableExpensesAssetAccount both bind the line's
						// Customer property; only one of the two cells is visible at a time.
						if (accountKeys.Contains(ChartOfAccounts.CustomerCredits))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.CustomerCredits + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: Customer", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.Customer),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new CustomerAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.SupplierCredits))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.SupplierCredits + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: Supplier", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.Supplier),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new SupplierAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.FixedAssets))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.FixedAssets + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: FixedAsset", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.FixedAsset),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new FixedAssetAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.IntangibleAssets))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.IntangibleAssets + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: IntangibleAsset", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.IntangibleAsset),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new IntangibleAssetAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.EmployeeClearingAccount))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.EmployeeClearingAccount + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: Employee", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.Employee),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new EmployeeClearingAccountAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.ExpenseClaims))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.ExpenseClaims + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: ExpenseClaimPayer", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.Payer),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new ExpenseClaimPayerAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						// Capital accounts use two single-column cells instead of one double cell,
						// member first and then the member's sub-account, which together fill the
						// same two columns.
						if (accountKeys.Contains(ChartOfAccounts.CapitalAccounts))
						{
							using (this.Td(dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.CapitalAccounts + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: Member", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.CapitalAccount),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new MemberAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
							using (this.Td(dataBindValue: "visible: (Account() != null && Account().id == '" + ChartOfAccounts.CapitalAccounts + "')", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: MemberAccount", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.SubAccount),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new MemberAccountAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						// Both inventory accounts bind InventoryItem, but each searches through
						// its own autocomplete endpoint, one for on-hand items and one for items
						// sold.
						if (accountKeys.Contains(ChartOfAccounts.InventoryOnHand))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && (Account().id == '" + ChartOfAccounts.InventoryOnHand + "'))", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: InventoryItem", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.InventoryItem),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new InventoryOnHandItemAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
						if (accountKeys.Contains(ChartOfAccounts.InventorySales))
						{
							using (this.Td(colspan: 2, dataBindValue: "visible: (Account() != null && (Account().id == '" + ChartOfAccounts.InventorySales + "'))", style: "vertical-align: top"))
								this.InputHidden(dataBindValue: "select2data: InventoryItem", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.InventoryItem),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new SalesOfInventoryItemsItemAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
						}
					}

					if (descriptionColumn)
					{
						// descriptionPlaceholder names a property on the parent view model
						// ($parent) whose value becomes the placeholder; a null or blank name adds
						// no attr binding.
						using (this.Td(dataBindValue: hideDescriptionOnSingleLineItem ? "visible: ($parent.Lines().length > 1)" : null, style: "vertical-align: top"))
						{
							if (multiline)
							{
								// The multiline variant is a textarea whose autosize binding grows
								// it with its text.
								this.Textarea(@class: "form-control input-sm autosize", style: "height: 20px; width: 300px; margin-bottom: 0px; resize:none", dataBindValue: "value: Description, autosize: Description" + (!string.IsNullOrWhiteSpace(descriptionPlaceholder) ? " , attr: { placeholder: $parent." + descriptionPlaceholder + " }" : ""));
							}
							else
							{
								this.InputText(
									@class: "form-control input-sm",
									style: "width: 300px; margin-bottom: 0px",
									dataBindValue: "value: Description" + (!string.IsNullOrWhiteSpace(descriptionPlaceholder) ? " , attr: { placeholder: $parent." + descriptionPlaceholder + " }" : "")
								);
							}

						}
					}

					if (qtyColumn)
					{
						// Placeholder 1 shows the default quantity; valueUpdate afterkeydown
						// pushes every keystroke into Qty, so the totals refresh while the user
						// types.
						using (this.Td(style: "vertical-align: top"))
						this.InputText(@class: "regular form-control input-sm", style: "width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", placeholder: "1", dataBindValue: "value: Qty, valueUpdate:'afterkeydown'");
					}

					if (unitPriceColumn)
					{
						// The unit price box edits the line's Amount; while this column is
						// present, the Amount column shows the computed FormattedLineTotal
						// read-only instead.
						using (this.Td(style: "vertical-align: top"))
						this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: Amount, valueUpdate:'afterkeydown'");
					}

					// Inside the conditional Qty column, a line on an inventory account gets an
					// editable Qty box and any other line gets a disabled box.
					if (!qtyColumn)
					{
						using (this.Td(style: "vertical-align: top", dataBindValue: "visible: " + showQtyCondition))
						{
							this.InputText(@class: "regular form-control input-sm", style: "width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", placeholder: "1", dataBindValue: "value: Qty, valueUpdate:'afterkeydown', visible: " + v);
							this.InputText(@class: "regular form-control input-sm", style: "width: 80px; margin-bottom: 0px", disabled: true, dataBindValue: "visible: !" + v);
						}
					}

					if (discountColumn)
					{
						using (this.Td(style: "vertical-align: top"))
							using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
						{
							// The discount is entered as a number with a % addon, and placeholder
							// 0 shows the default.
							this.InputText(@class: "regular form-control input-sm", style: "width: 50px; text-align: center; margin-bottom: 0px; line-height: 14px", placeholder: "0", dataBindValue: "value: Discount, valueUpdate:'afterkeydown'");
							using (this.Span(@class: "input-group-addon", style: "vertical-align: top; padding-left: 5px; padding-right: 5px"))
								this.Write("%");
						}
					}
					if (amountColumn)
					{
						using (this.Td(style: "vertical-align: top"))
						{
							// With a base currency, the amount sits in an input group whose addon
							// shows the code computed by getFunction from $root plus
							// currencyExpression, falling back to the base code when that
							// expression throws.
							if (baseCurrencyID.HasValue)
							{
								using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
								{
									if (unitPriceColumn)
										this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", disabled: true, dataBindValue: "value: FormattedLineTotal");
									else
										this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: Amount, valueUpdate:'afterkeydown'");

									using (this.Span(@class: "input-group-addon input-sm", style: "vertical-align: top; line-height: 14px; color: #999; text-shadow: 1px 1px 0px #fff", dataBindValue: "text: " + this.getFunction("$root." + currencyExpression, baseCurrencySymbol)))
									{
									}
								}
							}
							else
							{
								if (unitPriceColumn)
									this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", disabled: true, dataBindValue: "value: FormattedLineTotal");
								else
									this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: Amount, valueUpdate:'afterkeydown'");
							}
						}
					}
					// Only the Credit cell carries the currency addon, so each line shows one
					// currency code for both columns.
					if (debitsCreditsColumns)
					{
						using (this.Td(style: "vertical-align: top"))
							this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: Debit, valueUpdate:'afterkeydown'");
						using (this.Td(style: "vertical-align: top"))
						{
							if (baseCurrencyID.HasValue)
							{
								using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
								{
									this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: Credit, valueUpdate:'afterkeydown'");
									using (this.Span(@class: "input-group-addon input-sm", style: "vertical-align: top; line-height: 14px; color: #999; text-shadow: 1px 1px 0px #fff", dataBindValue: "text: " + this.getFunction("$root." + currencyExpression, baseCurrencySymbol)))
									{
									}
								}
							}
							else
								this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: Credit, valueUpdate:'afterkeydown'");
						}
					}
					// Two blocks whose visibility conditions are exact negations, so each line
					// shows exactly one of them: a tax select for ordinary accounts, or a disabled
					// box for cash, receivable, payable, credit, retained earnings, tax liability,
					// payroll, clearing, expense claim and capital accounts.
					if ((debitsCreditsColumns || amountColumn) && taxCodes.Any())
					{
						using (this.Td(style: "vertical-align: top"))
						{
							using (var div = this.Div(dataBindValue: "visible: Account() == null || (Account().id != '" + ChartOfAccounts.CashAtBank + "' && Account().id != '" + ChartOfAccounts.CashOnHand
								+ "' && Account().id != '" + ChartOfAccounts.AccountsReceivable + "' && Account().id != '" + ChartOfAccounts.AccountsPayable + "' && Account().id != '" + ChartOfAccounts.CustomerCredits
								+ "' && Account().id != '" + ChartOfAccounts.SupplierCredits + "' && Account().id != '" + ChartOfAccounts.RetainedEarnings + "' && Account().id != '" + ChartOfAccounts.TaxLiability 
								+ "' && Account().id != '" + ChartOfAccounts.PayrollLiabilities 
								+ "' && Account().id != '" + ChartOfAccounts.EmployeeClearingAccount + "' && Account().id != '" + ChartOfAccounts.ExpenseClaims + "' && Account().id != '" + ChartOfAccounts.CapitalAccounts + "')"))
								using (var sel = this.Select(dataBindValue: "select2data: TaxCode", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.NoTax),
									Tuple.Create("width", "100%"),
								}))
								{
									// The empty option maps to the No tax placeholder, and the
									// codes are listed from the highest effective rate to the
									// lowest.
									this.Option();
									foreach (var rate in taxCodes.OrderByDescending(x => x.GetEffectiveRate()))
										this.Option(value: rate.Key.ToString(), name: rate.Name);
								}
							using (var div = this.Div(dataBindValue: "visible: Account() != null && (Account().id == '" + ChartOfAccounts.CashAtBank + "' || Account().id == '" + ChartOfAccounts.CashOnHand
								+ "' || Account().id == '" + ChartOfAccounts.AccountsReceivable  + "' || Account().id == '" + ChartOfAccounts.AccountsPayable + "' || Account().id == '" + ChartOfAccounts.CustomerCredits
								+ "' || Account().id == '" + ChartOfAccounts.SupplierCredits + "' || Account().id == '" + ChartOfAccounts.RetainedEarnings + "' || Account().id == '" + ChartOfAccounts.TaxLiability
								+ "' || Account().id == '" + ChartOfAccounts.PayrollLiabilities
								+ "' || Account().id == '" + ChartOfAccounts.EmployeeClearingAccount + "' || Account().id == '" + ChartOfAccounts.ExpenseClaims + "' || Account().id == '" + ChartOfAccounts.CapitalAccounts + "')"))
									this.InputText(@class: "regular form-control input-sm", style: "width: 150px; margin-bottom: 0px", disabled: true);
						}
					}
					// Same negated pair for tracking codes: receivables, payables, employee
					// clearing and payroll liabilities get a disabled box, and every other line
					// gets the tracking code selector.
					if (hasTrackingCode)
					{
						using (this.Td(style: "vertical-align: top"))
						{
							using (var div = this.Div(dataBindValue: "visible: Account() == null || (Account().id != '" + ChartOfAccounts.AccountsReceivable 
								+ "' && Account().id != '" + ChartOfAccounts.AccountsPayable + "' && Account().id != '" + ChartOfAccounts.EmployeeClearingAccount + "' && Account().id != '" + ChartOfAccounts.PayrollLiabilities + "')"))
								this.InputHidden(dataBindValue: "select2data: TrackingCode", attributes: new[] {
									Tuple.Create("placeholder", Manager.Globalization.Strings.TrackingCode),
									Tuple.Create("width", "100%"),
									Tuple.Create("autocomplete", new TrackingCodesAutocomplete { FileID = fileId.Value }.ToUrl()),
								});
							using (var div = this.Div(dataBindValue: "visible: Account() != null && (Account().id == '" + ChartOfAccounts.AccountsReceivable
								+ "' || Account().id == '" + ChartOfAccounts.AccountsPayable + "' || Account().id == '" + ChartOfAccounts.EmployeeClearingAccount + "' || Account().id == '" + ChartOfAccounts.PayrollLiabilities + "')"))
								this.InputText(@class: "regular form-control input-sm", style: "width: 150px; margin-bottom: 0px", disabled: true);
						}
					}

					// The remove link calls $root.Remove plus propertyName and is hidden while
					// only one line remains, so this control never removes the last line.
					using (this.Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
						using (var a = this.A("#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.Remove" + propertyName + ", visible: $root." + propertyName + "().length > 1"))
							this.Write("&times;");

					// Foreign-currency cells. For each admitted account with a selectable object,
					// an extra cell appears when the line uses that account, the object (bank
					// account, invoice, supplier and so on) is not null, and its currency differs
					// from the document currency. The cell binds ProposedAccountAmount and shows
					// the object's currency.
					if (baseCurrencyID.HasValue)
					{
						var texts = new Dictionary<Guid, string> {
							{ ChartOfAccounts.CashAtBank, "BankAccount" },
							{ ChartOfAccounts.CashOnHand, "CashAccount" },
							{ ChartOfAccounts.AccountsPayable, "PurchaseInvoice" },
							{ ChartOfAccounts.AccountsReceivable, "SalesInvoice" },
							{ ChartOfAccounts.SupplierCredits, "Supplier" },
							{ ChartOfAccounts.CustomerCredits, "Customer" },
							{ ChartOfAccounts.EmployeeClearingAccount, "Employee" },
						};
						// The keys are copied to an array first, because removing from a
						// Dictionary while enumerating its Keys throws. Example: if
						// AccountsPayable is not in accountKeys, its PurchaseInvoice entry is
						// removed and no cell is written for it.
						foreach (var x in texts.Keys.ToArray())
						{
							if (!accountKeys.Contains(x))
								texts.Remove(x);
						}

						foreach (KeyValuePair<Guid, string> y in texts)
						{
							using (this.Td(style: "vertical-align: top; padding-left: 10px", colspan: 2, dataBindValue: "visible: (Account() != null && Account().id == '" + y.Key + "' && " + y.Value 
								+ "() != null && " + y.Value + "().currency != " + getFunction("$root." + currencyExpression, baseCurrencySymbol) + ")"))
							using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
							{
								this.InputText(@class: "regular form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; line-height: 14px", dataBindValue: "value: ProposedAccountAmount");
								using (this.Span(@class: "input-group-addon input-sm", style: "vertical-align: top; line-height: 14px; color: #999; text-shadow: 1px 1px 0px #fff; width: 40px", dataBindValue: "text: (" + y.Value + "() != null ? " + y.Value + "().currency : null)"))
								{

								}
							}
						}
					}
				}

				// The totals row sits outside the sortable tbody, so it is written once rather
				// than per line; it repeats the header's conditional empty cells in the same order
				// so the totals fall under their columns.
				if (amountColumn || debitsCreditsColumns)
				{
					using (this.Tr())
					{
						using (this.Td())
						{
						}
						if (salesInvoiceItemColumn)
						{
							using (this.Td())
							{
							}
						}
						if (purchaseInvoiceItemsColumn)
						{
							using (this.Td())
							{
							}
						}
						if (accountColumn)
						{
							using (this.Td(colspan: 3))
							{
							}
						}
						if (descriptionColumn)
						{
							using (this.Td(dataBindValue: hideDescriptionOnSingleLineItem ? "visible: (Lines().length > 1)" : null))
							{
							}
						}
						if (qtyColumn)
						{
							using (this.Td())
							{
							}
						}
						if (unitPriceColumn)
						{
							using (this.Td())
							{
							}
						}
						if (!qtyColumn)
						{
							using (this.Td(dataBindValue: "visible: " + showQtyCondition))
							{
							}
						}

						// Client expressions that sum a per-line numeric accessor over
						// $root.Lines() and format the total with Globalize, using the decimal
						// count that getDecimals returns. Example: lines of 10.5 and 2.25 sum to
						// 12.75, and if getDecimals returns 2 the format is n2.
						var totalValue = "value: function() { var total = 0; for (i = 0; i < $root.Lines().length; i++) { total += $root.Lines()[i].AmountAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";
						var totalLineTotal = "value: function() { var total = 0; for (i = 0; i < $root.Lines().length; i++) { total += $root.Lines()[i].LineTotal(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";
						var totalDebit = "value: function() { var total = 0; for (i = 0; i < $root.Lines().length; i++) { total += $root.Lines()[i].DebitAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";
						var totalCredit = "value: function() { var total = 0; for (i = 0; i < $root.Lines().length; i++) { total += $root.Lines()[i].CreditAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";
						// Variance is the debit total minus the credit total, shown as red text;
						// for example, debits 100 and credits 90 show 10.
						var totalVariance = "text: function() { var total = 0; for (i = 0; i < $root.Lines().length; i++) { total += $root.Lines()[i].DebitAsNumber(); total -= $root.Lines()[i].CreditAsNumber(); } return Globalize.format(total, 'n'+total.getDecimals()); }()";

						if (discountColumn)
						{
							using (this.Td())
							{
							}
						}
						// With a unit price column, the total sums each line's LineTotal rather
						// than the entered Amount. Here the currency expression is passed without
						// the $root prefix used in the template row.
						if (unitPriceColumn)
						{
							using (this.Td())
							if (baseCurrencyID.HasValue)
							{
								using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
								{
									this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalLineTotal);
									using (this.Span(@class: "input-group-addon input-sm", style: "color: #999; text-shadow: 1px 1px 0px #fff", dataBindValue: "text: " + this.getFunction(currencyExpression, baseCurrencySymbol)))
									{
									}
								}
							}
							else
							{
								this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalLineTotal);
							}
						}
						else if (amountColumn)
						{
							using (this.Td())
							{
								if (baseCurrencyID.HasValue)
								{
									using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
									{
										this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalValue);
										using (this.Span(@class: "input-group-addon input-sm", style: "color: #999; text-shadow: 1px 1px 0px #fff", dataBindValue: "text: " + this.getFunction(currencyExpression, baseCurrencySymbol)))
										{
										}
									}
								}
								else
									this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalValue);
							}
						}
						if (debitsCreditsColumns)
						{
							using (this.Td())
								this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalDebit);
							using (this.Td())
							{
								if (baseCurrencyID.HasValue)
								{
									using (var div = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
									{
										this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalCredit);
										using (this.Span(@class: "input-group-addon input-sm", style: "color: #999; text-shadow: 1px 1px 0px #fff", dataBindValue: "text: " + this.getFunction(currencyExpression, baseCurrencySymbol)))
										{
										}
									}
								}
								else
									this.InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right; margin-bottom: 0px; font-weight: bold", disabled: true, dataBindValue: totalCredit);
							}
							// The variance sits in the cell right after the Credit total.
							using (this.Td())
							using (this.Span(style: "margin-left: 5px; color: red; font-weight: bold; font-size: 12px", dataBindValue: totalVariance))
							{
							}
						}
						if ((debitsCreditsColumns || amountColumn) && taxCodes.Any())
						{
							using (this.Td())
							{
							}
						}
						if (hasTrackingCode)
						{
							using (this.Td())
							{
							}
						}
					}
				}
			}

			// When a totals row exists, the button group is pulled up by 50px; without one, it
			// sits 5px below the table.
			var topMargin = "5px";
			if (amountColumn || debitsCreditsColumns)
				topMargin = "-50px";

			using (var div = this.Div(@class: "btn-group", style: "margin-top: " + topMargin + "; margin-left: 3px"))
			{
				// The main button and the first menu item both call Add plus propertyName, and the
				// menu adds Add5, Add10 and Add20 variants for the same collection.
				using (this.Button(@class: "btn btn-default btn-xs", dataBindValue: "click: Add" + propertyName))
					this.Write(Manager.Globalization.Strings.AddLine);

				// The caret toggle is written as raw HTML; its data-toggle="dropdown" attribute
				// lets Bootstrap's dropdown script open the ul.dropdown-menu that follows it.
				this.Write("<button class=\"btn btn-default btn-xs dropdown-toggle\" data-toggle=\"dropdown\" style=\"min-width: 0px\"><span class=\"caret\"></span></button>");
				using (this.Ul(@class: "dropdown-menu"))
				{
					using (var li = this.Li())
					using (var a = this.A("#", dataBindValue: "click: Add" + propertyName))
						this.Write(Manager.Globalization.Strings.AddLine);

					using (var li = this.Li())
					using (var a = this.A("#", dataBindValue: "click: Add5" + propertyName))
						this.Write(Manager.Globalization.Strings.AddLine + " (5&times;)");

					using (var li = this.Li())
					using (var a = this.A("#", dataBindValue: "click: Add10" + propertyName))
						this.Write(Manager.Globalization.Strings.AddLine + " (10&times;)");

					using (var li = this.Li())
					using (var a = this.A("#", dataBindValue: "click: Add20" + propertyName))
						this.Write(Manager.Globalization.Strings.AddLine + " (20&times;)");
				}
			}

			// Two line breaks leave space between the grid and the content that follows.
			this.Br();
			this.Br();
		}
	}
}
