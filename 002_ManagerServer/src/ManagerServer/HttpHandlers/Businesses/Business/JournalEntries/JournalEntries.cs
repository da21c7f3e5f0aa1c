/*
 * Lists a file's journal entries, newest first; each row opens JournalEntryView to view and
 * JournalEntryForm to edit, and shows the total of its debits.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.JournalEntries
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The Journal entries tab.
    sealed class JournalEntries : Table2
    {
        protected override string GetTitle()
        {
            return Strings.Journal_entries;
        }

        /// <summary>
        /// The new-entry button's referrer is JournalEntryView rather than this list, and it sets
        /// AppendKeyToReferrer.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Strings.NewJournalEntry, HttpHandler = new JournalEntryForm { FileID = FileID, Referrer = new JournalEntryView { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true } }
            };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Reference, IsOptional = true },
                new Column { Name = Strings.Narration },
                new Column { Name = Strings.Amount, Type = typeof(decimal) },
            };
        }

        /// <summary>
        /// Amount is the sum of debits, with a null Lines array, null lines and null debits
        /// counting 0: debits of 100 and 50 give 150. It is shown in the entry's own currency, or
        /// the base currency when the entry has none.
        /// </summary>
        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            return Objects.Get(FileID.Value).OfType<JournalEntry>()
                .OrderByDescending(x => x.Date)
                .Select(x => new Row
                {
                    View = new JournalEntryView { FileID = FileID, Key = x.Key },
                    Edit = new JournalEntryForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                    Cells = new[]
                    {
                        new Cell { Value = x.Date },
                        new Cell { Value = x.Reference },
                        new Cell { Value = x.Narration },
                        new Cell { Value = new CurrencyAmount((x.Lines ?? new TransactionLine[0]).Sum(y => y?.Debit ?? 0), x.Currency ?? baseCurrency) },
                    }
                })
                .ToArray();
        }
    }
}
