/*
 * Builds the tax reconciliation report for a saved TaxReconciliation, with one currency column per
 * period. The first period's column is bold, and that period is named in the subtitle.
 * GetViewModel loads the transactions of the tax liability account under the report's accounting
 * basis. It fills two groups: the liability movement (opening balance, payments, receipts, other
 * movements) and the new liability (tax collected, tax paid). Each in-period cell links to
 * TaxReconciliationTransactions with that period, the basis and a flag for its category, so a
 * figure opens as its transaction list. ParentHandler and EditHandler lead back to the list and
 * the form.
 */
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    internal sealed class TaxReconciliationView : Report<Manager.Model.TaxReconciliation>
    {
        public override string Name { get { return Strings.TaxReconciliation; } }

        public override HttpHandler ParentHandler
        {
            get
            {
                return new TaxReconciliationList
                {
                    FileID = FileID
                };
            }
        }

        public override HttpHandler EditHandler
        {
            get
            {
                return new TaxReconciliationForm
                {
                    FileID = FileID,
                    Key = Key,
                    Referrer = ToReferrer()
                };
            }
        }

        public override ViewModel GetViewModel(Manager.Model.TaxReconciliation report)
        {
            // Periods[0] is read without a check, so the report needs at least one period; the
            // list only links to reports that have one.
            var viewModel = new ViewModel { Subtitle = String.Format(Strings.For_the_period_from_XXX_to_XXX, report.Periods[0].From.ToLocalShortDisplayString(), report.Periods[0].To.ToLocalShortDisplayString()) };

            for (int i = 0; i < report.Periods.Length; i++)
                viewModel.Columns.Add(new Report.Column { Name = report.Periods[i].To.ToLocalShortDisplayString(), NumberStyle = NumberStyle.CurrencyParentheses, IsBold = i == 0, Total = true });

            // Of the entries GetAccountsWithTransactions returns for this basis, only the one
            // keyed TaxLiability is kept and its transactions flattened, so every figure below
            // comes from that single account.
            var transactions = this.GetAccountsWithTransactions(report.AccountingBasis).Where(x => x.Key == ChartOfAccounts.TaxLiability).SelectMany(x => x.Transactions).ToArray();

            // Rows added to this group form the liability movement section, and its total row
            // carries the Closing_balance label.
            var row1 = new Report.GroupRow
            {
                Name = Strings.Tax_liability,
                Total = true,
                TotalLabel = Strings.Closing_balance
            };

            var row2 = new Report.Row
            {
                Name = Strings.Opening_balance
            };

            for (int i = 0; i < report.Periods.Length; i++)
            {
                // The opening balance sums every transaction dated strictly before the period's
                // From, tax and non-tax alike. For example, postings of 100 and -40 before 1 Jan
                // give 60 for a period starting 1 Jan.
                var amount = transactions.Where(x => x.Date < report.Periods[i].From).Sum(x => x.BaseAmount);
                row2.Cells.Add(new Report.Cell { Value = amount });
            }
            row1.Rows.Add(row2);

            var row3 = new Report.Row
            {
                Name = Strings.Payments
            };
            for (int i = 0; i < report.Periods.Length; i++)
            {
                // Payments are non-tax transactions of type Payment dated from From to To, with
                // both ends included.
                var amount = transactions.Where(x => x.Date >= report.Periods[i].From && x.Date <= report.Periods[i].To && !x.IsTaxTransaction && x.Type == TransactionType.Payment).Sum(x => x.BaseAmount);
                row3.Cells.Add(new Report.Cell
                {
                    Value = amount,
                    HttpHandler = new TaxReconciliationTransactions
                    {
                        FileID = FileID,
                        From = report.Periods[i].From,
                        To = report.Periods[i].To,
                        Payments = true,
                        AccountingBasis = report.AccountingBasis,
                        Parentheses = true
                    }
                });
            }
            row1.Rows.Add(row3);

            var row4 = new Report.Row
            {
                Name = Strings.Receipts
            };
            for (int i = 0; i < report.Periods.Length; i++)
            {
                // Receipts use the same date window and non-tax filter as payments, but with type
                // Receipt.
                var amount = transactions.Where(x => x.Date >= report.Periods[i].From && x.Date <= report.Periods[i].To && !x.IsTaxTransaction && x.Type == TransactionType.Receipt).Sum(x => x.BaseAmount);
                row4.Cells.Add(new Report.Cell
                {
                    Value = amount,
                    HttpHandler = new TaxReconciliationTransactions
                    {
                        FileID = FileID,
                        From = report.Periods[i].From,
                        To = report.Periods[i].To,
                        Receipts = true,
                        AccountingBasis = report.AccountingBasis,
                        Parentheses = true
                    }
                });
            }
            row1.Rows.Add(row4);

            var row5 = new Report.Row
            {
                Name = Strings.OtherMovements
            };

            for (int i = 0; i < report.Periods.Length; i++)
            {
                // Other movements take every remaining transaction type, so each non-tax
                // transaction in the window falls into exactly one of the payments, receipts or
                // other movements rows.
                var amount = transactions.Where(x => x.Date >= report.Periods[i].From && x.Date <= report.Periods[i].To && !x.IsTaxTransaction && (x.Type != TransactionType.Payment && x.Type != TransactionType.Receipt)).Sum(x => x.BaseAmount);
                row5.Cells.Add(new Report.Cell
                {
                    Value = amount,
                    HttpHandler = new TaxReconciliationTransactions
                    {
                        FileID = FileID,
                        From = report.Periods[i].From,
                        To = report.Periods[i].To,
                        Adjustments = true,
                        AccountingBasis = report.AccountingBasis,
                        Parentheses = true
                    }
                });
            }
            row1.Rows.Add(row5);

            viewModel.Rows.Add(row1);

            // The second group splits the window's tax transactions by the sign of their amount
            // rather than by their type.
            var row6 = new Report.GroupRow
            {
                Name = Strings.NewTaxLiability,
                Total = true,
                TotalLabel = Strings.Total
            };
            var row7 = new Report.Row
            {
                Name = Strings.TaxCollected
            };
            for (int i = 0; i < report.Periods.Length; i++)
            {
                // Tax collected counts only tax transactions with a negative base amount, so this
                // row is zero or negative. A tax transaction of exactly 0 counts in neither this
                // row nor tax paid.
                var amount = transactions.Where(x => x.Date >= report.Periods[i].From && x.Date <= report.Periods[i].To && x.IsTaxTransaction && x.BaseAmount < 0).Sum(x => x.BaseAmount);
                row7.Cells.Add(new Report.Cell
                {
                    Value = amount,
                    HttpHandler = new TaxReconciliationTransactions
                    {
                        FileID = FileID,
                        From = report.Periods[i].From,
                        To = report.Periods[i].To,
                        TaxCollected = true,
                        AccountingBasis = report.AccountingBasis,
                        Parentheses = true
                    }
                });
            }
            row6.Rows.Add(row7);

            var row8 = new Report.Row
            {
                Name = Strings.TaxPaid
            };
            for (int i = 0; i < report.Periods.Length; i++)
            {
                // Tax paid is the positive counterpart. For example, tax transactions of 30 and
                // -50 in one period give 30 here and -50 in tax collected.
                var amount = transactions.Where(x => x.Date >= report.Periods[i].From && x.Date <= report.Periods[i].To && x.IsTaxTransaction && x.BaseAmount > 0).Sum(x => x.BaseAmount);
                row8.Cells.Add(new Report.Cell
                {
                    Value = amount,
                    HttpHandler = new TaxReconciliationTransactions
                    {
                        FileID = FileID,
                        From = report.Periods[i].From,
                        To = report.Periods[i].To,
                        TaxPaid = true,
                        AccountingBasis = report.AccountingBasis,
                        Parentheses = true
                    }
                });
            }
            row6.Rows.Add(row8);

            viewModel.Rows.Add(row6);

            return viewModel;
        }
    }
}
