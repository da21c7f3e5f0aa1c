/*
 * Builds the chart of accounts for the current business and can attach general ledger transactions
 * to it. GetAccounts starts from two equity accounts that are always present and adds every
 * user-defined general ledger account. It then adds built-in accounts only where visible tabs or
 * stored objects show a feature is in use, and last lets stored control account records rename and
 * regroup the accounts. GetAccountsWithTransactions keys that result by account and passes it to
 * GetTransactions, which appends ledger lines to their accounts, sends lines for unknown keys to
 * Suspense and copies revenue and expense lines into Retained earnings. Accounts go into a
 * dictionary through Add, so any key that appears twice across these sources throws.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Query;
using Manager.Model.Enums;

namespace ManagerServer.Extensions
{
    using Model = Manager.Model;

    static class Accounts
    {
        /// <summary>
        /// Changes the Account objects in the dictionary in place; ref never replaces the
        /// dictionary here. It needs Suspense in the dictionary and, whenever a Revenue or Expense
        /// account receives lines, Retained earnings as well. GetAccounts meets both needs:
        /// Suspense is always seeded, and Retained earnings is added whenever any Revenue or
        /// Expense account exists.
        /// </summary>
        static void GetTransactions(ref Dictionary<Guid, Account> accounts, Guid file, Manager.ApplicationData objects, Model.Enums.AccountingBasis accountingBasis)
        {
            // Materialises the ledger lines for the file and basis once, then groups them by
            // account key. Each account's array is therefore rebuilt once per group rather than
            // once per line.
            foreach (IGrouping<Guid, Transaction> transactions in GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(objects, file, accountingBasis).ToArray().GroupBy(x => x.Account))
            {
                // Lines whose account key is not in the chart take the else branch and are parked
                // on Suspense, so no ledger line is dropped.
                if (accounts.ContainsKey(transactions.Key))
                {
                    Account account = accounts[transactions.Key];
                    // Arrays cannot grow, so lines already on the account and the new group are
                    // joined in a list and written back as a new array. Earlier lines come first.
                    var listTransaction = new List<Manager.Query.Transaction>();
                    if (account.Transactions.Length > 0)
                    {
                        listTransaction.AddRange(account.Transactions);
                    }
                    listTransaction.AddRange(transactions);
                    account.Transactions = listTransaction.ToArray();

                    // For profit-and-loss accounts, opening balance lines are removed from the
                    // account itself, but the copy into Retained earnings below uses the
                    // unfiltered group. Example: an Expense group of three lines, one of them an
                    // opening balance, leaves two lines on the expense account and adds all three
                    // to Retained earnings.
                    if (account.Category == Model.ChartOfAccountsCategory.Revenue
                        || account.Category == Model.ChartOfAccountsCategory.Expense)
                    {
                        account.Transactions = account.Transactions.Where(x =>
                        {
                            return !x.IsOpeningBalance;
                        }).ToArray();

                        // The indexer throws KeyNotFoundException if Retained earnings is absent;
                        // see the precondition on this method.
                        Account retainedEarningsAccount = accounts[Model.ChartOfAccounts.RetainedEarnings];
                        List<Manager.Query.Transaction> listRetainedEarning = new List<Manager.Query.Transaction>();
                        listRetainedEarning.AddRange(retainedEarningsAccount.Transactions);
                        // Setting a member on the foreach variable compiles only for a reference
                        // type. These are therefore the same instances just appended to the
                        // account, and those lines carry the profit-or-loss label there too.
                        foreach (var item in transactions)
                        {
                            item.EquityDescription = Strings.ProfitLossForThePeriod;
                        }
                        // The existing Retained earnings lines stay first and this group is
                        // appended after them, mirroring the rebuild used for the account itself.
                        listRetainedEarning.AddRange(transactions);
                        retainedEarningsAccount.Transactions = listRetainedEarning.ToArray();
                    }
                }
                else
                {
                    // Suspense is always seeded by GetAccounts, so this lookup succeeds for
                    // dictionaries built by GetAccountsWithTransactions.
                    Account suspenseAccount = accounts[Model.ChartOfAccounts.Suspense];
                    var listTransaction = new List<Manager.Query.Transaction>();
                    listTransaction.AddRange(accounts[Model.ChartOfAccounts.Suspense].Transactions);
                    listTransaction.AddRange(transactions);
                    suspenseAccount.Transactions = listTransaction.ToArray();
                }
            }
        }


        /// <summary>
        /// Flattened view of either a user-defined general ledger account or a built-in system
        /// account. Its fields are public and are filled in by GetAccounts and GetTransactions
        /// after construction.
        /// </summary>
        public sealed class Account
        {
            public System.Guid Key;
            public int? Code;
            public int? Position;
            /// <summary>
            /// Built-in accounts get a localised SystemName. General ledger accounts get only
            /// CustomName, and a control account may also set CustomName on any account.
            /// </summary>
            public string SystemName;
            public string CustomName;
            public bool IsGeneralLedgerAccount;
            public Model.ChartOfAccountsCategory Category;
            public System.Guid? TaxCode;
            public System.Guid? MultiStepIncomeStatementGroup;
            public System.Guid? ClassifiedBalanceSheetAssetGroup;
            public System.Guid? ClassifiedBalanceSheetLiabilityGroup;
            /// <summary>
            /// Kept only for general ledger accounts in the Assets or Liability category; null for
            /// all other accounts.
            /// </summary>
            public System.Guid? Currency;

            /// <summary>
            /// Prefers CustomName unless it is null, empty or whitespace. A blank rename on a
            /// built-in account falls back to its localised SystemName. A general ledger account
            /// with a blank name has no SystemName, so this returns null.
            /// </summary>
            public string Name
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(this.CustomName))
                        return this.CustomName;

                    return this.SystemName;
                }
            }
            /// <summary>
            /// Prefixes the numeric code when one is set. Example: Code 1000 and Name "Cash" give
            /// "1000 - Cash"; with no Code the result is just Name.
            /// </summary>
            public string NameWithCode
            {
                get
                {
                    if (this.Code.HasValue)
                        return this.Code.Value.ToString() + " - " + this.Name;

                    return this.Name;
                }
            }

            /// <summary>
            /// Starts as an empty array, not null, so GetTransactions can read Length and AddRange
            /// it without null checks.
            /// </summary>
            public Manager.Query.Transaction[] Transactions = new Manager.Query.Transaction[0];
        }

        /// <summary>
        /// Returns accounts with empty transaction arrays. The order of steps matters: every other
        /// account must be added before the Retained earnings check, and the control account pass
        /// runs last so it can override names and groups on everything added before it.
        /// </summary>
        public static Account[] GetAccounts(this HttpHandler httpHandler)
        {
            // The object set is scanned several times below with OfType, once for each kind of
            // object a decision needs.
            var objects = httpHandler.GetEntityObjects();

            var accounts = new Dictionary<Guid, Account>();

            // Suspense and Starting balance equity are added whatever features are in use;
            // GetTransactions relies on Suspense being present.
            accounts.Add(Model.ChartOfAccounts.Suspense, new Account
            {
                Key = Model.ChartOfAccounts.Suspense,
                SystemName = Strings.Suspense,
                Category = Model.ChartOfAccountsCategory.Equity,
            });
            accounts.Add(Model.ChartOfAccounts.StartingBalanceEquity, new Account
            {
                Key = Model.ChartOfAccounts.StartingBalanceEquity,
                SystemName = Strings.StartingBalanceEquity,
                Category = Model.ChartOfAccountsCategory.Equity,
            });

            //Add General Leader Account
            foreach (var item in objects.OfType<Model.GeneralLedgerAccount>())
            {
                // Add throws ArgumentException if a general ledger account key repeats one already
                // added, including the two seeded keys. The currency is kept only when the
                // category is Assets or Liability and is otherwise forced to null.
                accounts.Add(item.Key, new Account
                {
                    Key = item.Key,
                    CustomName = item.Name,
                    Category = item.Category,
                    Code = item.Code,
                    IsGeneralLedgerAccount = true,
                    TaxCode = item.TaxCode,
                    MultiStepIncomeStatementGroup = item.MultiStepIncomeStatementGroup,
                    ClassifiedBalanceSheetAssetGroup = item.ClassifiedBalanceSheetAssetGroup,
                    ClassifiedBalanceSheetLiabilityGroup = item.ClassifiedBalanceSheetLiabilityGroup,
                    Position = item.Position,
                    Currency = (item.Category == Model.ChartOfAccountsCategory.Assets || item.Category == Model.ChartOfAccountsCategory.Liability)?item.Currency:null,
                });
            }

            // ToDictionary throws if two control accounts share a key. The dictionary is read only
            // at the end, once every account exists.
            var controlAccounts = objects.OfType<Model.ControlAccount>().ToDictionary(x => x.Key);

            // A configured base currency adds a currency gains and losses account. Because it is
            // Revenue, it alone is enough to trigger Retained earnings further down.
            if (BaseCurrencyExtensions.GetBaseCurrency(httpHandler) != null)
            {
                accounts.Add(Model.ChartOfAccounts.CurrencyGainLoss, new Account()
                {
                    Key = Model.ChartOfAccounts.CurrencyGainLoss,
                    Category = Model.ChartOfAccountsCategory.Revenue,
                    SystemName = Strings.CurrencyGainsLosses,
                });
            }

            // The feature flags below come from two sources: tab visibility from GetTabs, called
            // with false as its second argument, and the presence of particular stored objects.
            var tabs = Tabs.GetTabs(httpHandler, false);
            // Late payment fees count only when some sales invoice charges a monthly percentage;
            // no other setting of that field adds the account.
            bool hasLatePaymentFees = objects.OfType<Model.SalesInvoice>().Any(x => x.LatePaymentFees == Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly);

            bool sales = tabs.SalesInvoices.Visible;
            bool purchases = tabs.PurchaseInvoices.Visible;
            bool bank = tabs.BankAccounts.Visible;
            bool cash = tabs.CashAccounts.Visible;
            // Tax is in use if any of the three tax code object types exists, whether or not a tax
            // tab is shown.
            var tax = objects.OfType<Model.TaxCode>().Any()
                || objects.OfType<Model.InBuiltTaxCode>().Any()
                || objects.OfType<Model.CountryUnitedKingdomVatFlatRateTaxCode>().Any();

            var coc = tabs.Customers.Visible;
            var cos = tabs.Suppliers.Visible;

            var inventory = tabs.InventoryItems.Visible;

            var fixedAssets = tabs.FixedAssets.Visible;

            var billableTime = tabs.BillableTime.Visible;
            var billableExpenses = tabs.BillableExpenses.Visible;

            // Payroll accounts appear when either the payslips tab or the employees tab is
            // visible.
            var payroll = tabs.Payslips.Visible || tabs.Employees.Visible;

            var capitalAccounts = tabs.CapitalAccounts.Visible;

            var hasExpenseClaimsPayer = objects.OfType<Model.ExpenseClaimsPayer>().Any();

            var intangibleAssets = tabs.IntangibleAssets.Visible;
            // Withholding counts only for a sales invoice with a TdsRate above zero; a null or
            // zero rate is ignored.
            var hasWithholdingTax = objects.OfType<Model.SalesInvoice>().Any(x => x.TdsRate.HasValue && x.TdsRate.Value > 0);

            #region Liabilities & Assets
            // Each block below adds one built-in account under a fixed ChartOfAccounts key. The
            // Category set here decides how the account is reported and, for Revenue and Expense,
            // whether Retained earnings is created later.
            if (bank)
            {
                accounts.Add(Model.ChartOfAccounts.CashAtBank, new Account()
                {
                    Key = Model.ChartOfAccounts.CashAtBank,
                    SystemName = Strings.Cash_at_bank,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (cash)
            {
                accounts.Add(Model.ChartOfAccounts.CashOnHand, new Account
                {
                    Key = Model.ChartOfAccounts.CashOnHand,
                    SystemName = Strings.Cash_on_hand,
                    Category = Model.ChartOfAccountsCategory.Assets
                });
            }

            if (sales)
            {
                accounts.Add(Model.ChartOfAccounts.AccountsReceivable, new Account
                {
                    Key = Model.ChartOfAccounts.AccountsReceivable,
                    SystemName = Strings.Accounts_receivable,
                    Category = Model.ChartOfAccountsCategory.Assets
                });
            }

            if (purchases)
            {
                accounts.Add(Model.ChartOfAccounts.AccountsPayable, new Account
                {
                    Key = Model.ChartOfAccounts.AccountsPayable,
                    SystemName = Strings.Accounts_payable,
                    Category = Model.ChartOfAccountsCategory.Liability,
                });
            }

            if (tax)
            {
                accounts.Add(Model.ChartOfAccounts.TaxLiability, new Account
                {
                    Key = Model.ChartOfAccounts.TaxLiability,
                    SystemName = Strings.TaxPayable,
                    Category = Model.ChartOfAccountsCategory.Liability,
                });
            }

            if (coc)
            {
                accounts.Add(Model.ChartOfAccounts.CustomerCredits, new Account
                {
                    Key = Model.ChartOfAccounts.CustomerCredits,
                    SystemName = Strings.CustomerCredits,
                    Category = Model.ChartOfAccountsCategory.Liability,
                });
            }

            // Billable expenses add three accounts across these blocks: an asset for expenses to
            // recover, a Revenue markup account and an Expense account for unrecoverable amounts.
            if (billableExpenses)
            {
                accounts.Add(Model.ChartOfAccounts.BillableExpensesAssetAccount, new Account
                {
                    Key = Model.ChartOfAccounts.BillableExpensesAssetAccount,
                    SystemName = Strings.Billable_expenses,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (billableExpenses)
            {
                accounts.Add(Model.ChartOfAccounts.BillableExpensesIncomeAccount, new Account
                {
                    Key = Model.ChartOfAccounts.BillableExpensesIncomeAccount,
                    SystemName = Strings.Billable_expenses_markup,
                    Category = Model.ChartOfAccountsCategory.Revenue,
                });
            }

            if (billableExpenses)
            {
                accounts.Add(Model.ChartOfAccounts.BillableExpensesExpenseAccount, new Account
                {
                    Key = Model.ChartOfAccounts.BillableExpensesExpenseAccount,
                    SystemName = Strings.Billable_expenses_unrecoverable,
                    Category = Model.ChartOfAccountsCategory.Expense,
                });
            }

            if (cos)
            {
                accounts.Add(Model.ChartOfAccounts.SupplierCredits, new Account
                {
                    Key = Model.ChartOfAccounts.SupplierCredits,
                    SystemName = Strings.SupplierCredits,
                    Category = Model.ChartOfAccountsCategory.Assets
                });
            }

            // Fixed assets add four accounts across these blocks. Accumulated depreciation is
            // placed under Assets, not Expense.
            if (fixedAssets)
            {
                accounts.Add(Model.ChartOfAccounts.FixedAssetDepreciation, new Account
                {
                    Key = Model.ChartOfAccounts.FixedAssetDepreciation,
                    SystemName = Strings.Fixed_assets_depreciation,
                    Category = Model.ChartOfAccountsCategory.Expense,
                });
            }

            if (fixedAssets)
            {
                accounts.Add(Model.ChartOfAccounts.FixedAssets, new Account
                {
                    Key = Model.ChartOfAccounts.FixedAssets,
                    SystemName = Strings.Fixed_assets,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (fixedAssets)
            {
                accounts.Add(Model.ChartOfAccounts.FixedAssetsAccumulatedDepreciation, new Account
                {
                    Key = Model.ChartOfAccounts.FixedAssetsAccumulatedDepreciation,
                    SystemName = Strings.FixedAssetsAccumulatedDepreciation,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (fixedAssets)
            {
                accounts.Add(Model.ChartOfAccounts.FixedAssetsLossOnDisposal, new Account
                {
                    Key = Model.ChartOfAccounts.FixedAssetsLossOnDisposal,
                    SystemName = Strings.FixedAssetsLossOnDisposal,
                    Category = Model.ChartOfAccountsCategory.Expense,
                });
            }

            // Intangible assets follow the same four-account pattern as fixed assets, with
            // amortization in place of depreciation.
            if (intangibleAssets)
            {
                accounts.Add(Model.ChartOfAccounts.IntangibleAssetsAmortization, new Account
                {
                    Key = Model.ChartOfAccounts.IntangibleAssetsAmortization,
                    SystemName = Strings.IntangibleAssetsAmortization,
                    Category = Model.ChartOfAccountsCategory.Expense
                });
            }

            if (intangibleAssets)
            {
                accounts.Add(Model.ChartOfAccounts.IntangibleAssets, new Account
                {
                    Key = Model.ChartOfAccounts.IntangibleAssets,
                    SystemName = Strings.Intangible_assets,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (intangibleAssets)
            {
                accounts.Add(Model.ChartOfAccounts.IntangibleAssetsAccumulatedAmortization, new Account()
                {
                    Key = Model.ChartOfAccounts.IntangibleAssetsAccumulatedAmortization,
                    SystemName = Strings.IntangibleAssetsAccumulatedAmortization,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (intangibleAssets)
            {
                accounts.Add(Model.ChartOfAccounts.IntangibleAssetsGainLossOnDisposal, new Account()
                {
                    Key = Model.ChartOfAccounts.IntangibleAssetsGainLossOnDisposal,
                    SystemName = Strings.IntangibleAssetsLossOnDisposal,
                    Category = Model.ChartOfAccountsCategory.Expense,
                });
            }


            // Billable time adds two Revenue accounts, invoiced and movement, plus an asset for
            // unbilled time.
            if (billableTime)
            {
                accounts.Add(Model.ChartOfAccounts.BillableTimeInvoiced, new Account
                {
                    Key = Model.ChartOfAccounts.BillableTimeInvoiced,
                    SystemName = Strings.Billable_time_invoiced,
                    Category = Model.ChartOfAccountsCategory.Revenue,
                });
            }

            if (billableTime)
            {
                accounts.Add(Model.ChartOfAccounts.BillableTimeMovement, new Account
                {
                    Key = Model.ChartOfAccounts.BillableTimeMovement,
                    SystemName = Strings.BillableTime_Movement,
                    Category = Model.ChartOfAccountsCategory.Revenue
                });
            }

            if (billableTime)
            {
                accounts.Add(Model.ChartOfAccounts.BillableTimeUnbilled, new Account
                {
                    Key = Model.ChartOfAccounts.BillableTimeUnbilled,
                    SystemName = Strings.Billable_time,
                    Category = Model.ChartOfAccountsCategory.Assets
                });
            }

            // Capital accounts start as Equity. The control account pass below may move them to
            // Assets or Liability.
            if (capitalAccounts)
            {
                accounts.Add(Model.ChartOfAccounts.CapitalAccounts, new Account()
                {
                    Key = Model.ChartOfAccounts.CapitalAccounts,
                    SystemName = Strings.CapitalAccounts,
                    Category = Model.ChartOfAccountsCategory.Equity,
                });
            }

            // Inventory adds an asset for stock on hand, a Revenue sales account and an Expense
            // cost account.
            if (inventory)
            {
                accounts.Add(Model.ChartOfAccounts.InventoryOnHand, new Account
                {
                    Key = Model.ChartOfAccounts.InventoryOnHand,
                    SystemName = Strings.Inventory_on_hand,
                    Category = Model.ChartOfAccountsCategory.Assets
                });
            }

            if (inventory)
            {
                accounts.Add(Model.ChartOfAccounts.InventorySales, new Account()
                {
                    Key = Model.ChartOfAccounts.InventorySales,
                    SystemName = Strings.InventorySales,
                    Category = Model.ChartOfAccountsCategory.Revenue
                });
            }

            if (inventory)
            {
                accounts.Add(Model.ChartOfAccounts.InventoryPurchases, new Account()
                {
                    Key = Model.ChartOfAccounts.InventoryPurchases,
                    SystemName = Strings.InventoryCost,
                    Category = Model.ChartOfAccountsCategory.Expense,
                });
            }

            // Payroll adds an Expense for wages plus two Liability accounts.
            if (payroll)
            {
                accounts.Add(Model.ChartOfAccounts.WagesAndSalaries, new Account
                {
                    Key = Model.ChartOfAccounts.WagesAndSalaries,
                    SystemName = Strings.WagesAndSalaries,
                    Category = Model.ChartOfAccountsCategory.Expense
                });
            }

            if (payroll)
            {
                accounts.Add(Model.ChartOfAccounts.PayrollLiabilities, new Account
                {
                    Key = Model.ChartOfAccounts.PayrollLiabilities,
                    SystemName = Strings.PayrollLiabilities,
                    Category = Model.ChartOfAccountsCategory.Liability
                });
            }

            if (payroll)
            {
                accounts.Add(Model.ChartOfAccounts.EmployeeClearingAccount, new Account
                {
                    Key = Model.ChartOfAccounts.EmployeeClearingAccount,
                    SystemName = Strings.EmployeeClearingAccount,
                    Category = Model.ChartOfAccountsCategory.Liability,
                });
            }

            // Expense claims depend on stored payer objects rather than on a tab.
            if (hasExpenseClaimsPayer)
            {
                accounts.Add(Model.ChartOfAccounts.ExpenseClaims, new Account
                {
                    Key = Model.ChartOfAccounts.ExpenseClaims,
                    SystemName = Strings.Expense_claims,
                    Category = Model.ChartOfAccountsCategory.Liability,
                });
            }

            if (hasLatePaymentFees)
            {
                accounts.Add(Model.ChartOfAccounts.LatePaymentFees, new Account
                {
                    Key = Model.ChartOfAccounts.LatePaymentFees,
                    SystemName = Strings.LatePaymentFees,
                    Category = Model.ChartOfAccountsCategory.Revenue
                });
            }

            // Withholding adds two accounts, and both are placed under Assets.
            if (hasWithholdingTax)
            {
                accounts.Add(Model.ChartOfAccounts.WithholdingTaxReceivable, new Account()
                {
                    Key = Model.ChartOfAccounts.WithholdingTaxReceivable,
                    SystemName = Strings.WithholdingTaxReceivable,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }

            if (hasWithholdingTax)
            {
                accounts.Add(Model.ChartOfAccounts.WithholdingTax, new Account()
                {
                    Key = Model.ChartOfAccounts.WithholdingTax,
                    SystemName = Strings.WithholdingTax,
                    Category = Model.ChartOfAccountsCategory.Assets,
                });
            }
            #endregion


            // The rounding expense exists only when some sales invoice uses a rounding method
            // other than None.
            if (objects.OfType<Model.SalesInvoice>().Any(x => x.RoundingMethod != Model.Enums.RoundingMethod.None))
            {
                accounts.Add(Model.ChartOfAccounts.RoundingExpense, new Account
                {
                    Key = Model.ChartOfAccounts.RoundingExpense,
                    SystemName = Strings.RoundingExpense,
                    Category = Model.ChartOfAccountsCategory.Expense,
                });
            }

            // This check sits after every other Add so it sees all Revenue and Expense accounts,
            // user-defined ones included. Example: with no base currency, no Revenue or Expense
            // general ledger accounts and only the bank and cash features in use, no Retained
            // earnings account is created.
            if (accounts.Values.Any(x =>
                x.Category == Model.ChartOfAccountsCategory.Revenue
                || x.Category == Model.ChartOfAccountsCategory.Expense))
            {
                accounts.Add(Model.ChartOfAccounts.RetainedEarnings, new Account()
                {
                    Key = Model.ChartOfAccounts.RetainedEarnings,
                    SystemName = Strings.Retained_earnings,
                    Category = Model.ChartOfAccountsCategory.Equity,
                });
            }

            // Control accounts are matched by key against any account in the dictionary. A control
            // account whose key matches nothing is ignored.
            foreach (Account account in accounts.Values)
            {
                if (controlAccounts.ContainsKey(account.Key))
                {
                    Model.ControlAccount controlAccount = controlAccounts[account.Key];
                    // Code and Position are copied even when null, so a control account can clear
                    // them. CustomName becomes the displayed Name unless it is blank.
                    account.CustomName = controlAccount.Name;
                    account.Code = controlAccount.Code;
                    account.Position = controlAccount.Position;

                    // Only the capital accounts entry can change category, and only to Assets or
                    // Liability. Any other stored category, or none, keeps Equity.
                    if (account.Key == Model.ChartOfAccounts.CapitalAccounts)
                    {
                        if (controlAccount.Category.HasValue && controlAccount.Category.Value == Model.ChartOfAccountsCategory.Assets)
                        {
                            account.Category = Model.ChartOfAccountsCategory.Assets;
                        }

                        if (controlAccount.Category.HasValue && controlAccount.Category.Value == Model.ChartOfAccountsCategory.Liability)
                        {
                            account.Category = Model.ChartOfAccountsCategory.Liability;
                        }
                    }

                    // The report groups are overwritten only when the control account sets them,
                    // so unset values keep what the account already had.
                    if (controlAccount.MultiStepIncomeStatementGroup.HasValue)
                    {
                        account.MultiStepIncomeStatementGroup = controlAccount.MultiStepIncomeStatementGroup.Value;
                    }

                    if (controlAccount.ClassifiedBalanceSheetAssetGroup.HasValue)
                    {
                        account.ClassifiedBalanceSheetAssetGroup = controlAccount.ClassifiedBalanceSheetAssetGroup.Value;
                    }

                    if (controlAccount.ClassifiedBalanceSheetLiabilityGroup.HasValue)
                    {
                        account.ClassifiedBalanceSheetLiabilityGroup = controlAccount.ClassifiedBalanceSheetLiabilityGroup.Value;
                    }

                    // The tax code is copied, null included, only for these three keys; every
                    // other account keeps its existing TaxCode.
                    if (account.Key == Model.ChartOfAccounts.InventorySales
                        || account.Key == Model.ChartOfAccounts.BillableTimeInvoiced
                        || account.Key == Model.ChartOfAccounts.BillableExpensesAssetAccount)
                    {
                        account.TaxCode = controlAccount.TaxCode;
                    }
                }
            }

            return accounts.Values.ToArray();
        }

        /// <summary>
        /// Builds a fresh chart through GetAccounts, keys it by Account.Key and lets
        /// GetTransactions fill it in place. FileID must have a value, or .Value throws
        /// InvalidOperationException. Ledger lines are read from httpHandler.Objects, while the
        /// chart came from GetEntityObjects.
        /// </summary>
        public static Account[] GetAccountsWithTransactions(this HttpHandler httpHandler, AccountingBasis accountingBasis)
        {
            // The keys are already unique because GetAccounts built them in a dictionary, so this
            // ToDictionary cannot hit a duplicate.
            var accounts = httpHandler.GetAccounts().ToDictionary(x => x.Key, x => x);

            GetTransactions(ref accounts, httpHandler.FileID.Value, httpHandler.Objects, accountingBasis);

            return accounts.Values.ToArray();
        }
    }
}
