/*
 * Rewrites each journal entry that has lines into receipts, payments and transfers. Each line gets
 * a signed amount of debit minus credit, and lines on the generic cash-at-bank or cash-on-hand
 * accounts are pointed at their specific bank or cash account. Any imbalance becomes an extra line
 * with no account. Lines are then split into bank/cash lines and the rest. A net inflow becomes a
 * receipt and a net outflow a payment, and other bank/cash accounts get transfers. Entries made
 * only of bank/cash lines become transfers alone, and entries with no bank/cash lines produce
 * nothing.
 */
using System.Linq;
using System;
using Manager.Model;
using ProtoBuf;
using Manager;

namespace ManagerServer.HttpHandlers.Businesses.Business.Internal
{
	sealed class ConvertJournalEntries : HtmlResource
	{
		public override void Get ()
		{
			// Both dictionaries are keyed by account Key and serve only as membership tests for
			// known bank and cash accounts.
			var bankAccounts = Objects.Get (FileID.Value).OfType<BankAccount> ().ToDictionary (x => x.Key);
			var cashAccounts = Objects.Get (FileID.Value).OfType<CashAccount> ().ToDictionary (x => x.Key);
			// ToArray takes a snapshot, so the loop is unaffected by the objects put into the
			// store inside it.
			foreach (JournalEntry je in Objects.Get (FileID.Value).OfType<JournalEntry> ().Where(x => x.Lines != null).ToArray ())
			{
				// The lines are cloned so that changing Amount and Account does not alter the
				// journal entry kept as Obsolete_JournalEntry.
				var lines = Serializer.DeepClone (je.Lines).ToList ();
				foreach (var line in lines) {
					// Example: Debit 100 gives 100, and Credit 40 gives -40.
					line.Amount = (line.Debit ?? 0) - (line.Credit ?? 0);
					// A line is redirected only when its bank account still exists, and otherwise
					// it stays on the generic account.
					if (line.Account == ChartOfAccounts.CashAtBank && line.BankAccount.HasValue && bankAccounts.ContainsKey (line.BankAccount.Value))
						line.Account = line.BankAccount;
					if (line.Account == ChartOfAccounts.CashOnHand && line.CashAccount.HasValue && cashAccounts.ContainsKey (line.CashAccount.Value))
						line.Account = line.CashAccount;
				}
				// Example: lines of 100 and -60 total 40, so a -40 line with no account is added,
				// and that line lands in the non-bank group.
				var total = lines.Sum (x => x.Amount);
				if (total != 0)
					lines.Add (new TransactionLine { Amount = total * -1 });
				// The key true holds lines on a known bank or cash account, and false holds
				// everything else.
				var grouped = lines.GroupBy (x => x.Account.HasValue && (bankAccounts.ContainsKey (x.Account.Value) || cashAccounts.ContainsKey (x.Account.Value))).ToDictionary (x => x.Key, x => x.ToList ());
				if (grouped.ContainsKey (true)) {
					// Amounts are netted per account, zero nets are dropped, and the rest are
					// sorted by size ignoring sign, so accounts[0] is the account that moved most.
					var accounts = grouped [true].GroupBy (x => x.Account.Value).Select (x => new { Account = x.Key, Amount = x.Sum (y => y.Amount) }).Where (x => x.Amount != 0).OrderByDescending (x => x.Amount > 0 ? x.Amount : x.Amount * -1).ToArray ();
					if (grouped.ContainsKey (false)) {
						// A positive net means money came into bank/cash, so the entry becomes a
						// receipt. The other lines are negated, so an income line of -100 becomes
						// 100.
						var amount = accounts.Sum (x => x.Amount);
						if (amount > 0) {
							var rec = new Receipt { Date = je.Date.Value, Description = je.Narration, Key = je.Key, Obsolete_JournalEntry = je, Reference = je.Reference, Lines = grouped [false].ToArray (), DebitAccount = accounts [0].Account };
							foreach (var line in rec.Lines) {
								line.Amount *= -1;
							}
							Objects.Put (FileID.Value, rec);
						}
						if (amount < 0) {
							// A negative net means money went out, and the payment keeps the other
							// lines with their debit-positive signs.
							var pay = new Payment { Date = je.Date.Value, Description = je.Narration, Key = je.Key, Obsolete_JournalEntry = je, Reference = je.Reference, Lines = grouped [false].ToArray (), CreditAccount = accounts [0].Account };
							Objects.Put (FileID.Value, pay);
						}
						// Each remaining account gets a transfer against accounts[0]. CreditAmount
						// is kept positive, and the direction follows the sign of the account's
						// net.
						if (accounts.Length > 1) {
							foreach (var ta in accounts.Skip (1)) {
								if (ta.Amount > 0)
									Objects.Put (FileID.Value, new Transfer { Date = je.Date.Value, Description = je.Narration, Key = Guid.NewGuid(), Reference = je.Reference, CreditAmount = ta.Amount, CreditAccount = accounts [0].Account, DebitAccount = ta.Account, Obsolete_JournalEntry = je }); 
								if (ta.Amount < 0)
									Objects.Put (FileID.Value, new Transfer { Date = je.Date.Value, Description = je.Narration, Key = Guid.NewGuid(), Reference = je.Reference, CreditAmount = ta.Amount * -1, CreditAccount = ta.Account, DebitAccount = accounts [0].Account , Obsolete_JournalEntry = je }); 
							}
						}
					} else {
						// This branch has no non-bank lines. An ascending sort puts the largest
						// outflow first, and zero nets are not removed here.
						accounts = grouped [true].GroupBy (x => x.Account.Value).Select (x => new { Account = x.Key, Amount = x.Sum (y => y.Amount) }).OrderBy (x => x.Amount).ToArray ();
						// The first transfer reuses the journal entry's key, and each later one
						// gets a fresh Guid.
						var key = je.Key;
						foreach (var ta in accounts.Skip (1)) {
							var tr = new Transfer { Date = je.Date.Value, Key = key, Description = je.Narration, Reference = je.Reference, CreditAmount = ta.Amount >= 0 ? ta.Amount : ta.Amount * -1, CreditAccount = ta.Amount >= 0 ? accounts [0].Account : ta.Account, DebitAccount = ta.Amount >= 0 ? ta.Account : accounts [0].Account , Obsolete_JournalEntry = je};
							Objects.Put (FileID.Value, tr);
							key = Guid.NewGuid ();
						}
					}
				}
			}
			Write ("OK");
		}
	}
}
