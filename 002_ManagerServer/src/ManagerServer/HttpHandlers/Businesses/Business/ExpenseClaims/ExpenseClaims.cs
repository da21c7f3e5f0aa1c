/*
 * Lists a file's expense claims as a table, newest first, one row per claim. GetColumns and
 * GetRows both read the custom fields from GetCustomFields, so the extra columns and the extra
 * cells come out in the same order and line up. Each row's payers, description and amount are
 * worked out from the claim's transaction lines. Every row and the title button open
 * ExpenseClaimForm with this page as the referrer.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.ExpenseClaims
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The Expense claims tab: each claim with its date, payers, description, custom fields shown on the list and total.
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

        /// <summary>
        /// Expense-claim custom fields flagged to show on the list, sorted by Position then Name;
        /// columns and cells both depend on this one order.
        /// </summary>
        CustomField[] GetCustomFields()
        {
            return Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Manager.Serialization.ExpenseClaim && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
        }

        protected override Column[] GetColumns()
        {
            var columns = new List<Column>
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Payer },
                new Column { Name = Strings.Description, IsOptional = true },
            };
            columns.AddRange(GetCustomFields().Select(x => new Column { Name = x.Name }));
            columns.Add(new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true, Sum = true });
            return columns.ToArray();
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            // Payers by key, so each line's payer can be looked up; ToDictionary throws if two
            // payers share a key.
            var payers = Objects.Get(FileID.Value).OfType<ExpenseClaimsPayer>().ToDictionary(x => x.Key);
            var customFields = GetCustomFields();

            return Objects.Get(FileID.Value).OfType<ExpenseClaim>()
                .OrderByDescending(x => x.Date)
                .Select(x =>
                {
                    // A null Lines array becomes empty and null lines are dropped, so the joins
                    // and the sum below never meet null.
                    var lines = (x.Lines ?? new TransactionLine[0]).Where(y => y != null).ToArray();
                    // Payer names are distinct and in line order, skipping lines whose payer is
                    // unset or not found; the description joins only non-blank line descriptions.
                    var cells = new List<Cell>
                    {
                        new Cell { Value = x.Date },
                        new Cell { Value = string.Join(", ", lines.Where(y => y.ExpenseClaimPayer.HasValue && payers.ContainsKey(y.ExpenseClaimPayer.Value)).Select(y => payers[y.ExpenseClaimPayer.Value].Name).Distinct()) },
                        new Cell { Value = string.Join(", ", lines.Select(y => y.Description).Where(y => !string.IsNullOrWhiteSpace(y))) },
                    };
                    // One cell per list custom field, in GetCustomFields order; a claim lacking
                    // that field, or with no CustomFields at all, gets an empty cell.
                    cells.AddRange(customFields.Select(y => new Cell { Value = x.CustomFields != null && x.CustomFields.ContainsKey(y.Key) ? x.CustomFields[y.Key] : null }));
                    // A line with no Qty counts once: Amount 12.50 with Qty 2 adds 25, and with no
                    // Qty adds 12.50; the total is shown in the base currency.
                    cells.Add(new Cell { Value = new CurrencyAmount(lines.Sum(y => y.Amount * (y.Qty ?? 1)), baseCurrency) });
                    return new Row { Edit = new ExpenseClaimForm { FileID = FileID, Key = x.Key, Referrer = referrer }, Cells = cells.ToArray() };
                })
                .ToArray();
        }
    }
}
