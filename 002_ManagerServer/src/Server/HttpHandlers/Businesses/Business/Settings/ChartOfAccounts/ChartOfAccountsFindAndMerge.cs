/*
 * Merges duplicate general ledger accounts in the current file when the page is requested, then
 * redirects to the chart of accounts. Accounts with a non-blank name are grouped by code, name and
 * category. In each group of two or more, the first account is kept and the rest are folded into
 * it. Lines in journal entries, payments, receipts, expense claims, sales and purchase invoices
 * and credit notes that point at a folded account are repointed to the kept one and saved. The
 * folded accounts are then removed, and the kept account takes the combined starting balance.
 */
using Manager.Model;
using Manager.Model.Enums;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts
{
    sealed class ChartOfAccountsFindAndMerge : HtmlResource
    {
        public override void Get()
        {
            // Null or whitespace names are skipped, so unnamed accounts are never merged. The
            // anonymous-type key compares code, name and category by value, so accounts that
            // differ in any one of them stay separate.
            foreach (var i in this.Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>().Where(x => !string.IsNullOrWhiteSpace(x.Name)).GroupBy(x => new { x.Code, x.Name, x.Category }).Where(x => x.Count() > 1))
            {
                // Debits count as positive and credits as negative, and accounts without a
                // starting balance add nothing. For example, a debit of 100 and a credit of 30
                // give 70.
                decimal openingBalance = i.Where(x => x.HasStartingBalance).Sum(x => x.StartingBalanceType == StartingBalanceType.Credit ? x.StartingBalance * -1 : x.StartingBalance);
                // Which account survives depends on the order in which the store returns the
                // accounts.
                GeneralLedgerAccount target = i.First();
                // Only the accounts to be folded away are listed here; the surviving account's own
                // key is left out.
                var ids = new System.Collections.Generic.HashSet<System.Guid>(i.Skip(1).Select(x => x.Key));
                System.Guid targetID = target.Key;

                // ToArray reads all entries before any Put, so writing back does not happen while
                // the store's sequence is still being read.
                foreach (JournalEntry j in this.Objects.Get(FileID.Value).OfType<JournalEntry>().ToArray())
                {
                    // Entries with no lines have nothing to repoint.
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    // An entry is written back only if at least one of its lines was repointed.
                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                // This repeats the same repointing for payments, and the blocks below do the same
                // for each remaining transaction type.
                foreach (Payment j in this.Objects.Get(FileID.Value).OfType<Payment>().ToArray())
                {
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                foreach (Receipt j in this.Objects.Get(FileID.Value).OfType<Receipt>().ToArray())
                {
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                foreach (ExpenseClaim j in this.Objects.Get(FileID.Value).OfType<ExpenseClaim>().ToArray())
                {
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                foreach (SalesInvoice j in this.Objects.Get(FileID.Value).OfType<SalesInvoice>().ToArray())
                {
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                foreach (PurchaseInvoice j in this.Objects.Get(FileID.Value).OfType<PurchaseInvoice>().ToArray())
                {
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                foreach (CreditNote j in this.Objects.Get(FileID.Value).OfType<CreditNote>().ToArray())
                {
                    if (j.Lines == null) continue;

                    bool changed = false;

                    foreach (TransactionLine k in j.Lines)
                    {
                        if (k.Account.HasValue && ids.Contains(k.Account.Value))
                        {
                            k.Account = targetID;
                            changed = true;
                        }
                    }

                    if (changed) this.Objects.Put(FileID.Value, j);
                }

                // Duplicates are removed only after every transaction type has been repointed, so
                // no saved line is left pointing at them.
                foreach (System.Guid t in ids)
                {
                    this.Objects.Remove(FileID.Value, t);
                }

                // The total is stored as a non-negative amount plus a side, and a zero total
                // clears HasStartingBalance. For example, -70 becomes 70 Credit, while 70 stays 70
                // Debit.
                target.StartingBalance = openingBalance;
                target.HasStartingBalance = openingBalance != 0;
                target.StartingBalanceType = StartingBalanceType.Debit;

                if (target.StartingBalance < 0)
                {
                    target.StartingBalance *= -1;
                    target.StartingBalanceType = StartingBalanceType.Credit;
                }

                this.Objects.Put(FileID.Value, target);
            }

            // The redirect is set even when no duplicates were found.
            Response.RedirectLocation = new ChartOfAccounts { FileID = this.FileID }.ToUrl();
        }
    }
}
