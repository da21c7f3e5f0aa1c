/*
 * Edit form for a customer credit note. For a new note, PreGet fills defaults before rendering:
 * today's issue date, one blank line and the file's tax-inclusive default. When Source is given,
 * it then copies from a sales invoice or another credit note. InnerGet renders the reference, the
 * tax-inclusive checkbox (only when tax codes exist), the issue date, the customer autocomplete
 * and the sales line grid. The grid's currency follows the chosen customer. GetTransactionDate
 * hands the issue date to the base form.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CreditNotes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Helpers.Forms;

    // A credit note to a customer: new, copied from a sales invoice (Source = the invoice) or cloned (Source = a credit note).
    sealed class CreditNoteForm : Form<CreditNote>
    {
        /// <summary>
        /// Key of the object to copy from. It is read only when Key has no value, and it is matched
        /// against every object in the file. A key that is neither a sales invoice nor a credit
        /// note leaves only the defaults.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.CreditNote; }
        }

        /// <summary>
        /// The credit note's date, as reported to the base form, is its issue date.
        /// </summary>
        protected override DateTime? GetTransactionDate(CreditNote o)
        {
            return o.IssueDate;
        }

        protected override void PreGet(CreditNote o)
        {
            // No Key means a new note; an existing note keeps its stored values.
            if (!Key.HasValue)
            {
                o.IssueDate = Manager.DateTimeWithTimeZone.Today;
                // A one-element array whose entry is null, so the grid starts with a single empty
                // line.
                o.Lines = new TransactionLine[1];

                // The file-wide default is stored under a fixed key. When it is absent, a fresh
                // instance supplies its default Value.
                var amountsIncludeTax = Objects.Get(FileID.Value).OfType<SalesInvoiceAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceAmountsTaxInclusiveDefault) ?? new SalesInvoiceAmountsTaxInclusiveDefault();
                o.AmountsIncludeTax = amountsIncludeTax.Value;

                if (Source.HasValue)
                {
                    // SingleOrDefault over objects of any type; the two casts below decide which
                    // copy path applies.
                    var source = Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == Source.Value);

                    var salesInvoice = source as SalesInvoice;
                    if (salesInvoice != null)
                    {
                        // Copying from an invoice takes its customer, tax flag and lines. The
                        // issue date stays today, and custom fields are not copied.
                        o.To = salesInvoice.To;
                        o.AmountsIncludeTax = salesInvoice.AmountsIncludeTax;
                        // Lines are replaced only when the source has some; otherwise the single
                        // blank line stays. DeepClone gives the new note its own line objects,
                        // separate from the source's.
                        if (salesInvoice.Lines != null && salesInvoice.Lines.Length > 0)
                            o.Lines = ProtoBuf.Serializer.DeepClone(salesInvoice.Lines);
                    }

                    var creditNote = source as CreditNote;
                    if (creditNote != null)
                    {
                        o.To = creditNote.To;
                        // A clone keeps the source note's issue date, unlike a copy from an
                        // invoice.
                        o.IssueDate = creditNote.IssueDate;
                        o.AmountsIncludeTax = creditNote.AmountsIncludeTax;
                        if (creditNote.Lines != null && creditNote.Lines.Length > 0)
                            o.Lines = ProtoBuf.Serializer.DeepClone(creditNote.Lines);
                        if (creditNote.CustomFields != null)
                            o.CustomFields = new Dictionary<Guid, string>(creditNote.CustomFields);
                    }
                }
            }
            else if (o.Lines == null || o.Lines.Length == 0)
            {
                o.Lines = new TransactionLine[1];
            }
        }

        protected override void InnerGet()
        {
            using (Div(style: "float: right"))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Reference);
                    using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        using (Span(@class: "input-group-addon")) Write("#");
                        InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", dataBindValue: "value: Reference");
                    }
                }

                // Without tax codes the checkbox is not shown, and AmountsIncludeTax keeps the
                // value set in PreGet.
                if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none"))
                        {
                            InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: AmountsIncludeTax");
                            Write(Strings.AmountsAreTaxInclusive);
                        }

                        // Opens the form for the file-wide default, with a referrer back to this
                        // form.
                        using (Div(style: "padding-left: 20px; font-size: 11px"))
                        using (A(href: new ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoiceAmountsTaxInclusiveDefaultForm { FileID = FileID, Key = Manager.Serialization.SalesInvoiceAmountsTaxInclusiveDefault, Referrer = ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Issue_date);
                // Bound to the IssueDate property that PreGet sets.
                using (Div(@class: "controls")) InputDate("IssueDate");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Customer);
                // The customer chosen in To also drives the grid's currency through the
                // "To().currency" expression passed to DisplayLines.
                using (Div(@class: "controls"))
                    InputItemAutocomplete("To", style: "width: 300px", autocomplete: new ManagerServer.HttpHandlers.Special.CustomerAutocomplete { FileID = FileID }.ToUrl());
            }

            // the line grid of a sales document (item, account, description, qty, unit price, discount, tax)
            this.DisplayLines(
                "Lines",
                FileID,
                descriptionColumn: true,
                unitPriceColumn: true,
                salesInvoiceItemColumn: true,
                taxLiabilityAccount: true,
                accountsReceivableAccount: true,
                accountsPayableAccount: true,
                retainedEarningsAccount: true,
                amountColumn: true,
                discountColumn: true,
                inventoryOnHandAccount: true,
                salesOfInventoryItems: true,
                accountColumn: true,
                qtyColumn: true,
                fixedAssets: true,
                capitalAccounts: true,
                gainLossOnDisposal: true,
                employeeClearingAccount: true,
                payrollLiabilities: true,
                expenseClaims: true,
                billableExpenses: true,
                currencyExpression: "To().currency");
        }
    }
}
