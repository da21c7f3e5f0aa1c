/*
 * Lists the file's sales quotes, newest first, as table rows, adds a column for each sales-quote
 * custom field marked for the list, and offers a button to create a quote. GetRows looks customers
 * up through a dictionary and reads one general-ledger context for all rows, and that context also
 * supplies the base currency. Each quote's total is worked out from its lines taken as ledger
 * transactions.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesQuotes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Query;
    using ManagerServer.Extensions;

    // The Sales quotes tab: each quote with its date, number, customer, summary and total.
    sealed class SalesQuotes : Table2
    {
        protected override string GetTitle()
        {
            return Strings.SalesQuotes;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Strings.NewSalesQuote, HttpHandler = new SalesQuoteForm { FileID = FileID, Referrer = new SalesQuoteView { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true } }
            };
        }

        CustomField[] GetCustomFields()
        {
            // Ordered by Position, then by Name; GetColumns and GetRows both call this, which
            // keeps the cells lined up with the columns.
            return Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.SalesQuote && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
        }

        protected override Column[] GetColumns()
        {
            var columns = new List<Column>
            {
                new Column { Name = Strings.Issue_date, Type = typeof(DateTime) },
                new Column { Name = "#", Type = typeof(int) },
                new Column { Name = Strings.Customer },
                new Column { Name = Strings.Description, IsOptional = true },
            };
            columns.AddRange(GetCustomFields().Select(x => new Column { Name = x.Name }));
            columns.Add(new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true });
            return columns.ToArray();
        }

        protected override Row[] GetRows()
        {
            var customFields = GetCustomFields();
            var referrer = ToReferrer();
            var objects = Objects.Get(FileID.Value);
            // ToDictionary throws if two customers share a key.
            var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);
            // One context is shared by every row's total and currency.
            var context = GeneralLedgerContext.GetGeneralLedgerContext(Objects, FileID.Value);

            // Quotes are sorted by issue date, then by reference padded with zeros to ten
            // characters so that numbers compare by value. "10" becomes "0000000010" and comes
            // before "9" ("0000000009") in this descending order, and a null reference pads to all
            // zeros, so it sorts last within its date.
            return objects.OfType<SalesQuote>()
                .OrderByDescending(x => x.IssueDate)
                .ThenByDescending(x => (x.Reference ?? "").PadLeft(10, '0'))
                .Select(x =>
                {
                    // Null when the quote has no customer, or when its key names no customer in
                    // the file.
                    var customer = x.To.HasValue && customers.ContainsKey(x.To.Value) ? customers[x.To.Value] : null;
                    var cells = new List<Cell>
                    {
                        new Cell { Value = x.IssueDate },
                        new Cell { Value = x.Reference },
                        new Cell { Value = customer == null ? null : customer.Name },
                        new Cell { Value = x.QuoteSummary },
                    };
                    cells.AddRange(customFields.Select(y => new Cell { Value = x.CustomFields != null && x.CustomFields.ContainsKey(y.Key) ? x.CustomFields[y.Key] : "" }));
                    // the quote's lines post as credits (SalesQuoteExtensions): its total is their sum negated
                    var total = -x.GetLinesAsTransactions(context).Sum(y => y.TransactionAmount);
                    // Uses the customer's currency, or the base currency when the customer has
                    // none; when there is no base currency or no customer, the base currency is
                    // used as it is, which may be null.
                    cells.Add(new Cell { Value = new CurrencyAmount(total, context.BaseCurrency.HasValue && customer != null ? customer.Currency ?? context.BaseCurrency : context.BaseCurrency) });

                    return new Row
                    {
                        Edit = new SalesQuoteForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        View = new SalesQuoteView { FileID = FileID, Key = x.Key },
                        Cells = cells.ToArray()
                    };
                })
                .ToArray();
        }
    }
}
