/*
 * Lists the file's credit notes, newest first, with issue date, reference, customer, any custom
 * fields marked for the list, and an amount taken from the accrual ledger. GetColumns and GetRows
 * both use GetCustomFields, so custom columns and cells line up. Each row links to the view and
 * the edit form, and CreditNote is the exportable type.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CreditNotes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // The Credit notes tab.
    sealed class CreditNotes : Table2
    {
        protected override string GetTitle()
        {
            return Strings.CreditNotes;
        }

        protected override Type GetExportableType()
        {
            return typeof(CreditNote);
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // The new note's form gets a keyless CreditNoteView referrer together with
            // AppendKeyToReferrer.
            return new[]
            {
                new TitleButton { Name = Strings.NewCreditNote, HttpHandler = new CreditNoteForm { FileID = FileID, Referrer = new CreditNoteView { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true } }
            };
        }

        /// <summary>
        /// Filtered to the CreditNote type and DisplayOnList, and ordered by position then name.
        /// Both callers rely on this order matching column to cell.
        /// </summary>
        CustomField[] GetCustomFields()
        {
            var type = Manager.Serialization.GetGuidByType(typeof(CreditNote));
            return Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == type && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
        }

        protected override Column[] GetColumns()
        {
            // The column order here (date, reference, customer, custom fields, amount) must match
            // the cell order in GetRows.
            var columns = new List<Column>
            {
                new Column { Name = Strings.Issue_date, Type = typeof(DateTime) },
                new Column { Name = Strings.Reference, Type = typeof(int) },
                new Column { Name = Strings.Customer },
            };
            columns.AddRange(GetCustomFields().Select(x => new Column { Name = x.Name }));
            columns.Add(new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true, Sum = true });
            return columns.ToArray();
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            var customFields = GetCustomFields();
            // ToDictionary throws if two customers share a key.
            var customers = Objects.Get(FileID.Value).OfType<Customer>().ToDictionary(x => x.Key);

            // the amount of a credit note: what it credits to the customer, as the ledger posts it
            var amounts = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Type == Manager.Query.TransactionType.CreditNote && x.Account == ChartOfAccounts.CustomerCredits && x.Key.HasValue)
                .GroupBy(x => x.Key.Value)
                .ToDictionary(x => x.Key, x => -x.Sum(y => y.TransactionAmount));

            // Newest issue date first; notes on the same date are ordered by reference,
            // descending.
            return Objects.Get(FileID.Value).OfType<CreditNote>()
                .OrderByDescending(x => x.IssueDate)
                .ThenByDescending(x => x.Reference)
                .Select(x =>
                {
                    // Null when To is unset or unknown, which leaves the customer cell empty.
                    var customer = x.To.HasValue && customers.ContainsKey(x.To.Value) ? customers[x.To.Value] : null;
                    // The same currency rule as the view: the customer's currency if set, else the
                    // base currency. A null base currency stays null.
                    var currency = baseCurrency.HasValue && customer != null ? customer.Currency ?? baseCurrency : baseCurrency;
                    // The date cell is flagged when the issue date is after today.
                    var cells = new List<Cell>
                    {
                        new Cell { Value = x.IssueDate, IsFlagged = x.IssueDate > Manager.DateTimeWithTimeZone.Today },
                        new Cell { Value = x.Reference },
                        new Cell { Value = customer == null ? null : customer.Name },
                    };
                    // A note without a value for a field gets a null cell.
                    cells.AddRange(customFields.Select(y => new Cell { Value = x.CustomFields != null && x.CustomFields.ContainsKey(y.Key) ? x.CustomFields[y.Key] : null }));
                    // The amount is the negated sum of the note's TransactionAmount postings to
                    // customer credits, so a posting of -120 shows as 120. A note with no such
                    // postings shows 0.
                    cells.Add(new Cell { Value = new CurrencyAmount(amounts.ContainsKey(x.Key) ? amounts[x.Key] : 0, currency) });
                    return new Row
                    {
                        View = new CreditNoteView { FileID = FileID, Key = x.Key },
                        Edit = new CreditNoteForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        Cells = cells.ToArray()
                    };
                })
                .ToArray();
        }
    }
}
