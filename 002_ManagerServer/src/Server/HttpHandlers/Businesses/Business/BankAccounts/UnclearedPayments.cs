/*
 * Lists one bank account's uncleared transactions with negative amounts, and offers buttons that
 * create new payments or transfers against that account. BankAccount must be set before rendering,
 * because both the buttons and the row filter read it. GetRows builds one row per matching
 * transaction, and its cells follow the order of the columns declared in GetColumns.
 */
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;
using static Manager.Query.BankTransactions;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    sealed class UnclearedPayments : Table2
    {
        public System.Guid BankAccount;

        protected override string GetTitle() => Strings.UnclearedPayments;

        /// <summary>
        /// Both new forms start with this account as the credit account and Cleared set to false,
        /// so a new entry begins uncleared. Each form gets this table as its referrer.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons() => new TitleButton[]
        {
            new TitleButton 
            { 
                Name = Strings.SpendMoney, 
                HttpHandler = new PaymentForm 
                {
                    FileID = FileID, 
                    CreditAccount = BankAccount, 
                    Referrer = this.ToReferrer(),
                    Cleared = false
                }
            },
            new TitleButton
            {
                Name = Strings.TransferMoney,
                HttpHandler = new TransferForm 
                {
                    FileID = FileID, 
                    CreditAccount = BankAccount, 
                    Referrer = this.ToReferrer(),
                    Cleared = false
                }
            }
        };

        protected override Column[] GetColumns() => new Column[]
        {
            new Column { Name = Strings.Date, Type = typeof(DateTime)},
            new Column { Name = "#", Type = typeof(int), IsOptional = true },
            new Column { Name = Strings.Account, IsOptional = true },
            new Column { Name = Strings.Payee, IsOptional = true },
            new Column { Name = Strings.Description, IsOptional = true },
            new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true, Sum = true }
        };

        protected override Row[] GetRows()
        {
            // The referrer is computed once and shared by every row's edit handler.
            var referrer = this.ToReferrer();

            // Only negative amounts are kept, so a zero amount matches neither this table nor the
            // receipts table. Rows sort newest first, and a descending reference breaks ties on
            // the same date.
            var result =
                from txn in BankTransactions.GetCashBankTransactions(Objects, FileID.Value)
                where txn.Account == BankAccount && 
                    txn.Status == BankClearStatus.Uncleared && 
                    txn.Amount < 0
                orderby txn.Date descending, txn.Reference descending
                select txn;

            // The query is materialized so that the row array can be sized to the match count.
            var items = result.ToArray();

            var rows = new Row[items.Length];

            for (var i = 0; i < rows.Length; i++)
            {
                var txn = items[i];

                HttpHandler edit = null;

                // Only payments and transfers get an edit handler. Any other transaction type
                // leaves edit null.
                if (txn.Type == ItemType.Payment)
                    edit = new PaymentForm { FileID = FileID, Key = txn.Transaction, Referrer = referrer };
                if (txn.Type == ItemType.Transfer)
                    edit = new TransferForm { FileID = FileID, Key = txn.Transaction, Referrer = referrer };

                // Dates later than today are flagged. The amount is negated for display, so for
                // example -150.00 shows as 150.00 and the summed Amount column totals positive.
                rows[i] = new Row
                {
                    Edit = edit,
                    Cells = new Cell[]
                    {
                        new Cell {Value = txn.Date, IsFlagged = txn.Date > Manager.DateTimeWithTimeZone.Today},
                        new Cell {Value = txn.Reference},
                        new Cell {Value = txn.Category},
                        new Cell {Value = txn.Contact},
                        new Cell {Value = txn.Description},
                        new Cell {Value = new CurrencyAmount(txn.Amount * -1, txn.Currency)}
                    }
                };
            }

            return rows;
        }
    }
}
