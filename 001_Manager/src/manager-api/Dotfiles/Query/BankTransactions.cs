/*
 * Builds a flat list of signed cash and bank movements for one entity, with one row per receipt,
 * payment, transfer leg and opening balance. GetCashBankTransactions first builds name lookups and
 * a map of every bank and cash account, then walks each document type in turn. GetCategories turns
 * a receipt's or payment's lines into a readable category string from those lookups.
 * Opening-balance rows are added after all document rows, and the start-date zeroing runs last, so
 * it can see every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;


namespace Manager.Query
{
public static class BankTransactions
{
/// <summary>
/// One row of the result. The sign of Amount gives the direction: positive means money into the
/// account and negative means money out of it.
/// </summary>
public sealed class Item
{
	public Guid Transaction;
	public ItemType Type;
	public Guid Account;
	public string AccountName;
	public DateTime Date;
	public Guid? Currency;
	public decimal Amount;
	public string Contact;
	public string Description;
	public string Reference;
	public string Category;
	public BankClearStatus Status;
	/// <summary>
	/// When the document has no clear date, this holds the document date instead, so the start-date
	/// checks always have a date to compare.
	/// </summary>
	public DateTime ClearDate;
}

public enum ItemType
{
	StartingBalance,
	Receipt,
	Payment,
	Transfer
}

/// <summary>
/// Returns an array that is empty when the entity has no bank or cash accounts, because every
/// document is first filtered against that account map.
/// </summary>
public static Item[] GetCashBankTransactions (this ApplicationData objects, Guid entityId)
{
	var transactions = new List<Item> ();

	// When this is null, every account's Currency stays null, so transfer legs always compare as
	// the same currency.
	var baseCurrency = BaseCurrency.GetBaseCurrency (objects, entityId);

	var bankCashAccounts = new Dictionary<Guid, Account> ();
		
	var generalLedgerAccounts = GeneralLedgerAccounts.GetAllGeneralLedgerAccounts (objects, entityId).ToDictionary (x => x.Key, x => x.Name);
	var customers = objects.Get (entityId).OfType<Customer> ().ToDictionary (x => x.Key, x => x.Name);
	var suppliers = objects.Get (entityId).OfType<Supplier> ().ToDictionary (x => x.Key, x => x.Name);
	// Invoices whose party is not in the lookup are left out, so their lines show only the account
	// name. Sales labels always get " #" plus the reference, while purchase labels add it only
	// when the reference is not blank: party X with a blank reference gives just X.
	var salesInvoices = objects.Get (entityId).OfType<SalesInvoice> ().Where (x => x.To.HasValue && customers.ContainsKey (x.To.Value)).ToDictionary (x => x.Key, x => customers[x.To.Value] + " #" + x.Reference);
	var purchaseInvoices = objects.Get (entityId).OfType<PurchaseInvoice> ().Where (x => x.From.HasValue && suppliers.ContainsKey (x.From.Value)).ToDictionary (x => x.Key, x => suppliers[x.From.Value] + (string.IsNullOrWhiteSpace (x.Reference) ? "" : " #" + x.Reference));
	var employees = objects.Get (entityId).OfType<Employee> ().ToDictionary (x => x.Key, x => x.Name);
	var inventoryItems = objects.Get (entityId).OfType<InventoryItem> ().ToDictionary (x => x.Key, x => x.Code);
	var fixedAssets = objects.Get (entityId).OfType<FixedAsset> ().ToDictionary (x => x.Key, x => x.Name);
		
	// Used only in the final zeroing step, to tell bank accounts apart from cash accounts.
	var bankAccounts = objects.Get (entityId).OfType<BankAccount> ().ToDictionary (x => x.Key);		
		
	var startDate	= StartDate.GetStartDate (objects, entityId);

	var glContext = GeneralLedgerContext.GetGeneralLedgerContext (objects, entityId);
		
	// Dictionary.Add throws on a duplicate key, so a key shared by a bank account and a cash
	// account would fail the whole call.
	foreach (var bankAccount in objects.Get (entityId).OfType<BankAccount> ()) {
		bankCashAccounts.Add (bankAccount.Key, new Account {
			Name = bankAccount.Name,
			Currency = baseCurrency.HasValue ? bankAccount.Currency ?? baseCurrency : null,
			StartingBalance = startDate.HasValue && bankAccount.HasStartingBalance ? bankAccount.StartingBalance : Decimal.Zero
		});
	}

	foreach (var cashAccount in objects.Get (entityId).OfType<CashAccount> ()) {
		bankCashAccounts.Add (cashAccount.Key, new Account {
			Name = cashAccount.Name,
			Currency = baseCurrency.HasValue ? cashAccount.Currency ?? baseCurrency : null,
			StartingBalance = startDate.HasValue && cashAccount.HasStartingBalance ? cashAccount.StartingBalance : Decimal.Zero
		});
	}

	// Receipts
	foreach (var receipt in objects.Get (entityId).OfType<Receipt> ().Where (x => x.DebitAccount.HasValue && bankCashAccounts.ContainsKey (x.DebitAccount.Value)).ToArray ()) {
		// Only receipts that debit a known bank or cash account get here. The amount is the
		// positive sum of the lines, or zero when Lines is null.
		var account = bankCashAccounts[receipt.DebitAccount.Value];
		transactions.Add (new Item {
			Amount = receipt.Lines != null ? receipt.Lines.Sum (x => x.Amount) : Decimal.Zero,
			Account = receipt.DebitAccount.Value,
			AccountName = account.Name,
			Contact = receipt.Payer,
			Description = receipt.Description,
			Reference = receipt.Reference,
			Date = receipt.Date,
			Transaction = receipt.Key,
			Type = ItemType.Receipt,
			Category = GetCategories (receipt.Lines, generalLedgerAccounts, customers, suppliers, salesInvoices, purchaseInvoices, employees, fixedAssets, inventoryItems),
			Currency = account.Currency,
			Status = receipt.BankClearStatus,
			ClearDate = receipt.BankClearDate ?? receipt.Date
		});
	}

	// Payment
	foreach (var payment in objects.Get (entityId).OfType<Payment> ().Where (x => x.CreditAccount.HasValue && bankCashAccounts.ContainsKey (x.CreditAccount.Value)).ToArray ()) {
		// Payments are negated, so lines summing to 150 give -150.
		var account = bankCashAccounts[payment.CreditAccount.Value];
		transactions.Add (new Item {
			Amount = payment.Lines != null ? payment.Lines.Sum (x => x.Amount) * Decimal.MinusOne : Decimal.Zero,
			Account = payment.CreditAccount.Value,
			AccountName = account.Name,
			Contact = payment.Payee,
			Description = payment.Description,
			Reference = payment.Reference,
			Date = payment.Date,
			Transaction = payment.Key,
			Type = ItemType.Payment,
			Category = GetCategories (payment.Lines, generalLedgerAccounts, customers, suppliers, salesInvoices, purchaseInvoices, employees, fixedAssets, inventoryItems),
			Currency = account.Currency,
			Status = payment.BankClearStatus,
			ClearDate = payment.BankClearDate ?? payment.Date
		});
	}

	// Transfers
	foreach (var transfer in objects.Get (entityId).OfType<Transfer> ().Where (x => (x.CreditAccount.HasValue && bankCashAccounts.ContainsKey (x.CreditAccount.Value)) || (x.DebitAccount.HasValue && bankCashAccounts.ContainsKey (x.DebitAccount.Value))).ToArray ()) {
		// Each transfer yields up to two rows. The credit leg is built every time but is added
		// only when its account is known. Each leg's Category names the account on the other side,
		// or Suspense when that side is not a known bank or cash account.
		var creditAccount = transfer.CreditAccount.HasValue && bankCashAccounts.ContainsKey (transfer.CreditAccount.Value) ? bankCashAccounts[transfer.CreditAccount.Value] : null;
		var creditItem = new Item {
			Amount = transfer.CreditAmount * Decimal.MinusOne,
			Account = transfer.CreditAccount ?? Guid.Empty,
			AccountName = creditAccount != null ? creditAccount.Name : null,
			Description = transfer.Description,
			Reference = transfer.Reference,
			Date = transfer.Date,
			Transaction = transfer.Key,
			Type = ItemType.Transfer,
			Category = transfer.DebitAccount.HasValue && bankCashAccounts.ContainsKey (transfer.DebitAccount.Value) ? bankCashAccounts[transfer.DebitAccount.Value].Name : Strings.Suspense,
			Currency = creditAccount != null ? creditAccount.Currency : null,
			Status = transfer.CreditClearStatus,
			ClearDate = transfer.CreditClearDate ?? transfer.Date
		};
		if (creditAccount != null) {
			transactions.Add (creditItem);
		}

		if (transfer.DebitAccount.HasValue && bankCashAccounts.ContainsKey (transfer.DebitAccount.Value)) {
			var debitAccount = bankCashAccounts[transfer.DebitAccount.Value];
			var debitItem = new Item {
				Amount = transfer.CreditAmount,
				Account = transfer.DebitAccount.Value,
				AccountName = debitAccount.Name,
				Description = transfer.Description,
				Reference = transfer.Reference,
				Date = transfer.Date,
				Transaction = transfer.Key,
				Type = ItemType.Transfer,
				Category = transfer.CreditAccount.HasValue && bankCashAccounts.ContainsKey (transfer.CreditAccount.Value) ? bankCashAccounts[transfer.CreditAccount.Value].Name : Strings.Suspense,
				Currency = debitAccount.Currency,
				Status = transfer.DebitClearStatus,
				ClearDate = transfer.DebitClearDate ?? transfer.Date
			};
			// The debit leg mirrors CreditAmount unless both sides are known and their currencies
			// differ. For example, a credit of 100 and a debit of 90 in another currency give rows
			// of -100 and +90. In the same currency they give -100 and +100, whatever DebitAmount
			// holds.
			if (creditAccount != null && debitItem.Currency != creditItem.Currency) {
				debitItem.Amount = transfer.DebitAmount;
			}
			transactions.Add (debitItem);
		}
	}
		
	// Handle opening balances
	if (startDate.HasValue) {
		// Only non-zero starting balances get a row. With no source document, Transaction carries
		// the account key instead.
		foreach (var bankCashKV in bankCashAccounts.Where (x => x.Value.StartingBalance != Decimal.Zero)) {
			transactions.Add (new Item {
				Amount = bankCashKV.Value.StartingBalance,
				Account = bankCashKV.Key,
				AccountName = bankCashKV.Value.Name,
				Description = Strings.StartingBalance,
				Category = Strings.StartingBalanceEquity,
				Date = startDate.Value,
				Transaction = bankCashKV.Key,
				Type = ItemType.StartingBalance,
				Currency = bankCashKV.Value.Currency,
				Status = BankClearStatus.Cleared,
				ClearDate = startDate.Value,
			});
		}
	}

	if (startDate.HasValue) {
		// Cleared rows whose clear date falls before the start date are zeroed. Opening rows clear
		// exactly on the start date, so they keep their amount.
		foreach (var item in transactions.Where (x => x.Status == BankClearStatus.Cleared && x.ClearDate < startDate)) {
			item.Amount = 0m;
		}
		// Uncleared rows dated before the start date are zeroed only on accounts that are not bank
		// accounts, which in practice means cash accounts. Uncleared bank rows from before the
		// start keep their amount.
		foreach (var item in transactions.Where (x => x.Status == BankClearStatus.Uncleared && x.Date < startDate && !bankAccounts.ContainsKey (x.Account))) {
			item.Amount = 0m;
		}
	}

	return transactions.ToArray ();
}

/// <summary>
/// Lines with a zero amount are skipped. A line with no account adds Suspense, and a line whose
/// account is not in the general ledger lookup adds nothing. The result is "" when Lines is null or
/// no line qualifies.
/// </summary>
public static string GetCategories (TransactionLine[] lines, Dictionary<Guid, string> generalLedgerAccountNames, Dictionary<Guid, string> customers, Dictionary<Guid, string> suppliers, Dictionary<Guid, string> salesInvoices, Dictionary<Guid, string> purchaseInvoices, Dictionary<Guid, string> employees, Dictionary<Guid, string> fixedAssets, Dictionary<Guid, string> inventoryItems)
{
	var categories = new List<string>();

	if (lines != null) {
		foreach (var line in lines) {
			if (line.Amount == 0) {
				continue;
			}

			if (!line.Account.HasValue) {
				categories.Add (Strings.Suspense);
				continue;
			}

			if (!generalLedgerAccountNames.ContainsKey (line.Account.Value)) {
				continue;
			}

			var name = generalLedgerAccountNames[line.Account.Value];
			
			// On the listed control accounts, the account name is followed by " &minus; " and the
			// matching invoice, party, asset or item label, but only when that id is present and
			// found in its lookup. Otherwise the plain account name is used.
			if (line.Account.Value == ChartOfAccounts.AccountsReceivable && line.SalesInvoice.HasValue && salesInvoices.ContainsKey (line.SalesInvoice.Value)) {
				name = name + " &minus; " + salesInvoices[line.SalesInvoice.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.AccountsPayable && line.PurchaseInvoice.HasValue && purchaseInvoices.ContainsKey (line.PurchaseInvoice.Value)) {
				name = name + " &minus; " + purchaseInvoices[line.PurchaseInvoice.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.EmployeeClearingAccount && line.Employee.HasValue && employees.ContainsKey (line.Employee.Value)) {
				name = name + " &minus; " + employees[line.Employee.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.CustomerCredits && line.Customer.HasValue && customers.ContainsKey (line.Customer.Value)) {
				name = name + " &minus; " + customers[line.Customer.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.SupplierCredits && line.Supplier.HasValue && suppliers.ContainsKey (line.Supplier.Value)) {
				name = name + " &minus; " + suppliers[line.Supplier.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.BillableExpensesAssetAccount && line.Customer.HasValue && customers.ContainsKey (line.Customer.Value)) {
				name = name + " &minus; " + customers[line.Customer.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.FixedAssets && line.FixedAsset.HasValue && fixedAssets.ContainsKey (line.FixedAsset.Value)) {
				name = name + " &minus; " + fixedAssets[line.FixedAsset.Value];
			} else if (line.Account.Value == ChartOfAccounts.InventorySales && line.InventoryItem.HasValue && inventoryItems.ContainsKey (line.InventoryItem.Value)) {
				name = name + " &minus; " + inventoryItems[line.InventoryItem.Value];
				
			} else if (line.Account.Value == ChartOfAccounts.InventoryOnHand && line.InventoryItem.HasValue && inventoryItems.ContainsKey (line.InventoryItem.Value)) {
				name = name + " &minus; " + inventoryItems[line.InventoryItem.Value];
				
			}

			categories.Add (name);
		}
	}

	// Duplicates collapse before joining, so two lines on the same account and invoice yield one
	// entry. Distinct keeps the order in which entries first appear.
	return String.Join (" , ", categories.Distinct ().ToArray ());
}

/// <summary>
/// Per-account data shared by every row that posts to that account.
/// </summary>
public sealed class Account
{
	public string Name;
	/// <summary>
	/// Falls back to the base currency when the account sets none, and is null whenever the entity
	/// has no base currency.
	/// </summary>
	public Guid? Currency;
	/// <summary>
	/// Zero unless the entity has a start date and the account is flagged as having a starting
	/// balance.
	/// </summary>
	public decimal StartingBalance;
}
}
}
