/*
 * Renders the summary page of one cash account: a header with edit, receive, spend and transfer
 * buttons, then a printable statement. The statement shows the ten most recent transactions for
 * the account. An opening balance row sums all older ones, and a closing balance row sums every
 * transaction. The account is found by Key among the file's objects. If it is missing, the
 * response is redirected to the cash account list and nothing more is written. Every form link
 * carries the same Referrer value taken from ToReferrer, and each amount links to the form
 * matching its transaction type.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CashAccounts
{
    using System;
    using System.Linq;
    using System.Net;
    using HttpFramework;
    using HttpFramework.Html;
    using ManagerServer.Extensions;
    using Manager;
    using Manager.Model;
    using Manager.Query;
    using Manager.Globalization;

    internal sealed class CashAccountView : HtmlResource
    {
        /// <summary>
        /// Identifies the cash account to show; it is matched against CashAccount.Key and used to
        /// filter transactions.
        /// </summary>
        public Guid Key;

        public override void Get()
        {
            using (new Template(this, Strings.CashAccount))
            {
                // Computed once and passed as Referrer to every form link on the page.
                var cashAccountView = ToReferrer();

                // SingleOrDefault throws if two cash accounts share the same Key, and returns null
                // when none matches.
                var cashAccount = Objects.Get(FileID.Value).OfType<CashAccount>().SingleOrDefault(x => x.Key == Key);

                if (cashAccount == null)
                {
                    // Setting the redirect location and returning stops the statement from
                    // rendering for an unknown or deleted account.
                    Response.RedirectLocation = new CashAccounts
                    {
                        FileID = FileID
                    }.ToUrl();

                    return;
                }

                // Keeps only the cash bank transactions posted to this account; the array is read
                // several times below.
                var cashTransactions = BankTransactions.GetCashBankTransactions(Objects, FileID.Value).Where(x => x.Account == Key).ToArray();

                using (Style())
                {
                    Write("table.lines { width: 100%; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000 }");
                    Write("table.lines th { border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px 10px; text-align: left }");
                    Write("table.lines td { border-left: 1px solid #000; padding: 5px; text-align: left; padding: 5px 10px; vertical-align: top }");
                }

                using (Div(null, "panel panel-default", null))
                {
                    using (var head = Div(null, "panel-heading"))
                    using (var table = Table(null, null, "border-collapse: separate; width: 100%"))
                    using (var tr = Tr())
                    {
                        using (var td = Td(null, null, "padding-right: 10px; white-space: nowrap; width: 1px; height: 32px"))
                        using (Span(null, "header"))
                            Write(WebUtility.HtmlEncode(cashAccount.Name));

                        using (var td = Td(null, null, "padding: 0px 10px; white-space: nowrap; width: 1px; border-right: 1px solid #ddd"))
                        using (var link = A(new CashAccountForm { FileID = FileID, Key = Key, Referrer = cashAccountView }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-right: 5px"))
                            Write(Strings.Edit);

                        using (var td = Td(null, null, "padding: 0px 10px; white-space: nowrap; border-left: 1px solid #fff"))
                        {
                            // A receipt opens with this account as the debit side, while payment
                            // and transfer both open with it as the credit side.
                            using (var link = A(new BankAccounts.ReceiptForm { FileID = FileID, DebitAccount = Key, Referrer = cashAccountView }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-right: 5px"))
                                Write(Strings.ReceiveMoney);

                            using (var link = A(new BankAccounts.PaymentForm { FileID = FileID, CreditAccount = Key, Referrer = cashAccountView }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-right: 5px"))
                                Write(Strings.SpendMoney);

                            using (var link = A(new BankAccounts.TransferForm { FileID = FileID, CreditAccount = Key, Referrer = cashAccountView }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold; margin-right: 5px"))
                                Write(Strings.TransferMoney);
                        }
                    }

                    using (Div(null, "panel-body well"))
                    using (Div("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px"))
                    {
                        using (Div(null, null, "margin-bottom: 20px; margin-top: 0px; font-weight: bold; font-size: 24px; line-height: 175%"))
                            Write(WebUtility.HtmlEncode(cashAccount.Name));

                        using (var table = Table(null, "lines"))
                        {
                            using (THead())
                            using (var tr = Tr())
                            {
                                using (var th = Th(null, null, "text-align: center; width: 100px"))
                                    Write(Strings.Date);

                                using (var th = Th())
                                    Write(Strings.Description);

                                using (var th = Th(null, null, "text-align: right; width: 120px"))
                                    Write(Strings.Amount);
                            }

                            using (TBody())
                            {
                                // Sorts newest first by ClearDate, keeps ten, then re-sorts oldest
                                // first for display; with 15 transactions the ten newest show in
                                // date order.
                                var lines = cashTransactions.OrderByDescending(x => x.ClearDate).Take(10).OrderBy(x => x.ClearDate).ToArray();

                                // Sums everything older than the shown ten; with 15 transactions
                                // this is the oldest 5, and with ten or fewer it is 0.
                                var startingBalance = cashTransactions.OrderByDescending(x => x.ClearDate).Skip(10).Sum(x => x.Amount);

                                // The opening row is omitted both when there are ten or fewer
                                // transactions and when older amounts net to exactly zero.
                                if (startingBalance != 0)
                                {
                                    using (var tr = Tr())
                                    {
                                        using (var td = Td(null, null, "text-align: center; white-space: nowrap; width: 100px; font-style: italic"))
                                            Write(lines.First().Date.ToLocalShortDisplayString());

                                        using (var td = Td(null, null, "font-style: italic"))
                                            Write(Strings.Opening_balance);

                                        using (var td = Td(null, null, "text-align: right; font-style: italic"))
                                            Write(startingBalance.ToCurrencyString(cashAccount.Currency));
                                    }
                                }

                                foreach (var item in lines)
                                {
                                    using (var tr = Tr())
                                    {
                                        using (var td = Td(null, null, "text-align: center; white-space: nowrap; width: 100px"))
                                            Write(item.Date.ToLocalShortDisplayString());

                                        using (var td = Td())
                                        {
                                            var description = item.Description;

                                            // A blank or whitespace description falls back to the
                                            // transaction's category.
                                            if (string.IsNullOrWhiteSpace(description))
                                                description = item.Category;

                                            Write(WebUtility.HtmlEncode(description));
                                        }

                                        using (var td = Td(null, null, "text-align: right"))
                                        {
                                            // The item type picks which form opens the
                                            // transaction, identified by item.Transaction.
                                            switch (item.Type)
                                            {
                                                case BankTransactions.ItemType.Payment:
                                                    using (A(new BankAccounts.PaymentForm { FileID = FileID, Key = item.Transaction, Referrer = cashAccountView }.ToUrl()))
                                                        Write(item.Amount.ToCurrencyString(item.Currency));
                                                    break;
                                                case BankTransactions.ItemType.Receipt:
                                                    using (A(new BankAccounts.ReceiptForm { FileID = FileID, Key = item.Transaction, Referrer = cashAccountView }.ToUrl()))
                                                        Write(item.Amount.ToCurrencyString(item.Currency));
                                                    break;
                                                case BankTransactions.ItemType.Transfer:
                                                    using (A(new BankAccounts.TransferForm { FileID = FileID, Key = item.Transaction, Referrer = cashAccountView }.ToUrl()))
                                                        Write(item.Amount.ToCurrencyString(item.Currency));
                                                    break;
                                                default:
                                                    // Other item types show a plain amount with no link.
                                                    Write(item.Amount.ToCurrencyString(item.Currency));
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // A blank row with bottom borders closes off the transaction lines
                                // before the total.
                                using (var tr = Tr())
                                {
                                    using (var td = Td(null, null, "border-bottom: 1px solid #000"))
                                        Write("&nbsp;");

                                    using (var td = Td(null, null, "border-bottom: 1px solid #000"))
                                        Write("&nbsp;");

                                    using (var td = Td(null, null, "border-bottom: 1px solid #000"))
                                        Write("&nbsp;");
                                }

                                using (var tr = Tr())
                                {
                                    // The label cell spans the date and description columns so the
                                    // total lines up under Amount.
                                    using (var td = Td(null, null, "border-left: none; text-align: right; font-weight: bold", null, 2))
                                        Write(Strings.Closing_balance);

                                    using (var td = Td(null, null, "font-weight: bold; text-align: right; border-bottom: 1px solid #000"))
                                    using (A(new CashAccountTransactions { FileID = FileID, CashAccount = Key }.ToUrl()))
                                        Write(cashTransactions.Sum(x => x.Amount).ToCurrencyString(cashAccount.Currency));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
