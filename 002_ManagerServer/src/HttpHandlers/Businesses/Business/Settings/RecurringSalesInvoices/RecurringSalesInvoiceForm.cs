/*
 * Builds the form for creating or editing a recurring sales invoice. PreGet first prepares the
 * record, and InnerGet then writes HTML controls whose data-bind expressions attach each control
 * to a property of that record. A record with no Key gets today's date as its next issue date,
 * plus the business file's stored defaults for tax-inclusive amounts, HTML theme and notes. When
 * SalesInvoice names an invoice in the same file, that invoice's content overrides those defaults.
 * The "Set default" links open the matching default-setting form for the file and pass this form
 * as the Referrer.
 */
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Helpers.Forms;
using System;
using System.Linq;


namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringSalesInvoices
{
    sealed class RecurringSalesInvoiceForm : Form<RecurringSalesInvoice>
    {
        /// <summary>
        /// Id of an existing sales invoice to copy content from. It is read only when Key has no
        /// value, and it has no effect if no sales invoice with that key exists in the file.
        /// </summary>
        public Guid? SalesInvoice;

        protected override string Text
        {
            get { return Strings.RecurringSalesInvoice; }
        }

        /// <summary>
        /// Prepares the record o before rendering. Whether Key has a value decides between the
        /// branch that fills in defaults and the branch that only repairs an empty line list.
        /// </summary>
        protected override void PreGet(RecurringSalesInvoice o)
        {
            // Without a Key the record is treated as new and every default below is written into
            // it. With a Key, the stored values are left alone apart from the line list.
            if (!Key.HasValue)
            {
                o.NextInvoice = DateTimeWithTimeZone.Today;

                // Each default is found among the file's objects by its fixed serialization key.
                // If none is stored, a newly constructed default object supplies the value.
                // SingleOrDefault throws if two objects of the same type carry that key.
                var amountsIncludeTax = Objects.Get(FileID.Value).OfType<SalesInvoiceAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceAmountsTaxInclusiveDefault) ?? new SalesInvoiceAmountsTaxInclusiveDefault();
                o.AmountsIncludeTax = amountsIncludeTax.Value;

                var defaultHtmlTheme = Objects.Get(FileID.Value).OfType<SalesInvoiceDefaultHtmlTheme>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceDefaultHtmlTheme) ?? new SalesInvoiceDefaultHtmlTheme();
                o.HtmlTheme = defaultHtmlTheme.HtmlTheme;

                var defaultNotes = Objects.Get(FileID.Value).OfType<SalesInvoiceDefaultNotes>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceDefaultNotes) ?? new SalesInvoiceDefaultNotes();
                o.Notes = defaultNotes.Value;

                // Gives the lines editor a single empty slot, so a new record starts with one line
                // instead of none.
                o.Lines = new TransactionLine[1];

                if (SalesInvoice.HasValue)
                {
                    // Looks up the invoice to copy from in the same file. An unknown id leaves
                    // template null, and the defaults set above stay in place.
                    var template = Objects.Get(FileID.Value).OfType<SalesInvoice>().SingleOrDefault(x => x.Key == SalesInvoice.Value);
                    if (template != null)
                    {
                        // Copied fields overwrite the defaults above, so the invoice's own tax
                        // flag, notes and theme win. Fields that are not copied here, such as the
                        // interval, due days and late fees, keep their current values.
                        o.AmountsIncludeTax = template.AmountsIncludeTax;
                        o.BillingAddress = template.BillingAddress;
                        o.To = template.To;
                        // The array reference is assigned, not copied element by element, so at
                        // this point the record and the source invoice share the same array
                        // instance.
                        o.Lines = template.Lines;
                        o.InvoiceSummary = template.InvoiceSummary;
                        o.Notes = template.Notes;
                        o.HtmlTheme = template.HtmlTheme;
                        o.RoundingMethod = template.RoundingMethod;
                    }
                }
            }
            else if (o.Lines == null || o.Lines.Length == 0)
                o.Lines = new TransactionLine[1];
        }

        /// <summary>
        /// Lays out a right-floated column (tax flag, rounding method) and a left-floated column
        /// (schedule, due date, late fees, customer, billing address). Below them, at full width,
        /// come the summary, lines, notes and, conditionally, the theme picker.
        /// </summary>
        protected override void InnerGet()
        {
            this.GetTabs();

            var salesInvoiceTemplate = this.GetEntityObjects().OfType<Manager.Model.SalesInvoiceTemplate>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceTemplate) ?? new Manager.Model.SalesInvoiceTemplate();

            using (Div(style: "float: right"))
            {
                // The tax-inclusive checkbox appears only when the file has tax codes. Otherwise
                // AmountsIncludeTax keeps the value PreGet gave it, and the user cannot change it
                // here.
                if (this.Objects.HasTaxCodes(FileID.Value))
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label("checkbox", style: "margin-bottom: 0px; min-height: none"))
                        {
                            InputCheckbox(style: "display: block; float: left; margin-top: 3px; margin-right: 7px; margin-left: 0", dataBindValue: "checked: AmountsIncludeTax");
                            Write(Manager.Globalization.Strings.AmountsAreTaxInclusive);
                        }
                        // Links to the form for the file-wide tax-inclusive default under its
                        // fixed key. The record currently being edited is not changed by this
                        // link.
                        using (Div(style: "font-size: 11px; padding-left: 26px"))
                        using (A(new SalesInvoices.SalesInvoiceAmountsTaxInclusiveDefaultForm() { FileID = FileID, Key = Manager.Serialization.SalesInvoiceAmountsTaxInclusiveDefault, Referrer = this.ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                    }
                }
                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.RoundingMethod);
                    using (Div(@class: "controls"))
                    using (var select = Select(style: "width: 200px", dataBindValue: "select2value: RoundingMethod"))
                    {
                        // Each option's value is the enum member name from ToString, because the
                        // select2value binding stores the selected value into RoundingMethod.
                        string text;
                        RoundingMethod value;

                        text = Strings.None;
                        value = Manager.Model.Enums.RoundingMethod.None;
                        Option(value: value.ToString(), name: text);

                        text = Strings.RoundToNearest;
                        value = Manager.Model.Enums.RoundingMethod.Nearest;
                        Option(value: value.ToString(), name: text);

                        text = Strings.RoundDown;
                        value = Manager.Model.Enums.RoundingMethod.RoundDown;
                        Option(value: value.ToString(), name: text);
                    }
                }
            }

            using (Div(style: "float: left"))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.NextIssueDate);
                    using (Div(@class: "controls"))
                        InputDate("NextInvoice");
                }

                // The interval combines a count with a unit. For example, PeriodNumber 2 with
                // PeriodType Weeks reads "Every 2 Weeks".
                using (Div(@class: "form-group", style: "margin-right: 10px"))
                {
                    using (Label())
                        Write(Strings.Interval);

                    using (Div(@class: "controls"))
                    {
                        using (var table = Table())
                        using (var tr = Tr())
                        {
                            using (var td = Td(style: "padding: 0px"))
                            using (var div = Div(@class: "input-group"))
                            {
                                using (Span(@class: "input-group-addon", style: "font-size: 12px"))
                                    Write(Strings.Every);
                                InputText(@class: "form-control input-sm", style: "width: 40px; text-align: center", dataBindValue: "value: PeriodNumber");
                            }

                            using (var td = Td(style: "padding: 0px; padding-left: 2px"))
                            using (var select = Select(dataBindValue: "select2value: PeriodType"))
                            {
                                // Only Months and Weeks are offered as units, again as enum member
                                // names.
                                Option(value: Manager.Model.Enums.Period.Months.ToString(), name: Strings.Months);
                                Option(value: Manager.Model.Enums.Period.Weeks.ToString(), name: Strings.Weeks);
                            }
                        }
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.Due_date);

                    using (var table = Table())
                    using (var tr = Tr())
                    using (var td = Td())
                    using (var div = Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        // DueDateDays is a count of days relative to the issue date. For example,
                        // 30 means the invoice falls due 30 days after it is issued.
                        InputText(@class: "form-control input-sm", style: "width: 50px; text-align: center", dataBindValue: "value: DueDateDays");
                        using (Span(@class: "input-group-addon input-sm"))
                            Write(Strings.DaysAfterIssueDate);
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.LatePaymentFees);
                    using (Div(@class: "controls"))
                    using (var table = Table())
                    using (var tr = Tr())
                    {
                        using (var td = Td())
                        using (var select = Select(style: "width: 130px", dataBindValue: "select2value: LatePaymentFees"))
                        {
                            var text = Strings.DoNotCharge;
                            // Option values again use enum names, so the visible binding further
                            // down can compare against the same text.
                            Option(value: Manager.Model.Enums.LatePaymentFees.DoNotCharge.ToString(), name: text);

                            text = Strings.ChargeMonthly;
                            Option(value: Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly.ToString(), name: text);
                        }

                        // The percentage input shows only while LatePaymentFees equals the
                        // ChargePercentageMonthly name. The expression embeds that enum's ToString
                        // text, so it must match the option value written above.
                        using (var td = Td())
                        using (var div = Div(@class: "input-group", style: "margin-bottom: 0px; width: 60px", dataBindValue: "visible: LatePaymentFees() == '" + Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly.ToString() + "'"))
                        {
                            InputText(@class: "form-control input-sm", style: "width: 60px; text-align: center", dataBindValue: "value: LatePaymentFeesPercentage");
                            using (Span(@class: "input-group-addon input-sm"))
                                Write("%");
                        }
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.Customer);
                    // The customer is chosen through an autocomplete endpoint limited to this
                    // file. Its selected value, To, is also read by the lines editor as
                    // To().currency.
                    using (Div(@class: "controls"))
                        InputItemAutocomplete("To", style: "width: 300px", autocomplete: new SalesInvoices.SalesInvoiceContactAutocomplete() { FileID = FileID }.ToUrl());
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.Billing_address);
                    Textarea(
                        @class: "form-control input-sm",
                        style: "width: 300px; height: 100px",
                        dataBindValue: "value: BillingAddress"
                        );
                }
            }

            // An empty div with clear: both ends the two floated columns, so the following blocks
            // start below both.
            using (Div(style: "clear: both")) { };

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.InvoiceSummary);

                // The summary is optional; the placeholder shows Strings.Optional while the field
                // is empty.
                InputText(@class: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, dataBindValue: "value: InvoiceSummary");
            }

            // Renders the editor bound to Lines. The flag arguments are positional, so their order
            // matters. The last argument is the binding expression To().currency, taken from the
            // selected customer.
            this.DisplayLines("Lines", FileID, true, false, true, true, false, false, false, false, false, false, false, true, false, true, false, true, true, true, false, false, false, false, false, null, false, false, false, false, true, false, "To().currency");

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                    using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                    {
                        Write("(");
                        // Opens the form for the file-wide default notes. Only new records pick up
                        // that default, through PreGet.
                        using (A(new SalesInvoices.SalesInvoiceDefaultNotesForm() { FileID = FileID, Key = Manager.Serialization.SalesInvoiceDefaultNotes, Referrer = this.ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                        Write(")");
                    }
                }

                Textarea(
                    @class: "form-control input-sm",
                    style: "width: 500px; height: 100px",
                    dataBindValue: "value: Notes"
                    );
            }

            // The theme picker is offered only when the file contains at least one ViewTemplate or
            // SalesInvoicePrintTemplate object. Otherwise HtmlTheme keeps whatever PreGet
            // assigned.
            if (Objects.Get(FileID.Value).OfType<ViewTemplate>().Any() || Objects.Get(FileID.Value).OfType<SalesInvoicePrintTemplate>().Any())
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write("HTML Theme");
                        using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                        {
                            Write("(");
                            using (A(new SalesInvoices.SalesInvoiceDefaultHtmlThemeForm() { FileID = FileID, Key = Manager.Serialization.SalesInvoiceDefaultHtmlTheme, Referrer = this.ToReferrer() }.ToUrl()))
                                Write(Strings.SetDefault);
                            Write(")");
                        }
                    }
                    using (Div(@class: "controls"))
                        InputItemAutocomplete("HtmlTheme", style: "width: 200px", autocomplete: new HtmlThemes.HtmlThemeAutocomplete() { FileID = FileID }.ToUrl());
                }
            }
        }
    }
}
