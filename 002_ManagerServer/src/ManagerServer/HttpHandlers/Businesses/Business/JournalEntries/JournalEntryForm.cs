/*
 * Renders and saves the journal entry form. PreGet fills in the entry before the form is shown.
 * InnerGet writes the inputs, each bound by its data-bind expression to a property of the entry:
 * Reference, Currency, Date, Narration, Lines and Notes. BeforeCreateOrUpdate adjusts the lines
 * just before saving. When Source names an existing journal entry in the same file, that entry's
 * narration, notes, currency and lines are copied into the one being shown.
 */
using HttpFramework;
using HttpFramework.Html;
using System;
using System.Linq;
using Manager;
using ManagerServer.Extensions;
using ManagerServer.Helpers.Forms;
using Manager.Model;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.JournalEntries
{
    sealed class JournalEntryForm : Form<JournalEntry>
    {
        /// <summary>
        /// Key of an object whose content is copied into the form; null means nothing is copied.
        /// </summary>
        public Guid? Source;
        protected override string Text { get { return Strings.Journal_entry; } }

        protected override void PreGet(JournalEntry o)
        {
            // With no Key the entry is new, so it gets today's date and two empty line slots, so
            // the lines grid starts with two rows. An existing entry with null or zero lines also
            // gets two slots.
            if (!Key.HasValue)
            {
                o.Date = Manager.DateTimeWithTimeZone.Today;
                o.Lines = new TransactionLine[2];
            }
            else if (o.Lines == null || o.Lines.Length == 0)
                o.Lines = new TransactionLine[2];
            if (Source.HasValue)
            {
                // SingleOrDefault gives null when no object in the file has this key, and throws
                // if more than one does.
                Manager.Model.Object source = Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == Source.Value);
                // A source that is missing or is not a journal entry is ignored, leaving the
                // defaults set above.
                if (source != null && source is JournalEntry)
                {
                    JournalEntry journalEntry = (JournalEntry)source;
                    o.Narration = journalEntry.Narration;
                    o.Notes = journalEntry.Notes;
                    o.Currency = journalEntry.Currency;
                    // The array is assigned by reference, so the form and the source entry share
                    // the same Lines array.
                    o.Lines = journalEntry.Lines;
                }
            }
        }

        protected override DateTime? GetTransactionDate(JournalEntry o)
        {
            return o.Date;
        }

        protected override void InnerGet()
        {
            using (this.Div(style: "float: right"))
            {
                using (this.Div(@class: "form-group"))
                {
                    using (this.Label())
                        Write(Strings.Reference);
                    using (var c2 = this.Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        using (this.Span(@class: "input-group-addon"))
                            Write("#");
                        InputText(null, "form-control input-sm", style: "width: 80px; text-align: center", dataBindValue: "value: Reference");
                    }
                }
                // The currency picker is only written when a base currency exists. Its placeholder
                // shows the base currency as code, a dash, then name.
                var baseCurrency = this.GetBaseCurrency();
                if (baseCurrency != null)
                    using (Div(@class: "form-group"))
                    {
                        using (Label())
                            Write(Strings.Currency);
                        using (var c2 = Div(@class: "controls"))
                            InputHidden(null, null, null, null, "select2data: Currency", null, new[] { new Tuple<string, string>("placeholder", baseCurrency.Code + " - " + baseCurrency.Name), new Tuple<string, string>("width", "300px"), new Tuple<string, string>("autocomplete", new CurrencyAutocomplete { FileID = FileID }.ToUrl()) });
                    }
            }
            using (this.Div(@class: "form-group"))
            {
                using (this.Label())
                    Write(Strings.Date);
                using (this.Div(@class: "controls"))
                    this.InputDate("Date");
            }
            using (this.Div(@class: "form-group"))
            {
                using (this.Label())
                    Write(Strings.Narration);
                InputText(null, "form-control input-sm", style: "width: 400px", dataBindValue: "value: Narration, valueUpdate:'afterkeydown'");
            }
            // The flags are positional, so their order must match the DisplayLines parameter list.
            // The line grid is also given the currency binding "Currency().currency".
            this.DisplayLines("Lines", FileID, true, true, false, false, true, false, false, true, true, true, false, false, false, false, true, true, true, false, true, true, false, true, false, "Narration", false, true, true, true, true, false, "Currency().currency", true, true);
            using (this.Div(@class: "form-group"))
            {
                using (this.Label())
                    Write(Strings.Notes);
                Textarea(null, "form-control input-sm", style: "width: 400px; height: 100px", dataBindValue: "value: Notes", spellcheck: true);
            }
        }

        protected override void BeforeCreateOrUpdate(JournalEntry o)
        {
            // Entries with null Lines pass through unchanged.
            if (o.Lines != null)
                foreach (var line in o.Lines)
                {
                    // A billable expenses line with a customer gets a new disbursement Guid. A
                    // line that already has one keeps it, so saving again does not replace it.
                    if (line.Account == Manager.Model.ChartOfAccounts.BillableExpensesAssetAccount && line.Customer.HasValue && !line.Disbursement.HasValue)
                        line.Disbursement = Guid.NewGuid();
                }
        }
    }
}
