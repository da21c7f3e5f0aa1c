/*
 * Builds a snapshot of one entity's records for posting general-ledger transactions, then
 * converts, rounds and splits those transactions. GetGeneralLedgerContext loads each record type
 * into dictionaries keyed by Key, reads the start date and base currency, maps accounts and
 * invoices to the currency they are held in, and seeds a dated rate history per currency. The
 * returned Context then works on single transactions: CalculateTaxes splits tax off into separate
 * lines and records TransactionTaxAmounts, PopulateAccountAmount settles currencies and the
 * account-side amount, and PopulateBaseAmount converts amount and tax into base currency. With a
 * base currency set, PopulateBaseAmount reads TransactionCurrency.Value, which
 * PopulateAccountAmount fills in, so it must run after it. GetExchangeRate memoises rates per
 * currency and date inside the Context.
 */
using Manager.Model;
using Manager.Model.Master;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Manager.Query
{
    public static class GeneralLedgerContext
    {
        /// <summary>
        /// Every ToDictionary call below throws if two records of the same type share a Key, so one
        /// duplicate stops the whole context from loading.
        /// </summary>
        public static Context GetGeneralLedgerContext(this ApplicationData objects, Guid entityId)
        {
            var context = new Context();
            context.Customers = objects.Get(entityId).OfType<Customer>().ToDictionary(x => x.Key);
            context.Suppliers = objects.Get(entityId).OfType<Supplier>().ToDictionary(x => x.Key);
            context.SalesInvoices = objects.Get(entityId).OfType<SalesInvoice>().ToDictionary(x => x.Key);
            // Credit notes are kept only when To points at a customer already loaded, so Customers
            // must be filled before this line.
            context.CreditNotes = objects.Get(entityId).OfType<CreditNote>().Where(x => x.To.HasValue && context.Customers.ContainsKey(x.To.Value)).ToDictionary(x => x.Key);
            context.PurchaseInvoices = objects.Get(entityId).OfType<PurchaseInvoice>().ToDictionary(x => x.Key);
            // Same rule for debit notes: they need a loaded supplier, so Suppliers must be filled
            // first.
            context.DebitNotes = objects.Get(entityId).OfType<DebitNote>().Where(x => x.Supplier.HasValue && context.Suppliers.ContainsKey(x.Supplier.Value)).ToDictionary(x => x.Key);
            context.Employees = objects.Get(entityId).OfType<Employee>().ToDictionary(x => x.Key);
            context.BankAccounts = objects.Get(entityId).OfType<BankAccount>().ToDictionary(x => x.Key);
            context.CashAccounts = objects.Get(entityId).OfType<CashAccount>().ToDictionary(x => x.Key);
            context.GeneralLedgerAccounts = objects.Get(entityId).OfType<GeneralLedgerAccount>().ToDictionary(x => x.Key);
            context.ExpenseClaimsPayers = objects.Get(entityId).OfType<ExpenseClaimsPayer>().ToDictionary(x => x.Key);
            context.CapitalAccounts = objects.Get(entityId).OfType<CapitalAccount>().ToDictionary(x => x.Key);
            context.CapitalSubaccounts = objects.Get(entityId).OfType<CapitalSubaccount>().ToDictionary(x => x.Key);
            context.InventoryItems = objects.Get(entityId).OfType<InventoryItem>().ToDictionary(x => x.Key);
            context.FixedAssets = objects.Get(entityId).OfType<FixedAsset>().ToDictionary(x => x.Key);
            context.IntangibleAssets = objects.Get(entityId).OfType<IntangibleAsset>().ToDictionary(x => x.Key);
            context.ControlAccounts = objects.Get(entityId).OfType<ControlAccount>().ToDictionary(x => x.Key);
            // Tax codes come from TaxCodes.GetTaxCodes rather than a plain type filter, and are
            // keyed by their own Key.
            context.TaxCodes = TaxCodes.GetTaxCodes(objects, entityId).ToDictionary(x => x.Key, x => x);
            context.PayslipEarningsItems = objects.Get(entityId).OfType<PayslipEarningsItem>().ToDictionary(x => x.Key);
            context.PayslipDeductionItems = objects.Get(entityId).OfType<PayslipDeductionItem>().ToDictionary(x => x.Key);
            context.PayslipContributionItems = objects.Get(entityId).OfType<PayslipContributionItem>().ToDictionary(x => x.Key);
            context.InventoryKits = objects.Get(entityId).OfType<InventoryKit>().ToDictionary(x => x.Key);
            context.TrackingCodes = objects.Get(entityId).OfType<TrackingCode>().ToDictionary(x => x.Key);
            context.BillableExpenses = objects.Get(entityId).OfType<BillableExpense>().ToDictionary(x => x.Key);
            context.Receipts = objects.Get(entityId).OfType<Receipt>().ToDictionary(x => x.Key);
            context.Payments = objects.Get(entityId).OfType<Payment>().ToDictionary(x => x.Key);
            context.Transfers = objects.Get(entityId).OfType<Transfer>().ToDictionary(x => x.Key);
            // SingleOrDefault throws if more than one start-date record carries this key; with no
            // record or no date, StartDate stays null.
            var startDateRecord = objects.Get(entityId).OfType<Manager.Model.StartDate>().SingleOrDefault(x => x.Key == Serialization.StartDate);
            if (startDateRecord != null && startDateRecord.Date.HasValue)
                context.StartDate = startDateRecord.Date.Value;
            var preferenceRecord = objects.Get(entityId).OfType<Manager.Model.BaseCurrency>().SingleOrDefault(x => x.Key == Serialization.BaseCurrency);
            // The stored base currency is accepted only if it is one of the in-built Currencies;
            // otherwise BaseCurrency stays null, no currency maps or rates are built below, and
            // every rate later reads as 1.
            if ((preferenceRecord != null) && preferenceRecord.Currency.HasValue && context.Currencies.ContainsKey(preferenceRecord.Currency.Value))
                context.BaseCurrency = preferenceRecord.Currency.Value;
            if (context.BaseCurrency != null)
            {
                // Accounts with no currency of their own are treated as base currency. Add throws
                // if the same Guid appears as a key in two of these collections.
                foreach (var account in context.Customers.Values)
                    context.ForeignCurrencyAccounts.Add(account.Key, account.Currency ?? context.BaseCurrency.Value);
                foreach (var account in context.Suppliers.Values)
                    context.ForeignCurrencyAccounts.Add(account.Key, account.Currency ?? context.BaseCurrency.Value);
                foreach (var account in context.Employees.Values)
                    context.ForeignCurrencyAccounts.Add(account.Key, account.Currency ?? context.BaseCurrency.Value);
                foreach (var account in context.BankAccounts.Values)
                    context.ForeignCurrencyAccounts.Add(account.Key, account.Currency ?? context.BaseCurrency.Value);
                foreach (var account in context.CashAccounts.Values)
                    context.ForeignCurrencyAccounts.Add(account.Key, account.Currency ?? context.BaseCurrency.Value);
                foreach (var account in context.GeneralLedgerAccounts.Values)
                    context.ForeignCurrencyAccounts.Add(account.Key, account.Currency ?? context.BaseCurrency.Value);
                // Invoices inherit the currency already recorded for their customer, so customers
                // must be mapped first; invoices with no or unknown To get no entry and later fall
                // back to base currency.
                foreach (var account in context.SalesInvoices.Values.Where(x => x.To.HasValue && context.Customers.ContainsKey(x.To.Value)))
                    context.ForeignCurrencyAccounts.Add(account.Key, context.ForeignCurrencyAccounts[account.To.Value]);
                // Purchase invoices take their supplier's currency in the same way, relying on the
                // supplier loop above.
                foreach (var account in context.PurchaseInvoices.Values.Where(x => x.From.HasValue && context.Suppliers.ContainsKey(x.From.Value)))
                    context.ForeignCurrencyAccounts.Add(account.Key, context.ForeignCurrencyAccounts[account.From.Value]);
                // Keys are copied to an array so values can be rewritten while looping; any
                // currency not among the in-built ones is replaced with the base currency.
                foreach (var key in context.ForeignCurrencyAccounts.Keys.ToArray())
                    if (!context.Currencies.ContainsKey(context.ForeignCurrencyAccounts[key]))
                        context.ForeignCurrencyAccounts[key] = context.BaseCurrency.Value;
            }
            if (context.BaseCurrency != null)
            {
                // Every in-built currency gets a first rate dated DateTime.MinValue, so the lookup
                // in GetExchangeRate finds an entry for any date.
                foreach (var currency in Manager.Model.Master.Currencies.Values)
                {
                    context.ExchangeRates.Add(currency.Key, new List<Tuple<DateTime, Decimal>>());
                    var exchangeRate = currency.ExchangeRate;
                    // Rates are made relative to the base currency: with a base rate of 2 and a
                    // currency rate of 1 the stored rate is 0.5.
                    var baseRate = context.Currencies[context.BaseCurrency.Value].ExchangeRate;
                    int decimalPlaces = 4;
                    // When the base rate is exactly 1 the currency's own rate is used unrounded.
                    if (baseRate != 1)
                        exchangeRate = Math.Round(currency.ExchangeRate / baseRate, decimalPlaces);
                    // Adds decimal places until rounding no longer yields zero: a relative rate of
                    // 0.00003 rounds to 0 at 4 places and to 0.00003 at 5.
                    while (exchangeRate == 0)
                    {
                        decimalPlaces++;
                        exchangeRate = Math.Round(currency.ExchangeRate / baseRate, decimalPlaces);
                    }
                    context.ExchangeRates[currency.Key].Add(new Tuple<DateTime, Decimal>(DateTime.MinValue, exchangeRate));
                }
                // User-entered rates are appended in date order after the seed, keeping each list
                // sorted; when two entries share a date the later one is appended last and wins
                // the lookup.
                foreach (var entry in objects.Get(entityId).OfType<ExchangeRates>().OrderBy(x => x.Date))
                {
                    // Missing or zero rates are skipped, so the earlier rate stays in effect.
                    if (entry.Rates != null)
                        foreach (var er in entry.Rates)
                            if (er.Rate.HasValue && er.Rate.Value != 0)
                                context.ExchangeRates[er.Currency].Add(new Tuple<DateTime, Decimal>(entry.Date, er.Rate.Value));
                }
            }
            return context;
        }

        /// <summary>
        /// Mutable working set returned by GetGeneralLedgerContext; its rate cache fills up as
        /// dates are asked for.
        /// </summary>
        public sealed class Context
        {
            /// <summary>
            /// Built per instance from the in-built currency list; it decides which currency keys
            /// count as valid.
            /// </summary>
            public Dictionary<Guid, Manager.Model.Master.Currencies.InBuiltCurrency> Currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x);
            /// <summary>
            /// Memo of resolved rates, currency to exact date to rate, filled lazily by
            /// GetExchangeRate.
            /// </summary>
            private Dictionary<Guid, Dictionary<DateTime, Decimal>> ExchangeRatesCache = new Dictionary<Guid, Dictionary<DateTime, decimal>>();
            /// <summary>
            /// Per currency, a date-ordered list of effective date and rate, starting with the
            /// DateTime.MinValue seed.
            /// </summary>
            public Dictionary<Guid, List<Tuple<DateTime, Decimal>>> ExchangeRates = new Dictionary<Guid, List<Tuple<DateTime, decimal>>>();
            /// <summary>
            /// Maps a customer, supplier, employee, bank, cash or ledger account, or an invoice, to
            /// the currency it is held in.
            /// </summary>
            public Dictionary<Guid, Guid> ForeignCurrencyAccounts = new Dictionary<Guid, Guid>();

            public Dictionary<Guid, SalesInvoice> SalesInvoices;
            public Dictionary<Guid, PurchaseInvoice> PurchaseInvoices;
            public Dictionary<Guid, Customer> Customers;
            public Dictionary<Guid, Supplier> Suppliers;
            public Dictionary<Guid, DebitNote> DebitNotes;
            public Dictionary<Guid, CreditNote> CreditNotes;
            public Dictionary<Guid, Employee> Employees;
            public Dictionary<Guid, BankAccount> BankAccounts;
            public Dictionary<Guid, CashAccount> CashAccounts;
            public Dictionary<Guid, GeneralLedgerAccount> GeneralLedgerAccounts;
            public Dictionary<Guid, ExpenseClaimsPayer> ExpenseClaimsPayers;
            public Dictionary<Guid, CapitalAccount> CapitalAccounts;
            public Dictionary<Guid, CapitalSubaccount> CapitalSubaccounts;
            public Dictionary<Guid, InventoryItem> InventoryItems;
            public Dictionary<Guid, FixedAsset> FixedAssets;
            public Dictionary<Guid, IntangibleAsset> IntangibleAssets;
            public Dictionary<Guid, ControlAccount> ControlAccounts;
            public Dictionary<Guid, InventoryKit> InventoryKits;
            public Dictionary<Guid, BillableExpense> BillableExpenses;
            public Dictionary<Guid, Receipt> Receipts;
            public Dictionary<Guid, Payment> Payments;
            public Dictionary<Guid, Transfer> Transfers;
            /// <summary>
            /// Null means single-currency mode: rates are 1 and the populate methods copy amounts
            /// unchanged.
            /// </summary>
            public Guid? BaseCurrency;
            public Dictionary<Guid, TaxCodes.Item> TaxCodes;
            public Dictionary<Guid, PayslipEarningsItem> PayslipEarningsItems;
            public Dictionary<Guid, PayslipDeductionItem> PayslipDeductionItems;
            public Dictionary<Guid, PayslipContributionItem> PayslipContributionItems;
            public Dictionary<Guid, TrackingCode> TrackingCodes;
            public DateTime? StartDate;

            /// <summary>
            /// Uses the given currency's decimal places, else the base currency's, else 2;
            /// AwayFromZero turns 2.345 into 2.35 instead of the banker's 2.34.
            /// </summary>
            public decimal Round(decimal value, Guid? currency)
            {
                int decimalPlaces = 2;
                if (currency != null)
                    decimalPlaces = Currencies[currency.Value].DecimalPlaces;
                else if (BaseCurrency != null)
                    decimalPlaces = Currencies[BaseCurrency.Value].DecimalPlaces;
                return Math.Round(value, decimalPlaces, MidpointRounding.AwayFromZero);
            }

            /// <summary>
            /// Returns units of the currency per one base unit, so callers divide by it to reach
            /// base: 100 at a rate of 0.5 is 200 in base.
            /// </summary>
            public decimal GetExchangeRate(Guid? currency, DateTime date)
            {
                if (BaseCurrency == null)
                    return 1;
                if (currency == null)
                    return 1;
                if (BaseCurrency.Value == currency.Value)
                    return 1;

                // The cache is keyed by exact DateTime, so two times on the same day are looked up
                // and stored separately.
                if (!ExchangeRatesCache.ContainsKey(currency.Value))
                    ExchangeRatesCache.Add(currency.Value, new Dictionary<DateTime, decimal>());

                if (!ExchangeRatesCache[currency.Value].ContainsKey(date))
                {
                    // Picks the last entry dated on or before the date, i.e. the rate in effect
                    // then; the MinValue seed means an early date still finds one.
                    var rate = ExchangeRates[currency.Value]
                        .Last(x => x.Item1 <= date);
                    ExchangeRatesCache[currency.Value].Add(date, rate.Item2);
                }

                var r = ExchangeRatesCache[currency.Value][date];
                // Anything under 0.000001, including zero or a negative rate, comes back as
                // 0.000000001, so dividing by the result never divides by zero.
                if (r < 0.000001M)
                    r = 0.000000001M;
                return r;
            }

            /// <summary>
            /// Sets AccountCurrency and AccountAmount from the transaction amount, converting
            /// across currencies through the base currency when the account is held in a different
            /// currency.
            /// </summary>
            public Transaction PopulateAccountAmount(Transaction transaction)
            {
                // Without a base currency both currencies are cleared and the amount is copied as
                // is.
                if (BaseCurrency == null)
                {
                    transaction.TransactionCurrency = null;
                    transaction.AccountCurrency = null;
                    transaction.AccountAmount = transaction.TransactionAmount;
                    return transaction;
                }
                // An unknown transaction currency is dropped and then treated as base currency.
                if (transaction.TransactionCurrency.HasValue && !Currencies.ContainsKey(transaction.TransactionCurrency.Value))
                    transaction.TransactionCurrency = null;
                transaction.TransactionCurrency = transaction.TransactionCurrency ?? BaseCurrency.Value;

                // Control accounts stand for a sub-ledger, so the currency lookup switches to the
                // invoice, customer, supplier, employee, cash or bank record behind them; other
                // accounts are looked up by their own key.
                var forex = (Guid?)transaction.Account;
                if ((forex == ChartOfAccounts.AccountsReceivable))
                    forex = transaction.SalesInvoice;
                else if (forex == ChartOfAccounts.AccountsPayable)
                    forex = transaction.PurchaseInvoice;
                else if (forex == ChartOfAccounts.CustomerCredits)
                    forex = transaction.Customer;
                else if (forex == ChartOfAccounts.BillableExpensesAssetAccount)
                    forex = transaction.Customer;
                else if (forex == ChartOfAccounts.SupplierCredits)
                    forex = transaction.Supplier;
                else if (forex == ChartOfAccounts.EmployeeClearingAccount)
                    forex = transaction.Employee;
                else if (forex == ChartOfAccounts.CashOnHand)
                    forex = transaction.CashAccount;
                else if (forex == ChartOfAccounts.CashAtBank)
                    forex = transaction.BankAccount;
                else if (forex == ChartOfAccounts.BillableTimeUnbilled)
                    forex = transaction.Customer;

                if (forex.HasValue && ForeignCurrencyAccounts.ContainsKey(forex.Value))
                {
                    transaction.AccountCurrency = ForeignCurrencyAccounts[forex.Value];
                    // Same currency on both sides needs no conversion; a ProposedAccountAmount
                    // otherwise overrides the computed figure.
                    if (transaction.AccountCurrency.Value == transaction.TransactionCurrency.Value)
                        transaction.AccountAmount = transaction.TransactionAmount;
                    else if (transaction.ProposedAccountAmount != null)
                        transaction.AccountAmount = transaction.ProposedAccountAmount.Value;
                    else
                    {
                        // Converts to base, rounds to base decimals, then into the account
                        // currency: 100 at rate 0.5 becomes 200 base, and at an account rate of 2
                        // that is 400.
                        var exchangeRate = GetExchangeRate(transaction.TransactionCurrency.Value, transaction.Date);
                        var v = Round(transaction.TransactionAmount / exchangeRate, BaseCurrency);
                        transaction.AccountAmount = Round(v * GetExchangeRate(transaction.AccountCurrency.Value, transaction.Date), transaction.AccountCurrency);
                    }
                }
                else
                {
                    // A key with no currency mapping is taken to be a base-currency account.
                    transaction.AccountCurrency = BaseCurrency.Value;
                    transaction.AccountAmount = Round(transaction.TransactionAmount / GetExchangeRate(transaction.TransactionCurrency.Value, transaction.Date), transaction.AccountCurrency);
                }

                return transaction;
            }

            /// <summary>
            /// Fills BaseAmount and BaseTaxAmount; without a base currency both equal the
            /// transaction figures.
            /// </summary>
            public Transaction PopulateBaseAmount(Transaction transaction)
            {
                if (BaseCurrency == null)
                {
                    transaction.BaseAmount = transaction.TransactionAmount;
                    if (transaction.TransactionTaxAmounts != null)
                    {
                        transaction.BaseTaxAmount = transaction.TransactionTaxAmounts.Sum(x => x);
                    }
                    return transaction;
                }
                // Needs TransactionCurrency set, which PopulateAccountAmount guarantees when a
                // base currency exists.
                var exchangeRate = GetExchangeRate(transaction.TransactionCurrency.Value, transaction.Date);
                transaction.BaseAmount = Round(transaction.TransactionAmount / exchangeRate, BaseCurrency);
                if (transaction.TransactionTaxAmounts != null)
                {
                    // Each tax amount is converted and rounded before summing: two amounts of 0.01
                    // at rate 2 give 0.01 each, 0.02 in all, while converting the 0.02 total would
                    // give 0.01.
                    transaction.BaseTaxAmount = transaction.TransactionTaxAmounts.Sum(x =>
                    {
                        return Round(x / exchangeRate, BaseCurrency);
                    });
                }
                return transaction;
            }

            /// <summary>
            /// Returns the transaction itself first, followed by one tax-liability line per
            /// non-zero tax component; the original is reduced by those components, so its amount
            /// is treated as tax-inclusive.
            /// </summary>
            public Transaction[] CalculateTaxes(Transaction transaction)
            {
                if (transaction.Tax == null)
                    return new[] { transaction };
                // A tax code not found in TaxCodes is cleared rather than applied.
                if (!TaxCodes.ContainsKey(transaction.Tax.Value))
                {
                    transaction.Tax = null;
                    return new[] { transaction };
                }
                // These system and balance accounts never carry tax; the code is removed and the
                // transaction returned alone.
                if (transaction.Account == ChartOfAccounts.AccountsPayable || transaction.Account == ChartOfAccounts.AccountsReceivable || transaction.Account == ChartOfAccounts.CashAtBank || transaction.Account == ChartOfAccounts.TaxLiability || transaction.Account == ChartOfAccounts.RetainedEarnings || transaction.Account == ChartOfAccounts.FixedAssetsAccumulatedDepreciation || transaction.Account == ChartOfAccounts.CurrencyGainLoss || transaction.Account == ChartOfAccounts.CustomerCredits || transaction.Account == ChartOfAccounts.FixedAssetDepreciation || transaction.Account == ChartOfAccounts.CapitalAccounts || transaction.Account == ChartOfAccounts.SupplierCredits || transaction.Account == ChartOfAccounts.PayrollLiabilities || transaction.Account == ChartOfAccounts.WagesAndSalaries || transaction.Account == ChartOfAccounts.EmployeeClearingAccount || transaction.Account == ChartOfAccounts.CashOnHand)
                {
                    transaction.Tax = null;
                    return new[] { transaction };
                }
                var tax = TaxCodes[transaction.Tax.Value];
                // A zero payable rate leaves the transaction unchanged, Tax still set and
                // TransactionTaxAmounts untouched.
                if (tax.GetPayableRateRate() == 0)
                    return new[] { transaction };
                var transactions = new List<Transaction>();
                transactions.Add(transaction);
                var transactionTaxAmounts = new List<decimal>();
                // Tax amounts are rounded to the transaction currency's digits.
                var decimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits(transaction.TransactionCurrency);
                foreach (var payableTax in tax.CalculatePayableTaxAmounts(transaction.TransactionAmount, decimalDigits))
                    if (payableTax.Item2 != 0)
                    {
                        // Each component is taken off the original: 110 with a single 10 component
                        // leaves 100 plus a 10 tax line.
                        transaction.TransactionAmount -= payableTax.Item2;
                        transactionTaxAmounts.Add(payableTax.Item2);
                        // The tax line shares the original's Key and copies its date, currency and
                        // descriptive fields.
                        transactions.Add(new Transaction
                        {
                            TaxComponent = payableTax.Item1,
                            Key = transaction.Key,
                            IsTaxTransaction = true,
                            Account = ChartOfAccounts.TaxLiability,
                            TransactionAmount = payableTax.Item2,
                            TransactionCurrency = transaction.TransactionCurrency,
                            Date = transaction.Date,
                            Description = transaction.Description,
                            Reference = transaction.Reference,
                            Type = transaction.Type,
                            Contact = transaction.Contact,
                            IsCashTransaction = transaction.IsCashTransaction
                        });
                    }
                // These amounts feed BaseTaxAmount in PopulateBaseAmount; if every component was
                // zero the array is empty.
                transaction.TransactionTaxAmounts = transactionTaxAmounts.ToArray();
                return transactions.ToArray();
            }
        }
    }
}
