/*
 * Shows the transactions of the single cash account named by CashAccount, with a running balance
 * handled by the TableWithRunningTotal base. Rows come from
 * BankTransactions.GetCashBankTransactions, filtered to this account. Each row's transaction type
 * picks the form used for editing and, for payments and receipts, the view. The date range runs
 * from the file's start date to today. The title buttons prefill new receipts, payments and
 * transfers with this account on the correct side.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CashAccounts
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Query;
    using ManagerServer.HttpHandlers.Businesses.Business.BankAccounts;

    // A cash account's receipts, payments and transfers with the running balance (a cash account has no clearing).
    sealed class CashAccountTransactions : TableWithRunningTotal
    {
        /// <summary>
        /// Key of the cash account to show; set it before rendering. If it matches no account, the
        /// title falls back to the generic heading and the row filter yields nothing.
        /// </summary>
        public Guid CashAccount;

        protected override string GetTitle()
        {
            // SingleOrDefault expects at most one account with this key; none gives null.
            var cashAccount = Objects.Get(FileID.Value).OfType<CashAccount>().SingleOrDefault(x => x.Key == CashAccount);
            return cashAccount == null ? Strings.Transactions : cashAccount.Name;
        }

        protected override DateTime GetMinDate()
        {
            // With no start date the lower bound is DateTime.MinValue, so it excludes nothing.
            return Manager.Query.StartDate.GetStartDate(Objects, FileID.Value) ?? DateTime.MinValue;
        }

        protected override DateTime GetMaxDate()
        {
            return DateTimeWithTimeZone.Today;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // Money received debits the cash account, while payments and transfers credit it, so a
            // transfer opened here starts with this account as the source.
            return new[]
            {
                new TitleButton { Name = Strings.ReceiveMoney, HttpHandler = new ReceiptForm { FileID = FileID, DebitAccount = CashAccount, Referrer = ToReferrer() } },
                new TitleButton { Name = Strings.SpendMoney, HttpHandler = new PaymentForm { FileID = FileID, CreditAccount = CashAccount, Referrer = ToReferrer() } },
                new TitleButton { Name = Strings.TransferMoney, HttpHandler = new TransferForm { FileID = FileID, CreditAccount = CashAccount, Referrer = ToReferrer() } },
            };
        }

        protected override Column[] GetColumns2()
        {
            return new[]
            {
                new Column { Name = "#", Type = typeof(int), IsOptional = true },
                new Column { Name = Strings.Account },
                new Column { Name = Strings.Description },
            };
        }

        protected override Row2[] GetRows2()
        {
            var referrer = ToReferrer();
            // The edit handler is chosen by type: Payment opens PaymentForm, Receipt opens
            // ReceiptForm, Transfer opens TransferForm, and any other type opens CashAccountForm
            // keyed by the transaction. Only payments and receipts get a view; other rows have a
            // null View. The description cell joins the description and contact with an HTML minus
            // sign and drops blank parts, so "Stationery" with an empty contact shows just
            // "Stationery". Amounts stay in each transaction's own currency.
            return BankTransactions.GetCashBankTransactions(Objects, FileID.Value).Where(x => x.Account == CashAccount).Select(x => new Row2
            {
                Edit = x.Type == BankTransactions.ItemType.Payment ? new PaymentForm { FileID = FileID, Key = x.Transaction, Referrer = referrer }
                    : x.Type == BankTransactions.ItemType.Receipt ? new ReceiptForm { FileID = FileID, Key = x.Transaction, Referrer = referrer }
                    : x.Type == BankTransactions.ItemType.Transfer ? new TransferForm { FileID = FileID, Key = x.Transaction, Referrer = referrer }
                    : (HttpHandler)new CashAccountForm { FileID = FileID, Key = x.Transaction, Referrer = referrer },
                View = x.Type == BankTransactions.ItemType.Payment ? new PaymentView { FileID = FileID, Key = x.Transaction }
                    : x.Type == BankTransactions.ItemType.Receipt ? (HttpHandler)new ReceiptView { FileID = FileID, Key = x.Transaction } : null,
                Date = x.Date,
                Cells = new[]
                {
                    new Cell { Value = x.Reference },
                    new Cell { Value = x.Category },
                    new Cell { Value = string.Join(" &minus; ", new[] { x.Description, x.Contact }.Where(y => !string.IsNullOrWhiteSpace(y))) },
                },
                Amount = new CurrencyAmount(x.Amount, x.Currency),
            }).ToArray();
        }
    }
}
