/*
 * Shows one reconciliation period's bank transactions as a checklist and saves the ticks as clear
 * statuses. Get finds the period whose closing balance key equals AccountReconciliationBalance and
 * lists the account's transactions through GetTransactions. It renders each transaction as a
 * hidden key plus a Cleared checkbox under indexed names. The form posts back to this page's own
 * URL, where Post reads the rows as FormData, sets the status on the matching payment, receipt or
 * transfer side, stores each object and redirects to BankReconciliationWorkflow.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts.BankReconciliation
{
    using System;
    using System.Linq;
    using System.Net;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;
    using ManagerServer.Extensions;

    // The last step of a bank reconciliation (BankReconciliationWorkflow): the bank account's transactions up to the
    // statement's closing date, ticked where the statement shows them; ticked ones are cleared, the others uncleared.
    sealed class BankReconciliationTransactions : HtmlResource
    {
        /// <summary>
        /// The key of the statement closing balance that picks the period. Get needs exactly one
        /// period with this key, because Single throws otherwise.
        /// </summary>
        public Guid AccountReconciliationBalance;
        /// <summary>
        /// The bank account being reconciled. It filters the transactions, and in Post it decides
        /// which side of a transfer is set.
        /// </summary>
        public Guid BankAccount;

        /// <summary>
        /// The shape of the posted form: row i arrives as Items[i].Key and Items[i].Cleared.
        /// </summary>
        public sealed class FormData
        {
            public Item[] Items;

            public sealed class Item
            {
                public Guid Key;
                /// <summary>
                /// An unticked checkbox sends nothing, so Cleared stays false and the row is saved
                /// as uncleared.
                /// </summary>
                public bool Cleared;
            }
        }

        /// <summary>
        /// Keeps this account's transactions dated up to the closing date that are either still
        /// uncleared, whatever their date, or were cleared inside the period. Ones cleared before
        /// the opening date drop out. With no opening date the lower bound is DateTime.MinValue, so
        /// every earlier clear date is kept. Rows come oldest first.
        /// </summary>
        BankTransactions.Item[] GetTransactions(BankReconciliations.Item period)
        {
            return BankTransactions.GetCashBankTransactions(Objects, FileID.Value)
                .Where(x => x.Account == BankAccount && x.Date <= period.ClosingBalanceDate)
                .Where(x => x.Status == BankClearStatus.Uncleared || (x.ClearDate >= (period.OpeningBalanceDate ?? DateTime.MinValue) && x.ClearDate <= period.ClosingBalanceDate))
                .OrderBy(x => x.Date)
                .ToArray();
        }

        public override void Get()
        {
            var period = this.GetBankReconciliationItems().Single(x => x.ClosingBalanceKey == AccountReconciliationBalance);
            var bankAccount = Objects.Get(FileID.Value).OfType<BankAccount>().Single(x => x.Key == BankAccount);
            var transactions = GetTransactions(period);
            // a starting balance cleared in the period counts in its opening balance, as in the reconciliation's balance
            var openingBalance = period.OpeningBalance + transactions.Where(x => x.Type == BankTransactions.ItemType.StartingBalance).Sum(x => x.Amount);
            // Example: a period opening balance of 100 plus one starting balance of 50 in the list
            // displays 150. The starting balance row is then dropped, so it is never offered for
            // ticking.
            transactions = transactions.Where(x => x.Type != BankTransactions.ItemType.StartingBalance).ToArray();

            using (new Template(this, Strings.BankReconciliation))
            using (Form(ToUrl(), method: "POST"))
            using (Div(@class: "panel panel-default"))
            {
                using (Div(@class: "panel-heading"))
                using (Span(@class: "header"))
                    Write(Strings.BankReconciliation + " &minus; " + WebUtility.HtmlEncode(bankAccount.Name) + " &minus; " + period.ClosingBalanceDate.ToLocalShortDisplayString());

                using (Table(@class: "table table-striped", style: "margin-bottom: 0px"))
                {
                    using (THead())
                    using (Tr())
                    {
                        using (Th(style: "width: 1px; text-align: center")) Write(Strings.Cleared);
                        using (Th(style: "width: 1px; text-align: center")) Write(Strings.Date);
                        using (Th()) Write(Strings.Description);
                        using (Th(style: "text-align: right")) Write(Strings.Amount);
                    }

                    for (var i = 0; i < transactions.Length; i++)
                        using (Tr())
                        {
                            using (Td(style: "text-align: center"))
                            {
                                InputHidden(name: "Items[" + i + "].Key", value: transactions[i].Transaction.ToString());
                                InputCheckbox(name: "Items[" + i + "].Cleared", value: "true", @checked: transactions[i].Status == BankClearStatus.Cleared);
                            }
                            using (Td(style: "text-align: center; white-space: nowrap")) Write(transactions[i].Date.ToLocalShortDisplayString());
                            // Description, contact and category are joined with blank parts
                            // skipped, then encoded as one string; Rent, a blank contact and
                            // Premises give Rent - Premises.
                            using (Td()) Write(WebUtility.HtmlEncode(string.Join(" - ", new[] { transactions[i].Description, transactions[i].Contact, transactions[i].Category }.Where(x => !string.IsNullOrWhiteSpace(x)))));
                            using (Td(style: "text-align: right; white-space: nowrap")) Write(transactions[i].Amount.ToCurrencyString(transactions[i].Currency));
                        }
                }

                using (Div(@class: "panel-footer"))
                {
                    // The row count is written under the bare name Items, next to the indexed
                    // fields.
                    InputHidden(name: "Items", value: transactions.Length.ToString());
                    using (Table(style: "margin-bottom: 10px"))
                    {
                        Line(Strings.Opening_balance, openingBalance.ToCurrencyString(bankAccount.Currency));
                        Line(string.Format(Strings.ClosingBalanceAsPerBankStatement, WebUtility.HtmlEncode(bankAccount.Name), period.ClosingBalanceDate.ToLocalShortDisplayString()), period.ClosingBalance.ToCurrencyString(bankAccount.Currency));
                        // The label follows period.IsReconciled. The amount is computed from the
                        // period's own opening balance, net movement and closing balance, not from
                        // the adjusted opening balance shown above.
                        Line(period.IsReconciled ? Strings.Balanced : Strings.Unbalanced, (period.OpeningBalance + period.NetMovementAsPerTransactions - period.ClosingBalance).ToCurrencyString(bankAccount.Currency));
                    }
                    InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Strings.Next);
                }
            }
        }

        void Line(string label, string amount)
        {
            using (Tr())
            {
                using (Td(style: "padding-right: 20px")) Write(label);
                using (Td(style: "text-align: right; font-weight: bold")) Write(amount);
            }
        }

        public override void Post()
        {
            var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);
            // Objects are indexed by key so that each posted row finds its object directly.
            var objects = Objects.Get(FileID.Value).ToDictionary(x => x.Key);

            foreach (var item in form.Items ?? new FormData.Item[0])
            {
                Manager.Model.Object o;
                // Null entries, and keys that match no object, are skipped.
                if (item == null || !objects.TryGetValue(item.Key, out o))
                    continue;

                var status = item.Cleared ? BankClearStatus.Cleared : BankClearStatus.Uncleared;
                if (o is Payment)
                    ((Payment)o).BankClearStatus = status;
                else if (o is Receipt)
                    ((Receipt)o).BankClearStatus = status;
                else if (o is Transfer && ((Transfer)o).CreditAccount == BankAccount)
                    ((Transfer)o).CreditClearStatus = status;
                else if (o is Transfer)
                    ((Transfer)o).DebitClearStatus = status;
                else
                    continue;

                // Each changed object is stored on its own, once per row.
                Objects.Put(FileID.Value, o);
            }

            Response.RedirectLocation = new BankReconciliationWorkflow { FileID = FileID, BankAccount = BankAccount }.ToUrl();
        }
    }
}
