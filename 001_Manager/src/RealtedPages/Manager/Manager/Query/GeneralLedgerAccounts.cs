/*
 * Produces the list of general ledger accounts available to one entity as key and display-name
 * pairs. Accounts stored under the entity come first, in the order its collection yields them. A
 * fixed set of built-in accounts follows, with keys from Model.ChartOfAccounts and localized
 * default names. A second pass over the entity's ControlAccount objects then replaces the default
 * name of any listed account whose key matches and whose stored name is not blank.
 */
using System.Linq;
using Model=Manager.Model;
namespace Manager.Query {
	public static class GeneralLedgerAccounts {
		/// <summary>
		/// Key and name pair returned to callers. It is a class rather than a struct, so the
		/// dictionary built below and the list share the same instances, and a rename made through
		/// one is seen in the other.
		/// </summary>
		public class Item {
			public System.Guid Key;
			public string Name;
		}
		/// <summary>
		/// Extension method on ApplicationData. It reads the entity's objects twice, once for
		/// stored accounts and once for name overrides, and returns a new array on each call.
		/// </summary>
		public static GeneralLedgerAccounts.Item[] GetAllGeneralLedgerAccounts(this ApplicationData objects, System.Guid entityId) {
			var items = new System.Collections.Generic.List<GeneralLedgerAccounts.Item>();
			// Only objects of type Model.GeneralLedgerAccount are taken; OfType skips every other
			// object type held by the entity.
			foreach(var i in objects.Get(entityId).OfType<Model.GeneralLedgerAccount>()) {
				items.Add(new GeneralLedgerAccounts.Item {
					Key = i.Key, 
					Name = i.Name
				});
			}
			// The built-in accounts are appended in this fixed order after the stored ones, so
			// callers see them last. Each starts with its localized default name, which the
			// control-account pass below may replace.
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.Suspense, Name = Globalization.Strings.Suspense});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.StartingBalanceEquity, Name = Globalization.Strings.StartingBalanceEquity});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.CurrencyGainLoss, Name = Globalization.Strings.CurrencyGainsLosses});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.CashAtBank, Name = Globalization.Strings.Cash_at_bank});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.CashOnHand, Name = Globalization.Strings.Cash_on_hand});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.AccountsReceivable, Name = Globalization.Strings.Accounts_receivable});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.AccountsPayable, Name = Globalization.Strings.Accounts_payable});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.TaxLiability, Name = Globalization.Strings.TaxPayable});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.CustomerCredits, Name = Globalization.Strings.CustomerCredits});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.BillableExpensesAssetAccount, Name = Globalization.Strings.Billable_expenses});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.BillableExpensesIncomeAccount, Name = Globalization.Strings.Billable_expenses_markup});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.BillableExpensesExpenseAccount, Name = Globalization.Strings.Billable_expenses_unrecoverable});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.SupplierCredits, Name = Globalization.Strings.SupplierCredits});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.FixedAssetDepreciation, Name = Globalization.Strings.Fixed_assets_depreciation});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.FixedAssets, Name = Globalization.Strings.Fixed_assets});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.FixedAssetsAccumulatedDepreciation, Name = Globalization.Strings.FixedAssetsAccumulatedDepreciation});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.FixedAssetsLossOnDisposal, Name = Globalization.Strings.FixedAssetsLossOnDisposal});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.BillableTimeInvoiced, Name = Globalization.Strings.Billable_time_invoiced});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.BillableTimeMovement, Name = Globalization.Strings.BillableTime_Movement});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.BillableTimeUnbilled, Name = Globalization.Strings.Billable_time});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.CapitalAccounts, Name = Globalization.Strings.CapitalAccounts});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.InventoryOnHand, Name = Globalization.Strings.Inventory_on_hand});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.InventorySales, Name = Globalization.Strings.InventorySales});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.InventoryPurchases, Name = Globalization.Strings.InventoryCost});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.WagesAndSalaries, Name = Globalization.Strings.WagesAndSalaries});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.PayrollLiabilities, Name = Globalization.Strings.PayrollLiabilities});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.EmployeeClearingAccount, Name = Globalization.Strings.EmployeeClearingAccount});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.ExpenseClaims, Name = Globalization.Strings.Expense_claims});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.RoundingExpense, Name = Globalization.Strings.RoundingExpense});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.RetainedEarnings, Name = Globalization.Strings.Retained_earnings});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.IntangibleAssets, Name = Globalization.Strings.Intangible_assets});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.IntangibleAssetsAmortization, Name = Globalization.Strings.IntangibleAssetsAmortization});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.IntangibleAssetsAccumulatedAmortization, Name = Globalization.Strings.IntangibleAssetsAccumulatedAmortization});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.IntangibleAssetsGainLossOnDisposal, Name = Globalization.Strings.IntangibleAssetsLossOnDisposal});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.LatePaymentFees, Name = Globalization.Strings.LatePaymentFees});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.WithholdingTaxReceivable, Name = Globalization.Strings.WithholdingTaxReceivable});
			items.Add(new GeneralLedgerAccounts.Item{Key = Model.ChartOfAccounts.WithholdingTax, Name = Globalization.Strings.WithholdingTax});
			// Keys must be unique across stored and built-in accounts. ToDictionary throws
			// ArgumentException if any key appears twice, for example when a stored account reuses
			// a built-in key.
			var lookup = items.ToDictionary(x => x.Key);
			// ToArray copies the control accounts into an array before the loop runs. A control
			// account whose key is not in the list is ignored rather than added, so this pass can
			// rename entries but never extend the result.
			foreach(var control in objects.Get(entityId).OfType<Model.ControlAccount>().ToArray()) {
				// A null, empty or whitespace-only name leaves the localized default in place. For
				// example, a ControlAccount with the Suspense key and the name "  " keeps
				// Globalization.Strings.Suspense.
				if (!string.IsNullOrWhiteSpace(control.Name)) 
				    if (lookup.ContainsKey(control.Key))
				        lookup[control.Key].Name = control.Name;
			}
			// The renaming pass does not change the list order, because names were edited in place
			// on the shared Item objects.
			return items.ToArray();
		}
	}
}
