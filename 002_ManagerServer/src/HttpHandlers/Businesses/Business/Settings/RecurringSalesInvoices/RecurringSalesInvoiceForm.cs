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
        public Guid? SalesInvoice;

        protected override string Text
        {
            get { return Strings.RecurringSalesInvoice; }
        }

        protected override void PreGet(RecurringSalesInvoice o)
        {
            if (!Key.HasValue)
            {
                o.NextInvoice = DateTimeWithTimeZone.Today;

                var amountsIncludeTax = Objects.Get(FileID.Value).OfType<SalesInvoiceAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Serialization.SalesInvoiceAmountsTaxInclusiveDefault) ?? new SalesInvoiceAmountsTaxInclusiveDefault();
                o.AmountsIncludeTax = amountsIncludeTax.Value;

                var defaultHtmlTheme = Objects.Get(FileID.Value).OfType<SalesInvoiceDefaultHtmlTheme>().SingleOrDefault(x => x.Key == Serialization.SalesInvoiceDefaultHtmlTheme) ?? new SalesInvoiceDefaultHtmlTheme();
                o.HtmlTheme = defaultHtmlTheme.HtmlTheme;

                var defaultNotes = Objects.Get(FileID.Value).OfType<SalesInvoiceDefaultNotes>().SingleOrDefault(x => x.Key == Serialization.SalesInvoiceDefaultNotes) ?? new SalesInvoiceDefaultNotes();
                o.Notes = defaultNotes.Value;

                o.Lines = new TransactionLine[1];

                if (SalesInvoice.HasValue)
                {
                    var template = Objects.Get(FileID.Value).OfType<SalesInvoice>().SingleOrDefault(x => x.Key == SalesInvoice.Value);
                    if (template != null)
                    {
                        o.AmountsIncludeTax = template.AmountsIncludeTax;
                        o.BillingAddress = template.BillingAddress;
                        o.To = template.To;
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

        protected override void InnerGet()
        {
            this.GetTabs();

            var salesInvoiceTemplate = GetEntityObjects().OfType<SalesInvoiceTemplate>().SingleOrDefault(x => x.Key == Serialization.SalesInvoiceTemplate) ?? new SalesInvoiceTemplate();

            using (Div(style: "float: right"))
            {
                if (this.Objects.HasTaxCodes(FileID.Value))
                {
                    using (Div("form-group"))
                    {
                        using (Label("checkbox", style: "margin-bottom: 0px; min-height: none"))
                        {
                            InputCheckbox(style: "display: block; float: left; margin-top: 3px; margin-right: 7px; margin-left: 0", checkedBind: "AmountsIncludeTax");
                            Write(Manager.Globalization.Strings.AmountsAreTaxInclusive);
                        }
                        using (Div(style: "font-size: 11px; padding-left: 26px"))
                        using (A(new SalesInvoices.SalesInvoiceAmountsTaxInclusiveDefaultForm() { FileID = FileID, Key = Serialization.SalesInvoiceAmountsTaxInclusiveDefault, Referrer = this.ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                    }
                }
                using (Div("form-group"))
                {
                    using (Label())
                        Write(Strings.RoundingMethod);
                    using (Div("controls"))
                    using (var select = Select(style: "width: 200px", selectize: true, selectedBind: "RoundingMethod"))
                    {
                        string text;
                        RoundingMethod value;

                        text = Strings.None;
                        value = Manager.Model.Enums.RoundingMethod.None;
                        Option(value: value.ToString(), text: text);

                        text = Strings.RoundToNearest;
                        value = Manager.Model.Enums.RoundingMethod.RoundToNearest;
                        Option(value: value.ToString(), text: text);

                        text = Strings.RoundDown;
                        value = Manager.Model.Enums.RoundingMethod.RoundDown;
                        Option(value: value.ToString(), text: text);
                    }
                }
            }

            using (Div(style: "float: left"))
            {
                using (Div("form-group"))
                {
                    using (Label())
                        Write(Strings.NextIssueDate);
                    using (Div("controls"))
                        InputDate("NextInvoice");
                }

                using (Div("form-group", style: "margin-right: 10px"))
                {
                    using (Label())
                        Write(Strings.Interval);

                    using (Div("controls"))
                    {
                        using (var table = Table())
                        using (var tr = Tr())
                        {
                            using (var td = Td(style: "padding: 0px"))
                            using (var div = Div("input-group"))
                            {
                                using (Span("input-group-addon", style: "font-size: 12px"))
                                    Write(Strings.Every);
                                InputText(class_: "form-control input-sm", style: "width: 40px; text-align: center", data_bind: "value: PeriodNumber");
                            }

                            using (var td = Td(style: "padding: 0px; padding-left: 2px"))
                            using (var select = Select(selectize: true, selectedBind: "PeriodType"))
                            {
                                Option(value: Manager.Model.Enums.Period.Months.ToString(), text: Strings.Months);
                                Option(value: Manager.Model.Enums.Period.Weeks.ToString(), text: Strings.Weeks);
                            }
                        }
                    }
                }

                using (Div("form-group"))
                {
                    using (Label())
                        Write(Strings.Due_date);

                    using (var table = Table())
                    using (var tr = Tr())
                    using (var td = Td())
                    using (var div = Div("input-group", style: "margin-bottom: 0px"))
                    {
                        InputText(class_: "form-control input-sm", style: "width: 50px; text-align: center", data_bind: "value: DueDateDays");
                        using (Span("input-group-addon input-sm"))
                            Write(Strings.DaysAfterIssueDate);
                    }
                }

                using (Div("form-group"))
                {
                    using (Label())
                        Write(Strings.LatePaymentFees);
                    using (Div("controls"))
                    using (var table = Table())
                    using (var tr = Tr())
                    {
                        using (var td = Td())
                        using (var select = Select(style: "width: 130px", selectize: true, selectedBind: "LatePaymentFees"))
                        {
                            var text = Strings.DoNotCharge;
                            Option(value: Manager.Model.Enums.LatePaymentFees.DoNotCharge.ToString(), text: text);

                            text = Strings.ChargeMonthly;
                            Option(value: Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly.ToString(), text: text);
                        }

                        using (var td = Td())
                        using (var div = Div("input-group", style: "margin-bottom: 0px; width: 60px", visible: "LatePaymentFees() == '" + Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly.ToString() + "'"))
                        {
                            InputText(class_: "form-control input-sm", style: "width: 60px; text-align: center", data_bind: "value: LatePaymentFeesPercentage");
                            using (Span("input-group-addon input-sm"))
                                Write("%");
                        }
                    }
                }

                using (Div("form-group"))
                {
                    using (Label())
                        Write(Strings.Customer);
                    using (Div("controls"))
                        InputItemAutocomplete("To", style: "width: 300px", url: new SalesInvoices.SalesInvoiceContactAutocomplete() { FileID = FileID }.ToUrl());
                }

                using (Div("form-group"))
                {
                    using (Label())
                        Write(Strings.Billing_address);
                    Textarea(
                        class_: "form-control input-sm",
                        style: "width: 300px; height: 100px",
                        databind: "value: BillingAddress"
                        );
                }
            }

            using (Div(style: "clear: both")) { };

            using (Div("form-group"))
            {
                using (Label())
                    Write(Strings.InvoiceSummary);

                InputText(class_: "form-control input-sm", style: "width: 500px", maxLength: TransactionStrings.InvoiceSummaryMaxLength, placeholder: Strings.Optional, data_bind: "value: InvoiceSummary");
            }

            this.DisplayLines(
                id: "Lines",
                fileId: FileID,
                isPart: false,
                headerEnabled: true,
                totalEnabled: true,
                descriptionEnabled: false,
                unitPriceEnabled: false,
                quantityEnabled: false,
                unitEnabled: false,
                unitReadOnly: false,
                unitWidth: null,
                unitRequirement: null,
                disabledBind: "Disabled",
                subTotalEnabled: false,
                taxEnabled: true,
                relatedBill: true,
                nominalAccountEnabled: false,
                reportingKeysEnabled: false,
                jobEnabled: false,
                currencyBind: "To().currency");

            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                    using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                    {
                        Write("(");
                        using (A(new SalesInvoices.SalesInvoiceDefaultNotesForm() { FileID = FileID, Key = Serialization.SalesInvoiceDefaultNotes, Referrer = this.ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                        Write(")");
                    }
                }

                Textarea(
                    class_: "form-control input-sm",
                    style: "width: 500px; height: 100px",
                    readonly_: true,
                    databind: "value: Notes"
                    );
            }

            if (Objects.Get(FileID.Value).OfType<ViewTemplate>().Any() || Objects.Get(FileID.Value).OfType<SalesInvoicePrintTemplate>().Any())
            {
                using (Div("form-group"))
                {
                    using (Label())
                    {
                        Write("HTML Theme");
                        using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                        {
                            Write("(");
                            using (A(new SalesInvoices.SalesInvoiceDefaultHtmlThemeForm() { FileID = FileID, Key = Serialization.SalesInvoiceDefaultHtmlTheme, Referrer = this.ToReferrer() }.ToUrl()))
                                Write(Strings.SetDefault);
                            Write(")");
                        }
                    }
                    using (Div("controls"))
                        InputItemAutocomplete("HtmlTheme", style: "width: 200px", url: new HtmlThemes.HtmlThemeAutocomplete() { FileID = FileID }.ToUrl());
                }
            }
        }
    }
}
