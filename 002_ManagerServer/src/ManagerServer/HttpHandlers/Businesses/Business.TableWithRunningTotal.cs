/*
 * Base table for listings of dated amounts. It puts a Date column first and an Amount column last,
 * with subclass columns from GetColumns2 between them. A Balance column is added when no search
 * term or sort is active. GetRows takes the subclass rows from GetRows2, orders them newest first
 * and wraps their cells. Each running balance is found by starting from the grand total and
 * subtracting each row's amount as the rows are walked.
 */
using Manager.Globalization;
using Manager.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    abstract class TableWithRunningTotal : Table2
    {
        protected virtual Transaction[] GetTransactions()
        {
            return new Transaction[0];
        }

        protected virtual bool ShowRunningTotal()
        {
            return true;
        }

        protected sealed override Column[] GetColumns()
        {
            var list = new List<Column>();

            list.Add(new Column() { Name = Strings.Date, Type = typeof(DateTime) });
            list.AddRange(GetColumns2());
            list.Add(new Column() { Name = Strings.Amount, Type = typeof(decimal), Sum = true, IsBold = true });

            // This condition must match the one in GetRows, or rows would have one cell more or
            // fewer than there are columns.
            if (string.IsNullOrWhiteSpace(Term) && ShowRunningTotal() && SortBy == null)
                list.Add(new Column() { Name = Strings.Balance, Type = typeof(decimal) });

            return list.ToArray();
        }

        protected virtual DateTime GetMinDate()
        {
            return DateTime.MinValue;
        }

        protected virtual DateTime GetMaxDate()
        {
            return DateTime.MaxValue;
        }

        protected virtual Column[] GetColumns2()
        {
            return new Column[0];
        }

        protected virtual Row2[] GetRows2()
        {
            return new Row2[0];
        }

        protected override Row[] GetRows()
        {
            var minDate = GetMinDate();
            var maxDate = GetMaxDate();
            var rows2 = GetRows2().OrderByDescending(x => x.Date).ToArray();
            // The walk starts from the total of all amounts. For example, amounts 100, -30, 50
            // from oldest to newest are sorted 50, -30, 100 and start at 120. The rows then show
            // balances 120, 70 and 100.
            var balance = rows2.Sum(x => x.Amount.Amount);

            foreach (var item in rows2)
            {
                var list = new List<Cell>(item.Cells);

                list.Insert(0, new Cell
                {
                    Value = item.Date,
                    IsFlagged = item.Date < minDate || item.Date > maxDate
                });
                list.Add(new Cell
                {
                    Value = item.Amount,
                    IsFlagged = item.Amount.Amount < 0
                });

                if (string.IsNullOrWhiteSpace(Term) && ShowRunningTotal() && SortBy == null)
                    list.Add(new Cell
                    {
                        Value = new CurrencyAmount(balance, item.Amount.Currency),
                        IsFlagged = balance < 0
                    });

                // The amount is subtracted only after this row's cell is written, so each row
                // shows the balance as of its own date.
                balance -= item.Amount.Amount;

                item.Cells = list.ToArray();
            }

            return rows2;
        }

        public sealed class Row2 : Row
        {
            public DateTime Date;
            public CurrencyAmount Amount;
        }
    }
}
