/*
 * Model of a sales invoice and how it posts to the ledger. GetTransactions builds lines from Lines
 * and rounds their total by RoundingMethod, booking any difference to rounding expense. It splits
 * off withholding tax as a receivable and books the rest to accounts receivable for this invoice
 * and customer. After DocumentLines.Complete, it appends one late-fee line for each full month
 * past the due date.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model.Enums;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoice : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public DateTime? DueDate;

        [ProtoMember(3)]
        public string Reference;

        [ProtoMember(4)]
        public Guid? To;

        [ProtoMember(5)]
        public string BillingAddress;

        [ProtoMember(6)]
        public string PurchaseOrderNumber;

        [ProtoMember(7)]
        public string SalesQuoteNumber;

        [ProtoMember(8)]
        public string InvoiceSummary;

        [ProtoMember(9)]
        public TransactionLine[] Lines;

        [ProtoMember(10)]
        public bool AmountsIncludeTax;

        [ProtoMember(11)]
        public RoundingMethod RoundingMethod;

        [ProtoMember(12)]
        public string Notes;

        [ProtoMember(13)]
        public Guid? HtmlTheme;

        [ProtoMember(14)]
        public LatePaymentFees LatePaymentFees;

        [ProtoMember(15)]
        public decimal? LatePaymentFeesPercentage;

        [ProtoMember(16)]
        public WithholdingTaxType WithholdingTaxType;

        [ProtoMember(17)]
        public decimal? TdsRate;

        [ProtoMember(18)]
        public decimal? WithholdingTaxAmount;

        [ProtoMember(19)]
        public decimal ConversionBalance;

        [ProtoMember(20)]
        public Dictionary<Guid, string> CustomFields;

        /// <summary>
        /// Returns DueDate as stored. GetTransactions reads the due date only through this method.
        /// </summary>
        public DateTime? GetDueDate()
        {
            return DueDate;
        }

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // A missing or unknown customer leaves customer null. Currency and the contact name
            // passed to Complete are then null too.
            var customer = To.HasValue && context.Customers.ContainsKey(To.Value) ? context.Customers[To.Value] : null;
            var currency = customer == null ? null : customer.Currency;
            decimal total;
            // Line amounts follow AmountsIncludeTax. The out parameter total receives the amount
            // that the receivable side must balance.
            var transactions = DocumentLines.GetTransactions(context, Lines, AmountsIncludeTax, currency, -1, out total);
            // a line on billable expenses bills them to the invoice's customer
            foreach (var transaction in transactions.Where(x => x.Account == ChartOfAccounts.BillableExpensesAssetAccount))
                transaction.Customer = To;

            // Nearest rounds half away from zero, RoundDown floors, and any other method keeps
            // total. For example, 100.50 gives 101 with Nearest and 100 with RoundDown. Floor
            // moves negatives down, so -100.50 gives -101.
            var rounded = RoundingMethod == RoundingMethod.Nearest ? Math.Round(total, MidpointRounding.AwayFromZero) : RoundingMethod == RoundingMethod.RoundDown ? Math.Floor(total) : total;
            // The rounding line takes total - rounded, so 100.50 rounded to 101 books -0.50.
            // Receivable, withholding and rounding lines then still add up to total.
            if (rounded != total)
                transactions.Add(new Transaction { Account = ChartOfAccounts.RoundingExpense, TransactionAmount = total - rounded });

            // The Amount type takes WithholdingTaxAmount as entered, or 0 when it is null. Any
            // other type takes TdsRate percent of the rounded total, rounded for the currency, so
            // 101 at 2% gives 2.02.
            var withholdingTax = WithholdingTaxType == WithholdingTaxType.Amount ? WithholdingTaxAmount ?? 0 : context.Round(rounded * (TdsRate ?? 0) / 100, currency);
            if (withholdingTax != 0)
                transactions.Add(new Transaction { Account = ChartOfAccounts.WithholdingTaxReceivable, Customer = To, TransactionAmount = withholdingTax });
            // The receivable is reduced by withholding tax, so 101 - 2.02 gives 98.98.
            // SalesInvoice = Key marks this line as the invoice's own balance.
            transactions.Add(new Transaction { Account = ChartOfAccounts.AccountsReceivable, SalesInvoice = Key, Customer = To, TransactionAmount = rounded - withholdingTax });
            // This call runs before the late-fee lines exist. Those lines set Key, Date, Type,
            // currency and Reference themselves.
            DocumentLines.Complete(transactions, Key, IssueDate, TransactionType.SalesInvoice, Reference, customer == null ? null : customer.Name, currency);

            // a fee on the balance due for each month past the due date; the ledger query works out the amount
            var dueDate = GetDueDate();
            // A null percentage fails the > 0 test. With the due date two and a half months back,
            // months 1 and 2 qualify and month 3 lies ahead, giving two lines. AddMonths clamps to
            // a shorter month's last day.
            if (LatePaymentFees == LatePaymentFees.ChargePercentageMonthly && LatePaymentFeesPercentage > 0 && dueDate.HasValue)
                for (var months = 1; dueDate.Value.AddMonths(months) <= DateTimeWithTimeZone.Today; months++)
                    transactions.Add(new Transaction { Key = Key, Date = dueDate.Value.AddMonths(months), Type = TransactionType.LatePaymentFees, Account = ChartOfAccounts.AccountsReceivable, SalesInvoice = Key, Customer = To, TransactionCurrency = currency, Reference = Reference });

            // The returned array includes the late-fee lines added after Complete.
            return transactions.ToArray();
        }
    }
}
