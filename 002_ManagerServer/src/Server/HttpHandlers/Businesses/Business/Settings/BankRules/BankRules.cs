/*
 * Lists a file's bank rules in a table with columns for bank account, description, allocation
 * account and an optional tax code, plus a button that opens a new-rule form. Each row edits
 * through a BankRuleForm keyed by that rule's Key. Both the button and the edit links carry a
 * referrer built from this page.
 */
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.BankRules
{
	sealed class BankRules : Table2
	{
		protected override String GetTitle()
		{
			return Strings.BankRules;
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			var referrer = this.ToReferrer();
			return new[] { new TitleButton { Name = Manager.Globalization.Strings.NewBankRule, HttpHandler = new BankRuleForm { FileID = this.FileID, Referrer = referrer } } };
		}

		protected override Column[] GetColumns()
		{
			return new[]
				{
					new Column { Name = Strings.Bank_account },
					new Column { Name = Strings.Description },
					new Column { Name = Strings.Account },
					new Column { Name = Strings.TaxCode, IsOptional = true }
				};
		}

		protected override Row[] GetRows()
		{
			var referrer = this.ToReferrer();
			// Names of bank accounts, ledger accounts and tax codes are gathered into dictionaries
			// once, so each row needs only key lookups rather than a scan of all objects.
			var accounts = Objects.Get(FileID.Value).OfType<BankAccount>().ToDictionary(x => x.Key, x => x.Name);
			var bankRules = Objects.Get(FileID.Value).OfType<BankRule>().ToArray();
			var generalLedgerAccounts = Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>().ToDictionary(x => x.Key, x => x.Name);
			var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key);
			// Rows keep the order in which Objects.Get yields the rules; no sorting is applied.
			var rows = new Row[bankRules.Length];
			for (var i = 0; i < rows.Length; i++)
			{
				var bankRule = bankRules[i];
				// A missing or unknown key falls back: the bank account to "Any bank account", the
				// ledger account to Suspense, and the tax code to an empty cell. For example, a
				// rule whose BankAccount key is no longer among the file's bank accounts shows
				// "Any bank account".
				rows[i] = new Row
				{
					Edit = new BankRuleForm { FileID = FileID, Key = bankRule.Key, Referrer = referrer },
					Cells = new[]
					{
						new Cell { Value = bankRule.BankAccount.HasValue && accounts.ContainsKey(bankRule.BankAccount.Value) ? accounts[bankRule.BankAccount.Value] : "Any bank account" },
						new Cell { Value = bankRule.Description },
						new Cell { Value = bankRule.GeneralLedgerAccount.HasValue && generalLedgerAccounts.ContainsKey(bankRule.GeneralLedgerAccount.Value) ? generalLedgerAccounts[bankRule.GeneralLedgerAccount.Value] : Strings.Suspense },
						new Cell { Value = bankRule.TaxCode.HasValue && taxCodes.ContainsKey(bankRule.TaxCode.Value) ? taxCodes[bankRule.TaxCode.Value].Name : null },
					}
				};
			}
			return rows;
		}
	}
}
