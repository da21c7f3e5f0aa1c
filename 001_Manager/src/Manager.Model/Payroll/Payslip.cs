/*
 * Turns a payslip into general-ledger transactions. Each earning, deduction and employer
 * contribution posts to its item's account, or to a default account when the item or its account
 * is missing. The net pay is then posted to the employee clearing account. GetTransactions looks
 * up the employee and the items in the ledger context and ignores keys the context does not hold.
 * The nested line classes also carry script for computed values, and that script uses the same
 * rule as the C# side: missing units count as one.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model.Attributes;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Payslip : Object, ITransaction
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public Guid? Employee;

        [ProtoMember(3)]
        public Earned[] Earnings;

        [ProtoMember(4)]
        public Deduction[] Deductions;

        [ProtoMember(5)]
        public Contribution[] Contributions;

        [ProtoMember(6)]
        public string Notes;

        [ProtoMember(7)]
        public Dictionary<Guid, string> CustomFields;

        /// <summary>
        /// Script sets the line total to Rate times Units, where an unparsable rate counts as 0 and
        /// blank units as 1; e.g. Units blank and Rate 250 give 250.
        /// </summary>
        [ComputedObservable("LineTotal", "var u = Globalize.parseFloat(String(self.Units() || '')), r = Globalize.parseFloat(String(self.Rate() || '')); return (isNaN(r) ? 0 : r) * (isNaN(u) ? 1 : u);")]
        [ComputedObservable("FormattedLineTotal", "var t = self.LineTotal(); return Globalize.format(t, 'n' + t.getDecimals());", 1)]
        [ProtoContract]
        public sealed class Earned
        {
            [ProtoMember(1)]
            public Guid? Item;

            [ProtoMember(2)]
            public string Description;

            /// <summary>
            /// Null units count as one unit when GetTransactions computes the amount.
            /// </summary>
            [ProtoMember(3)]
            public decimal? Units;

            [ProtoMember(4)]
            public decimal Rate;

            /// <summary>
            /// Copied onto the earnings transaction.
            /// </summary>
            [ProtoMember(5)]
            public Guid? TrackingCode;
        }

        /// <summary>
        /// Parses Amount, treating an empty or unparsable value as 0.
        /// </summary>
        [ComputedObservable("AmountAsNumber", "var v = Globalize.parseFloat(String(self.Amount() || '')); return isNaN(v) ? 0 : v;")]
        [ProtoContract]
        public sealed class Deduction
        {
            [ProtoMember(1)]
            public Guid? Item;

            [ProtoMember(2)]
            public string Description;

            /// <summary>
            /// Posted negated, and it reduces net pay.
            /// </summary>
            [ProtoMember(3)]
            public decimal Amount;
        }

        [ComputedObservable("AmountAsNumber", "var v = Globalize.parseFloat(String(self.Amount() || '')); return isNaN(v) ? 0 : v;")]
        [ProtoContract]
        public sealed class Contribution
        {
            [ProtoMember(1)]
            public Guid? Item;

            [ProtoMember(2)]
            public string Description;

            /// <summary>
            /// Posted twice, once positive and once negated, so it leaves net pay unchanged.
            /// </summary>
            [ProtoMember(3)]
            public decimal Amount;

            [ProtoMember(4)]
            public Guid? TrackingCode;
        }

        /// <summary>
        /// The postings always sum to zero: earnings E, deductions −D, contributions +C and −C, and
        /// clearing −(E−D).
        /// </summary>
        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // An unknown employee key leaves both employee and currency null, so rounding gets a
            // null currency and Complete gets no name.
            var employee = Employee.HasValue && context.Employees.ContainsKey(Employee.Value) ? context.Employees[Employee.Value] : null;
            var currency = employee == null ? null : employee.Currency;
            var transactions = new List<Transaction>();
            var net = 0M;
            // A null array is treated as empty.
            foreach (var earned in Earnings ?? new Earned[0])
            {
                var item = earned.Item.HasValue && context.PayslipEarningsItems.ContainsKey(earned.Item.Value) ? context.PayslipEarningsItems[earned.Item.Value] : null;
                // Each line is rounded before it is added to net, so the clearing line matches the
                // rounded postings exactly.
                var amount = context.Round(earned.Rate * (earned.Units ?? 1), currency);
                net += amount;
                // Falls back to WagesAndSalaries when the item is unknown or has no account.
                transactions.Add(new Transaction { Account = (item == null ? null : item.Account) ?? ChartOfAccounts.WagesAndSalaries, TransactionAmount = amount, Description = earned.Description, TrackingCode = earned.TrackingCode });
            }

            foreach (var deduction in Deductions ?? new Deduction[0])
            {
                var item = deduction.Item.HasValue && context.PayslipDeductionItems.ContainsKey(deduction.Item.Value) ? context.PayslipDeductionItems[deduction.Item.Value] : null;
                // The deduction amount is used as entered, without context.Round.
                net -= deduction.Amount;
                // Falls back to PayrollLiabilities; no tracking code is set on this line.
                transactions.Add(new Transaction { Account = (item == null ? null : item.Account) ?? ChartOfAccounts.PayrollLiabilities, TransactionAmount = -deduction.Amount, Description = deduction.Description });
            }

            foreach (var contribution in Contributions ?? new Contribution[0])
            {
                var item = contribution.Item.HasValue && context.PayslipContributionItems.ContainsKey(contribution.Item.Value) ? context.PayslipContributionItems[contribution.Item.Value] : null;
                // The expense side falls back to WagesAndSalaries.
                transactions.Add(new Transaction { Account = (item == null ? null : item.ExpenseAccount) ?? ChartOfAccounts.WagesAndSalaries, TransactionAmount = contribution.Amount, Description = contribution.Description, TrackingCode = contribution.TrackingCode });
                // The liability side takes the negated amount and falls back to
                // PayrollLiabilities, so the pair cancels.
                transactions.Add(new Transaction { Account = (item == null ? null : item.LiabilityAccount) ?? ChartOfAccounts.PayrollLiabilities, TransactionAmount = -contribution.Amount, Description = contribution.Description });
            }

            // Example: earnings of 1000 and a 200 deduction post +1000 and −200, and this line
            // posts −800.
            transactions.Add(new Transaction { Account = ChartOfAccounts.EmployeeClearingAccount, Employee = Employee, TransactionAmount = -net });
            // Complete gets no reference, the employee's name if one was found, and the currency.
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.Payslip, null, employee == null ? null : employee.Name, currency);
        }
    }
}
