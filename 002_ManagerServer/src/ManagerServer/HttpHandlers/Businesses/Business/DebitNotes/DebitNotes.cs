/*
 * Fills the Debit notes table. GetColumns declares five columns, and GetRows returns one row per
 * summary from GetDebitNotes, with its cells in the same order as the columns. Each row's edit
 * link opens DebitNoteForm, and the purchase invoice cell links to that invoice's view.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.DebitNotes
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices;

    // The Debit notes tab: each debit note with its supplier, the purchase invoice it is against and its amount.
    sealed class DebitNotes : Table2
    {
        protected override string GetTitle()
        {
            return Strings.DebitNotes;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // The new debit note form is given this table as its referrer to come back to.
            return new[]
            {
                new TitleButton { Name = "New Debit Note", HttpHandler = new DebitNoteForm { FileID = FileID, Referrer = ToReferrer() } }
            };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Issue_date, Type = typeof(DateTime) },
                new Column { Name = Strings.Reference, IsOptional = true },
                new Column { Name = Strings.Supplier },
                new Column { Name = Strings.PurchaseInvoice, IsOptional = true },
                new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            // Lookups by key are built once per call, so no row has to scan the file's objects.
            var debitNotes = Objects.Get(FileID.Value).OfType<DebitNote>().ToDictionary(x => x.Key);
            var purchaseInvoices = Objects.Get(FileID.Value).OfType<PurchaseInvoice>().ToDictionary(x => x.Key);
            return this.GetDebitNotes()
                .Select(x =>
                {
                    // The indexer throws if a summary's key has no DebitNote, so every row from
                    // GetDebitNotes must match a stored debit note.
                    var debitNote = debitNotes[x.Key.Value];
                    // The invoice cell stays empty when the note names no invoice or the named one
                    // is not among the file's objects.
                    var purchaseInvoice = debitNote.PurchaseInvoice.HasValue && purchaseInvoices.ContainsKey(debitNote.PurchaseInvoice.Value) ? purchaseInvoices[debitNote.PurchaseInvoice.Value] : null;
                    // An invoice without a reference is labelled with the generic PurchaseInvoice
                    // text; otherwise the label is "#" plus the reference, for example "#1042".
                    return new Row
                    {
                        Edit = new DebitNoteForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        Cells = new[]
                        {
                            new Cell { Value = x.IssueDate },
                            new Cell { Value = x.Reference },
                            new Cell { Value = x.SupplierName },
                            purchaseInvoice == null
                                ? new Cell()
                                : new Cell { Value = string.IsNullOrWhiteSpace(purchaseInvoice.Reference) ? Strings.PurchaseInvoice : "#" + purchaseInvoice.Reference, HttpHandler = new PurchaseInvoiceView { FileID = FileID, Key = purchaseInvoice.Key } },
                            new Cell { Value = new CurrencyAmount(x.TotalAmount, x.Currency) },
                        }
                    };
                })
                .ToArray();
        }
    }
}
