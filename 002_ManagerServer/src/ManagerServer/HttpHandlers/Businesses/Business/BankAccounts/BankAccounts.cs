/*
 * Builds two table pages for a business file's bank accounts: a summary with one row per account,
 * and a statement list of cleared bank transactions. Both read the file's objects through
 * this.Objects keyed by FileID and take their transactions from
 * BankTransactions.GetCashBankTransactions. The summary's balance cells link to
 * BankStatementTransactions, which narrows itself to one account when BankAccount is set. In that
 * filtered mode it also adds a banner counting receipt and payment lines without a usable
 * category, a running total and buttons that create entries for that account.
 */
using DotLiquid;
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Xml.Serialization;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    /// <summary>
    /// Summary table: GetColumns and GetRows must stay in step, since each row supplies exactly one
    /// cell per column, in the same order (ten of each).
    /// </summary>
    internal sealed class BankAccounts : Table2
    {
        protected override string GetTitle()
        {
            return Strings.BankAccounts;
        }

        protected override bool Searchable()
        {
            return false;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton
                {
                    Name = Strings.NewBankAccount,
                    HttpHandler = new BankAccountForm
                    {
                        FileID = this.FileID,
                        Referrer = ToReferrer()
                    }
                }
            };
        }

        protected override TitleButton[] GetFooterButtons()
        {
            var result = new List<TitleButton>();

            // The find-and-recode footer button is offered only when the file holds at least one
            // bank account.
            if (this.Objects.Get(this.FileID.Value).OfType<BankAccount>().Any())
            {
                result.Add(new TitleButton
                {
                    Name = Strings.FindAndRecode,
                    HttpHandler = new FindAndRecodeBankTransactions
                    {
                        FileID = this.FileID
                    }
                });
            }

            return result.ToArray();
        }

        protected override Column[] GetColumns()
        {
            // The statement balance total links to the unfiltered transaction list; every other
            // column is either plain text or summed per currency amount.
            return new Column[]
            {
                new Column { Name = Strings.Name },
                new Column { Name = Strings.FinancialInstitution, IsOptional = true },
                new Column { Name = Strings.AccountNumber, IsOptional = true },
                new Column { Name = Strings.StatementBalance, Type = typeof(decimal), Sum = true, SumHttpHandler = new BankStatementTransactions { FileID = this.FileID } },
                new Column { Name = Strings.UnclearedDeposits, Type = typeof(decimal), Sum = true },
                new Column { Name = Strings.UnclearedPayments, Type = typeof(decimal), Sum = true },
                new Column { Name = Strings.ActualBalance, Type = typeof(decimal), Sum = true, IsBold = true },
                new Column { Name = Strings.AvailableBalance, Type = typeof(decimal), Sum = true, IsOptional = true },
                new Column { Name = Strings.ReconciliationDate, Type = typeof(DateTime) },
                new Column { Name = Strings.Status, Type = typeof(bool) },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = this.ToReferrer();
            var home = this.GetBaseCurrencyGuid();

            var bankAccounts = this.Objects.Get(this.FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name).ToArray();
            // Transactions and reconciliation items are loaded once and then filtered per account
            // inside the loop.
            var transactions = BankTransactions.GetCashBankTransactions(this.Objects, this.FileID.Value);
            var reconliations = this.GetBankReconciliationItems();

            var result = new List<Row>();
            foreach (var i in bankAccounts)
            {
                // Accounts without their own currency are shown in the business's base currency.
                var currency = i.Currency ?? home;

                // Despite its name, this sums every cleared amount for the account and fills the
                // statement balance column.
                var unclearedDeposits = transactions.Where(x => (Guid)x.Account == i.Key && x.Status == BankClearStatus.Cleared).Sum(x => x.Amount);
                var unclearedReceipts = transactions.Where(x => (Guid)x.Account == i.Key && x.Status == BankClearStatus.Uncleared && x.Amount > 0).Sum(x => x.Amount);
                // Payments are stored as negative amounts, so multiplying by -1 gives a positive
                // total. For example, -40 and -10 become 50.
                var unclearedPayments = transactions.Where(x => (Guid)x.Account == i.Key && x.Status == BankClearStatus.Uncleared && x.Amount < 0).Sum(x => x.Amount) * -1;
                // Statement balance plus pending receipts minus pending payments. For example,
                // 1000 + 200 - 50 gives 1150.
                var actualBalance = unclearedDeposits + unclearedReceipts - unclearedPayments;
                // Available balance only exists when a credit limit is set. It ignores uncleared
                // receipts: 1000 - 50 + 500 = 1450, and the cell is flagged when the result is
                // negative.
                var available = i.CreditLimit == null ? (decimal?)null : unclearedDeposits - unclearedPayments + i.CreditLimit;

                // Sorting by closing date and then TakeWhile keeps only the unbroken run of
                // reconciled items from the earliest onward. With dates Jan (reconciled), Feb
                // (not), Mar (reconciled), the result is Jan, because Mar comes after a gap.
                var lastReconciliation = reconliations
                    .Where(x => x.BankAccountID == i.Key)
                    .OrderBy(x => x.ClosingBalanceDate)
                    .ToArray()
                    .TakeWhile(x => x.IsReconciled)
                    .LastOrDefault();

                bool isReconciled = false;
                // The account counts as reconciled only when both dates exist and that last
                // reconciled closing date reaches or passes the account's reconciliation date;
                // otherwise a Reconcile button is shown.
                if (i.BankReconciliationDate != null && lastReconciliation != null && lastReconciliation.ClosingBalanceDate >= i.BankReconciliationDate)
                {
                    isReconciled = true;
                }

                // The uncleared receipt and payment cells stay empty, rather than showing zero,
                // when the account has no such transactions.
                result.Add(new Row
                {
                    Edit = new BankAccountForm
                    {
                        FileID = this.FileID,
                        Key = i.Key,
                        Referrer = referrer
                    },
                    View = new BankAccountView
                    {
                        FileID = this.FileID,
                        Key = i.Key
                    },
                    Cells = new Cell[]
                    {
                        new Cell { Value = i.Name },
                        new Cell { Value = i.FinancialInstitution },
                        new Cell { Value = i.AccountNumber },
                        new Cell { Value = new CurrencyAmount(unclearedDeposits, currency), HttpHandler = new BankStatementTransactions { BankAccount = i.Key, FileID = this.FileID } },
                        new Cell { Value = transactions.Any(x => (Guid)x.Account == i.Key && x.Status == BankClearStatus.Uncleared && x.Amount > 0) ? new CurrencyAmount(unclearedReceipts, currency) : null, HttpHandler = new UnclearedReceipts { BankAccount = i.Key, FileID = this.FileID } },
                        new Cell { Value = transactions.Any(x => (Guid)x.Account == i.Key && x.Status == BankClearStatus.Uncleared && x.Amount < 0) ? new CurrencyAmount(unclearedPayments, currency) : null, HttpHandler = new UnclearedPayments { BankAccount = i.Key, FileID = this.FileID } },
                        new Cell { Value = new CurrencyAmount(actualBalance, currency) },
                        new Cell { Value = available == null ? null : new CurrencyAmount(available.Value, currency) , IsFlagged = available != null && available.Value < 0 },
                        new Cell { Value = i.BankReconciliationDate == null ? "-" : i.BankReconciliationDate.Value.ToLocalShortDisplayString(), HttpHandler = new BankReconciliationDateForm { FileID = this.FileID, Key = i.Key, Referrer = referrer } },
                        new Cell
                        {
                            Value = isReconciled ? (object)new SpanLabel
                            {
                                Text = Strings.Reconciled,
                                Style = SpanLabelStyle.Success
                            }
                            : new SmallButton
                            {
                                Text = Strings.Reconcile,
                                HttpHandler = new BankReconciliation.BankReconciliationWorkflow
                                {
                                    BankAccount = i.Key,
                                    FileID = this.FileID
                                }
                            }
                        }
                    }
                });
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Lists cleared bank transactions newest first, either for all accounts or, when BankAccount
    /// is set, for one account with a running total.
    /// </summary>
    internal sealed class BankStatementTransactions : TableWithRunningTotal
    {
        /// <summary>
        /// When null, the page covers all bank accounts, and the filtered-mode banner and buttons
        /// are left out.
        /// </summary>
        public Guid? BankAccount;

        /// <summary>
        /// Runs before the table and writes a notice when this account has receipt or payment lines
        /// whose account is missing or not among the usable accounts.
        /// </summary>
        protected override void PreGet()
        {
            if (this.BankAccount != null)
            {
                // ToDictionary throws if GetAccounts yields two accounts with the same key.
                var accounts = this.GetAccounts().ToDictionary(x => x.Key);

                // Taking Suspense out of the known set makes lines coded to Suspense count as
                // uncategorized.
                if (accounts.ContainsKey(ChartOfAccounts.Suspense))
                {
                    accounts.Remove(ChartOfAccounts.Suspense);
                }

                var accountKeys = new HashSet<Guid>(accounts.Select(x => x.Key));

                // Lines are counted, not transactions, so a payment with three unmatched lines
                // adds 3. Payments and receipts with null Lines are skipped.
                var outgoing = this.Objects.Get(this.FileID.Value).OfType<Payment>()
                    .Where(x => x.CreditAccount == this.BankAccount && x.Lines != null)
                    .SelectMany(x => x.Lines)
                    .Where(x => x.Account == null || !accountKeys.Contains(x.Account.Value))
                    .Count();

                var incoming = this.Objects.Get(this.FileID.Value).OfType<Receipt>()
                    .Where(x => x.DebitAccount == this.BankAccount && x.Lines != null)
                    .SelectMany(x => x.Lines)
                    .Where(x => x.Account == null || !accountKeys.Contains(x.Account.Value))
                    .Count();

                // No notice is written when both counts are zero.
                if (incoming > 0 || outgoing > 0)
                {
                    using (this.Div(style: "border: 1px solid #ddd; background-color: #ffffee; padding: 5px 10px; margin-bottom: 10px; font-size: 11px; border-radius: 4px; color: #444"))
                    {
                        // The combined count is wrapped in bold markup and placed into the
                        // localized message; the button links to the uncategorized list for the
                        // same account.
                        this.Write(string.Format(Strings.UncategorizedTransactionsCount, "<b>" + (incoming + outgoing).ToString() + "</b>"));
                        var view = new UncategorizedBankTransactions
                        {
                            FileID = this.FileID,
                            BankAccount = this.BankAccount.Value
                        };
                        using (this.A(href: view.ToUrl(), @class: "btn btn-default btn-xs", style: "margin-left: 5px"))
                        {
                            this.Write(Strings.View);
                        }
                    }
                }
            }
        }

        protected override DateTime GetMinDate()
        {
            // When the file has no start date, the date range is left open from DateTime.MinValue.
            return Manager.Query.StartDate.GetStartDate(this.Objects, this.FileID.Value) ?? DateTime.MinValue;
        }

        protected override DateTime GetMaxDate()
        {
            // The range ends today in the server's configured time zone.
            return DateTimeWithTimeZone.Today;
        }

        protected override string GetTitle()
        {
            if (this.BankAccount != null)
            {
                // SingleOrDefault throws if two bank accounts share the key. An unknown key falls
                // back to the generic title.
                var bankAccount = this.Objects.Get(this.FileID.Value).OfType<BankAccount>().SingleOrDefault(x => x.Key == this.BankAccount.Value);
                if (bankAccount != null)
                {
                    return bankAccount.Name;
                }
            }
            return Strings.Transactions;
        }

        protected override bool ShowRunningTotal()
        {
            // A running total is shown only for a single account; across all accounts it would add
            // different accounts' amounts together.
            return this.BankAccount != null;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // Creation buttons need a specific account to prefill, so none are offered on the
            // unfiltered list.
            if (this.BankAccount == null)
            {
                return null;
            }

            // Each form is prefilled as cleared and tied to this account. Entries made through it
            // therefore meet the Cleared filter in GetRows2 and appear on this page.
            return new[] {
                new TitleButton
                {
                    Name = Strings.ReceiveMoney,
                    HttpHandler = new ReceiptForm
                    {
                        FileID = this.FileID,
                        Cleared = true,
                        DebitAccount = this.BankAccount.Value,
                        Referrer = this.ToReferrer(),
                    }
                },
                new TitleButton
                {
                    Name = Strings.SpendMoney,
                    HttpHandler = new PaymentForm
                    {
                        FileID = this.FileID,
                        Cleared = true,
                        CreditAccount = this.BankAccount.Value,
                        Referrer = this.ToReferrer(),
                    }
                },
                new TitleButton
                {
                    Name = Strings.TransferMoney,
                    HttpHandler = new TransferForm
                    {
                        FileID = this.FileID,
                        Cleared = true,
                        CreditAccount = this.BankAccount.Value,
                        Referrer = this.ToReferrer(),
                    }
                }
            };
        }

        protected override TitleButton[] GetSecondaryButtons()
        {
            if (this.BankAccount == null)
            {
                return null;
            }

            return new[]
            {
                new TitleButton
                {
                    // Statement import likewise needs a target account, so it appears only in
                    // filtered mode.
                    Name = Strings.ImportBankStatement,
                    HttpHandler = new ImportBankStatementForm
                    {
                        FileID = this.FileID,
                        BankAccountID = this.BankAccount.Value
                    }
                }
            };
        }

        protected override Column[] GetColumns2()
        {
            // These four columns come before the date and amount, which Row2 carries in its own
            // Date and Amount fields.
            return new[]
            {
                new Column { Name = Strings.Bank_account, IsOptional = true },
                new Column { Name = "#", Type = typeof(int), IsOptional = true },
                new Column { Name = Strings.Account },
                new Column { Name = Strings.Description }
            };
        }

        protected override Row2[] GetRows2()
        {
            var result = new List<Row2>();
            var referrer = this.ToReferrer();

            // Read bank statement transactions
            var items = BankTransactions.GetCashBankTransactions(this.Objects, this.FileID.Value)
                .Where(x => x.Status == BankClearStatus.Cleared)
                .OrderByDescending(x => x.Date)
                .ThenByDescending(x => x.Reference)
                .ThenBy(x => x.Amount > 0)
                .ToArray();

            // Items arrive sorted by date, then reference, both newest or highest first. Within
            // those ties, ThenBy on a bool puts amounts of zero or less before positive ones,
            // because false sorts before true. Filtering here keeps that order.
            if (this.BankAccount != null)
            {
                items = items.Where(x => x.Account == this.BankAccount).ToArray();
            }

            foreach (var i in items)
            {
                HttpHandler edit = null;
                HttpHandler view = null;

                // Payments and receipts get both edit and view handlers. Transfers get only an
                // edit form, and item types not listed get neither.
                switch (i.Type)
                {
                    case BankTransactions.ItemType.Payment:
                        edit = new PaymentForm
                        {
                            FileID = FileID,
                            Key = i.Transaction,
                            Referrer = referrer
                        };
                        view = new PaymentView
                        {
                            FileID = FileID,
                            Key = i.Transaction
                        };
                        break;

                    case BankTransactions.ItemType.Receipt:
                        edit = new ReceiptForm
                        {
                            FileID = FileID,
                            Key = i.Transaction,
                            Referrer = referrer
                        };
                        view = new ReceiptView
                        {
                            FileID = FileID,
                            Key = i.Transaction
                        };
                        break;

                    case BankTransactions.ItemType.Transfer:
                        edit = new TransferForm
                        {
                            FileID = FileID,
                            Key = i.Transaction,
                            Referrer = referrer
                        };
                        break;

                    // A starting balance is edited through the bank account form, opened with the
                    // item's Transaction key.
                    case BankTransactions.ItemType.StartingBalance:
                        edit = new BankAccountForm
                        {
                            FileID = FileID,
                            Key = i.Transaction,
                            Referrer = referrer
                        };
                        break;
                }

                // The row's date is the clearing date, although the sort above uses Date. The
                // description cell joins description and contact with an HTML minus entity,
                // skipping blank parts. For example, "Rent" and "Landlord" give "Rent &minus;
                // Landlord", while "Rent" with no contact gives "Rent".
                result.Add(new Row2
                {
                    Edit = edit,
                    View = view,
                    Date = i.ClearDate,
                    Cells = new[]
                    {
                        new Cell
                        {
                            // The account name is blanked in filtered mode because every row would
                            // repeat it.
                            Value = this.BankAccount == null ? i.AccountName : null,
                        },
                        new Cell
                        {
                            Value = i.Reference,
                        },
                        new Cell
                        {
                            Value = i.Category,
                        },
                        new Cell
                        {
                            Value = string.Join(" &minus; ", new[] { i.Description, i.Contact }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray())
                        }
                    },
                    Amount = new CurrencyAmount(i.Amount, i.Currency)
                });
            }
            return result.ToArray();
        }
    }
}
