/*
 * Builds a currency gains and losses report as at Date, with one group per foreign currency
 * holding an opening balance, that day's entries and a closing balance. Accrual-basis ledger
 * transactions up to Date whose account currency differs from the base currency are read once and
 * then filtered per currency. Each row shows the foreign amount, an implied rate (foreign divided
 * by base, four decimals) and the base amount. The closing rate cell links to the exchange rate
 * form for Date.
 */
using System;
using ManagerServer.Extensions;
using System.Linq;
using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;
using Manager.Query;
using MTransaction = Manager.Query.Transaction;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ExchangeRates;
using Manager.Model.Master;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.ChangesInForeignExchangeRates
{
    internal sealed class ChangesInForeignExchangeRates : Report.Report
    {
        public override string Name { get { return Manager.Globalization.Strings.CurrencyGainsLosses; } }
        /// <summary>
        /// The cut-off is inclusive: transactions on or before Date are read, and those exactly on
        /// it are itemised.
        /// </summary>
        public DateTime Date;

        public override Report.ViewModel GetViewModel()
        {
            var referrer = ToReferrer();
            var report = new Report.ViewModel()
            {
                Title = Manager.Globalization.Strings.CurrencyGainsLosses,
                Subtitle = string.Format(Manager.Globalization.Strings.As_at_XXX, Date.ToLocalShortDisplayString()),
            };
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, Manager.Model.Enums.AccountingBasis.Accrual)
                .Where(x => x.Date <= Date && x.AccountCurrency.HasValue && x.AccountCurrency.Value != baseCurrency.Value)                
                .ToArray();
            // Indexing this master list throws if a transaction carries a currency key it does not
            // contain.
            var currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key);
            // Only foreign currencies with at least one transaction up to Date get a group.
            var currencyGroups = transactions.Where(x => x.AccountCurrency.HasValue).Select(x => x.AccountCurrency.Value).Distinct().Where(x => x != baseCurrency.Value).Select(x => currencies[x]).ToArray();
            var context = GeneralLedgerContext.GetGeneralLedgerContext(Objects, FileID.Value);
            // Records are grouped by date before ToDictionary, which avoids a duplicate-key
            // exception when several exchange rate records share a date. The first record's key is
            // kept.
            var exchangeRateDates = Objects.Get<Manager.Model.ExchangeRates>(FileID.Value).OfType<Manager.Model.ExchangeRates>().GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x.First().Key);
            // The first two columns hide group totals, so only the base-currency column is
            // totalled per currency.
            report.Columns.Add(new Report.Column() { Name = Manager.Globalization.Strings.Amount, NumberStyle = NumberStyle.CurrencyParentheses, ShowZero = true, HideGroupTotal = true });
            report.Columns.Add(new Report.Column() { Name = Manager.Globalization.Strings.ExchangeRate, NumberStyle = NumberStyle.Quantity, ShowZero = true, HideGroupTotal = true });
            report.Columns.Add(new Report.Column() { Name = currencies[baseCurrency.Value].Code, NumberStyle = NumberStyle.CurrencyParentheses, ShowZero = true, Total = true, IsBold = true });
            report.ShowZeroes = true;
            foreach(var c in currencyGroups)
            {
                var t = transactions.Where(x => x.AccountCurrency == c.Key);
                var gr = new GroupRow()
                {
                    Name = c.Code,
                    Total = true,
                    TotalLabel = Manager.Globalization.Strings.CurrencyGainsLosses,
                };
                // This is the foreign balance from transactions strictly before Date. When it is
                // zero, the opening row is omitted.
                var opening = t.Where(x => x.Date < Date).Sum(x => x.AccountAmount);
                if(opening != 0m)
                {
                    var fbAmount = t.Where(x => x.Date < Date).Sum(x => x.BaseAmount);
                    // The rate is foreign per base, rounded to four places away from zero, and
                    // null when the base sum is zero. For example, an opening of -1000 with a base
                    // of -800 gives 1.25, and after negation the row shows 1000, 1.25 and 800.
                    decimal? rate = (opening == 0m || fbAmount == 0m) ? (decimal?)null : Math.Round(opening / fbAmount, 4, MidpointRounding.AwayFromZero);
                    gr.Rows.Add(new Row()
                    {
                        Name = Manager.Globalization.Strings.Opening_balance,
                        Cells = {
                                new Cell(){ Value = -1m * opening },
                                new Cell(){ Value = rate },
                                new Cell(){ Value = -1m * fbAmount },
                            }
                    });
                }                
                // Automatic entries dated on Date are excluded from the itemised lines.
                foreach (var transaction in t.Where(x => x.Date == Date && !x.IsAutomaticEntry && x.AccountCurrency.HasValue))
                {
                    decimal? rate = null;
                    // Both amounts must be nonzero. A zero base would divide by zero, and
                    // otherwise the rate cell stays empty instead of showing 0.
                    if(transaction.BaseAmount != 0 && transaction.AccountAmount != 0)
                    {
                        rate = Math.Round(transaction.AccountAmount / transaction.BaseAmount, 4, MidpointRounding.AwayFromZero);
                    }     
                    gr.Rows.Add(new Row()
                    {
                        Name = transaction.GetTypeDisplayName(),
                        Cells =
                            {
                                new Cell(){ Value = -1m * transaction.AccountAmount, HttpHandler = transaction.GetUrl(FileID.Value, referrer) },
                                new Cell(){ Value = rate },
                                new Cell(){ Value = -1m * transaction.BaseAmount }
                            }
                    });
                }                
                // A closing row appears only while a foreign balance remains. Its cells are
                // unnegated sums over all transactions up to Date, including automatic entries.
                if (t.Sum(x => x.AccountAmount) != 0m)
                {
                    // The handler opens the existing exchange rate record for Date when there is
                    // one. Otherwise it opens a new form prefilled with Date.
                    var handler = !exchangeRateDates.ContainsKey(Date) ? new ExchangeRateForm()
                    {
                        FileID = FileID,
                        Date = Date,
                        Referrer = referrer,
                    } : new ExchangeRateForm()
                    {
                        FileID = FileID,
                        Key = exchangeRateDates[Date],
                        Referrer = referrer,
                    };
                    // Unlike the rows above, the closing rate comes from the ledger context for
                    // Date instead of being derived from the amounts.
                    gr.Rows.Add(new Row()
                    {
                        Name = Manager.Globalization.Strings.Closing_balance,
                        Cells =
                            {
                                new Cell(){ Value = t.Sum(x => x.AccountAmount) },
                                new Cell(){ Value = context.GetExchangeRate(c.Key, Date), HttpHandler = handler },
                                new Cell(){ Value = t.Sum(x => x.BaseAmount) },
                            }
                    });
                }
                report.Rows.Add(gr);
            }
            return report;
        }
    }
}
