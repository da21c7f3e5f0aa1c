namespace ManagerServer.HttpHandlers.Businesses.Business.ExpenseClaims
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The Expense claims tab: each claim with its date, payers, description and total.
    sealed class ExpenseClaims : Table2
    {
        protected override string GetTitle()
        {
            return Strings.ExpenseClaims;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.NewExpenseClaim, HttpHandler = new ExpenseClaimForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Payer },
                new Column { Name = Strings.Description, IsOptional = true },
                new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true, Sum = true },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            var payers = Objects.Get(FileID.Value).OfType<ExpenseClaimsPayer>().ToDictionary(x => x.Key);

            return Objects.Get(FileID.Value).OfType<ExpenseClaim>()
                .OrderByDescending(x => x.Date)
                .Select(x =>
                {
                    var lines = (x.Lines ?? new TransactionLine[0]).Where(y => y != null).ToArray();
                    return new Row
                    {
                        Edit = new ExpenseClaimForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        Cells = new[]
                        {
                            new Cell { Value = x.Date },
                            new Cell { Value = string.Join(", ", lines.Where(y => y.ExpenseClaimPayer.HasValue && payers.ContainsKey(y.ExpenseClaimPayer.Value)).Select(y => payers[y.ExpenseClaimPayer.Value].Name).Distinct()) },
                            new Cell { Value = string.Join(", ", lines.Select(y => y.Description).Where(y => !string.IsNullOrWhiteSpace(y))) },
                            new Cell { Value = new CurrencyAmount(lines.Sum(y => y.Amount * (y.Qty ?? 1)), baseCurrency) },
                        }
                    };
                })
                .ToArray();
        }
    }
}
