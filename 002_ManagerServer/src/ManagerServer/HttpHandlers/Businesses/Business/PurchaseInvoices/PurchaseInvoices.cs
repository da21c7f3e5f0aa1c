/*
 * Lists purchase invoices in a table, optionally limited to one Supplier and a From..To date
 * range. GetColumns defines eight columns and GetRows builds one row per invoice returned by the
 * purchase invoice query, with cells in that same order, so the two must change together. Each row
 * links to the edit form and the view, and its balance cell links to the invoice's transactions.
 * Status labels are chosen from the balance first and the due date second, compared with today.
 */
using Manager;
using Manager.Extensions;
using Manager.Globalization;

using ManagerServer.Extensions;

using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    class PurchaseInvoices : Table2
    {
        /// <summary>
        /// Optional filter; also preset as the supplier of a new invoice opened from the title
        /// button.
        /// </summary>
        public Guid? Supplier;

        /// <summary>
        /// From and To are passed unchanged to the purchase invoice query along with Supplier.
        /// </summary>
        public DateTime? From;

        public DateTime? To;

        protected override string GetTitle()
        {
            return Strings.PurchaseInvoices;
        }

        protected override Table2.TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]

            {
                new Table2.TitleButton()
                {
                    Name = Strings.NewPurchaseInvoice,
                    HttpHandler = new PurchaseInvoiceForm()
                    {
                        FileID = this.FileID,
                        From = this.Supplier,
                        Referrer = new PurchaseInvoiceView()
                        {
                            FileID = this.FileID
                        }.ToReferrer(),
                        AppendKeyToReferrer = true
                    }
                }
            };
        }

        protected override Table2.Column[] GetColumns()
        {
            // Column order is positional: GetRows fills cells in exactly this order, and the Sum
            // flags total only the invoice total and balance columns.
            return new Table2.Column[]

            {
                new Table2.Column()
                {
                    Name = Strings.Issue_date,
                    Type= typeof(DateTime)
                },

                new Table2.Column()
                {
                    Name = "#",
                    Type = typeof(int)
                },

                new Table2.Column()
                {
                    Name = Strings.AbbreviatedPurchaseOrderNumber,
                    IsOptional = true,
                    Type = typeof(int)
                },

                new Table2.Column()
                {
                    Name = Strings.Supplier
                },

                new Table2.Column()
                {
                    Name = Strings.Description,
                    IsOptional = true
                },

                new Table2.Column()
                {
                    Name = Strings.InvoiceTotal,
                    Type = typeof(decimal),
                    IsBold = true,
                    Sum = true
                },

                new Table2.Column()
                {
                    Name = Strings.Balance_due,
                    Type = typeof(decimal),
                    IsBold = true,
                    Sum = true
                },

                new Table2.Column()
                {
                    Name = Strings.Status,
                    Type = typeof(int)
                }
            };
        }

        protected override Table2.Row[] GetRows()
        {
            // Referrer and base currency are computed once and shared by every row.
            Guid referrer = this.ToReferrer();
            // Base currency is the fallback for invoices that have no currency of their own.
            Guid? baseCurrency = this.GetBaseCurrencyGuid();
            var items = ManagerServer.Extensions.PurchaseInvoices.GetPurchaseInvoices(this, this.Supplier, this.From, this.To).ToArray();
            var rows = new Table2.Row[items.Length];

            for (int i = 0; i < rows.Length; i++)
            {
                var item = items[i];

                var status = new Table2.SpanLabel();

                // Balance is tested before the due date, so an overpaid or settled invoice never
                // shows as due or overdue, and an unpaid one without a due date gets a danger
                // label.
                if (item.BalanceDue < 0.00M)
                {
                    status.Text = Strings.Overpaid;
                    status.Style = Table2.SpanLabelStyle.Danger;
                }
                else if (item.BalanceDue == 0.00M)
                {
                    status.Text = Strings.Paid_in_full;
                    status.Style = Table2.SpanLabelStyle.Success;
                }
                else if (!item.DueDate.HasValue)
                {
                    status.Text = Strings.No_due_date;
                    status.Style = Table2.SpanLabelStyle.Danger;
                }
                else
                {
                    // Tomorrow is tested before the general future case so it gets its own
                    // wording; further ahead shows the whole-day gap, e.g. an invoice due in 5
                    // days gives (DueDate.Ticks - Today.Ticks) / TicksPerDay = 5.
                    if (item.DueDate.Value == DateTimeWithTimeZone.Today.AddDays(1))
                    {
                        status.Text = Strings.Due_tomorrow;
                        status.Style = Table2.SpanLabelStyle.Warning;
                    }
                    else if (item.DueDate.Value > DateTimeWithTimeZone.Today)
                    {
                        status.Text = string.Format(Strings.Due_in_XXX_days, ((item.DueDate.Value.Ticks - DateTimeWithTimeZone.Today.Ticks) / TimeSpan.TicksPerDay).ToString());
                        status.Style = Table2.SpanLabelStyle.Warning;
                    }
                    else if (item.DueDate.Value == DateTimeWithTimeZone.Today)
                    {
                        status.Text = Strings.Due_today;
                        status.Style = Table2.SpanLabelStyle.Warning;
                    }
                    else if (item.DueDate.Value.AddDays(1) == DateTimeWithTimeZone.Today)
                    {
                        status.Text = Strings.Overdue_yesterday;
                        status.Style = Table2.SpanLabelStyle.Danger;
                    }
                    else if (item.DueDate.Value < DateTimeWithTimeZone.Today)
                    {
                        status.Text = string.Format(Strings._XXX_days_overdue, ((DateTimeWithTimeZone.Today.Ticks - item.DueDate.Value.Ticks) / TimeSpan.TicksPerDay).ToString());
                        status.Style = Table2.SpanLabelStyle.Danger;
                    }
                }

                // Edit reopens the form with this page as referrer; the balance cell opens the
                // invoice's transactions with AccountCurrency set, and both amount cells use the
                // invoice's currency or the base currency.
                rows[i] = new Table2.Row()
                {
                    Edit = new PurchaseInvoiceForm()
                    {
                        FileID = FileID,
                        Key = item.Key,
                        Referrer = referrer
                    },

                    View = new PurchaseInvoiceView()
                    {
                        FileID = this.FileID,
                        Key = item.Key
                    },

                    Cells = new Table2.Cell[]
                    {
                        new Table2.Cell()
                        {
                            // An issue date later than today is flagged; a missing one is not.
                            Value = item.IssueDate,
                            IsFlagged = item.IssueDate.HasValue ? item.IssueDate > DateTimeWithTimeZone.Today : false
                        },

                        new Table2.Cell()
                        {
                            Value = item.Reference
                        },

                        new Table2.Cell()
                        {
                            Value = item.PurchaseOrderNumber
                        },

                        new Table2.Cell()
                        {
                            Value = item.SupplierName
                        },

                        new Table2.Cell()
                        {
                            Value = item.Description
                        },

                        new Table2.Cell()
                        {
                            Value = new Table2.CurrencyAmount(item.TotalAmount, item.Currency ?? baseCurrency)
                        },

                        new Table2.Cell()
                        {
                            Value = new Table2.CurrencyAmount(item.BalanceDue, item.Currency ?? baseCurrency),
                            HttpHandler = new PurchaseInvoiceTransactions()
                            {
                                FileID = this.FileID,
                                PurchaseInvoice = item.Key,
                                AccountCurrency = true
                            }
                        },

                        new Table2.Cell()
                        {
                            Value = status
                        }
                    }
                };
            }

            return rows;
        }
    }
}
