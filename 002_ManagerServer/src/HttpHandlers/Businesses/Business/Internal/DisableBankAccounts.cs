/*
 * Undoes separate bank and cash accounts by turning payments, receipts and transfers back into
 * journal entries. Each BankAccount and CashAccount becomes an asset general ledger account with
 * the same key. Journal lines on the generic cash accounts are then pointed at those keys, and the
 * bank and cash tabs are switched off. Order matters: journal entries are written first, so the
 * later line rewrite covers the newly created ones.
 */
using System.Linq;
using Manager.Model;
using System.Collections.Generic;
using Manager;

namespace ManagerServer.HttpHandlers.Businesses.Business.Internal
{
	sealed class DisableBankAccounts : HtmlResource
	{
		public override void Get ()
		{
			// Transfers can only be restored from a stored journal entry, so the conversion stops
			// if any transfer lacks one.
			if (Objects.Get (FileID.Value).OfType<Transfer> ().Any (x => x.Obsolete_JournalEntry == null)) {
				Write ("Transfers");
				return;
			}
			foreach (var pay in Objects.Get (FileID.Value).OfType<Payment> ().ToArray ()) {
				if (pay.Obsolete_JournalEntry != null) { 
					// The stored entry takes the payment's key, so it is saved under the same key
					// as the payment.
					pay.Obsolete_JournalEntry.Key = pay.Key;
					Objects.Put (FileID.Value, pay.Obsolete_JournalEntry);
				} else {
					var newPut = new JournalEntry { Key = pay.Key, Date = pay.Date, Reference = pay.Reference, Narration = pay.Description, Notes = pay.Notes };
					var lines = new List<TransactionLine> ();
					// Example: payment lines of 30 and 70 give a bank credit line of 100, followed
					// by debit lines of 30 and 70.
					lines.Add (new TransactionLine { Account = ChartOfAccounts.CashAtBank, BankAccount = pay.CreditAccount.Value, Credit = pay.Lines.Sum (x => x.Amount) });
					foreach (var line in pay.Lines)
						lines.Add (new TransactionLine { Account = line.Account, Debit = line.Amount });
					newPut.Lines = lines.ToArray ();
					Objects.Put (FileID.Value, newPut);
				}
			}
			foreach (var rec in Objects.Get (FileID.Value).OfType<Receipt> ().ToArray ()) {
				if (rec.Obsolete_JournalEntry != null) { 
					rec.Obsolete_JournalEntry.Key = rec.Key;
					Objects.Put (FileID.Value, rec.Obsolete_JournalEntry);
				} else {
					var newPut = new JournalEntry { Key = rec.Key, Date = rec.Date, Reference = rec.Reference, Narration = rec.Description, Notes = rec.Notes };
					var lines = new List<TransactionLine> ();
					// This mirrors the payment case: the bank is debited with the total and each
					// line is credited.
					lines.Add (new TransactionLine { Account = ChartOfAccounts.CashAtBank, BankAccount = rec.DebitAccount.Value, Debit = rec.Lines.Sum (x => x.Amount) });
					foreach (var line in rec.Lines)
						lines.Add (new TransactionLine { Account = line.Account, Credit = line.Amount });
					newPut.Lines = lines.ToArray ();
					Objects.Put (FileID.Value, newPut);
				}
			}
			foreach (var tr in Objects.Get (FileID.Value).OfType<Transfer> ().Where (x => x.Obsolete_JournalEntry != null).ToArray ()) {
				tr.Obsolete_JournalEntry.Key = tr.Key;
				Objects.Put (FileID.Value, tr.Obsolete_JournalEntry);
			}
			foreach (var ba in Objects.Get(FileID.Value).OfType<BankAccount> ().ToArray ()) {
				// The general ledger account reuses the bank account's Key, so lines that point at
				// the bank account now point at this account.
				Objects.Put (FileID.Value, new GeneralLedgerAccount { Key = ba.Key, Category = ChartOfAccountsCategory.Assets, Name = ba.Name });
			}
			foreach (var ca in Objects.Get (FileID.Value).OfType<CashAccount> ().ToArray ()) {
				Objects.Put (FileID.Value, new GeneralLedgerAccount { Key = ca.Key, Category = ChartOfAccountsCategory.Assets, Name = ca.Name });
			}
			foreach (var je in Objects.Get(FileID.Value).OfType<JournalEntry>().ToArray()) {
				// Lines on the generic cash accounts are switched to the specific account key,
				// which now names a general ledger account.
				foreach (var tl in je.Lines) {
					if (tl.Account == ChartOfAccounts.CashAtBank)
						tl.Account = tl.BankAccount;
					if (tl.Account == ChartOfAccounts.CashOnHand)
						tl.Account = tl.CashAccount;
				}
				Objects.Put (FileID.Value, je);
			}
			// The bank and cash account tabs are hidden because those account types are no longer
			// used.
			foreach (var tab in Objects.Get (FileID.Value).OfType<Manager.Model.Tabs> ().ToArray ()) {
				tab.BankAccounts = false;
				tab.CashAccounts = false;
				Objects.Put (FileID.Value, tab);
			}
			Write ("OK");
		}
	}
}
