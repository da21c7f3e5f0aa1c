/*
 * Renders the prompt and input for the closing balance of one bank account on one statement date.
 * For a new record (no Key), PreGet copies the date and account onto the object before rendering.
 * InnerGet then looks up the bank account and the file's base currency to build the label and a
 * currency-formatted input.
 */
using System;
using System.Linq;
using System.Net;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts.BankReconciliation
{
	sealed class BankReconciliationClosingBalanceForm : Form<Manager.Model.AccountReconciliationBalance>
	{
		public Guid BankAccount;
		public DateTime Date;

		protected override bool IsUpdateOnly => !Key.HasValue;

		protected override string Text => Manager.Globalization.Strings.BankReconciliation;

		protected override void PreGet(Manager.Model.AccountReconciliationBalance o)
		{
			// Only a new record takes these fields; an existing record keeps its stored date and
			// account.
			if (!Key.HasValue)
			{
				o.Date = Date;
				o.Account = BankAccount;
			}
		}

		protected override void InnerGet()
		{
			// Single throws if no bank account, or more than one, has this key.
			var ba = Objects.Get(FileID.Value).OfType<Manager.Model.BankAccount>().Single(x => x.Key == BankAccount);

			var currency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);

			using (Div(@class: "form-group"))
			{
				// The name and date are HTML-encoded, and their spaces become non-breaking so each
				// highlighted value stays on one line.
				using (Label(style: "width: 400px; line-height: 200%"))
					Write(string.Format(Manager.Globalization.Strings.ClosingBalanceAsPerBankStatement, "<span style=\"background-color: yellow; padding: 3px; font-weight: bold\">" + WebUtility.HtmlEncode(ba.Name ?? string.Empty).Replace(" ", "&nbsp;") + "</span>", "<span style=\"background-color: yellow; padding: 3px; font-weight: bold\">" + WebUtility.HtmlEncode(Date.ToString("dd MMMM yyyy")).Replace(" ", "&nbsp;") + "</span>"));
				// The input starts as zero formatted in the base currency, and its value is bound
				// to ClosingBalance.
				InputText(@class: "form-control", style: "width: 150px; text-align: right", value: 0m.ToCurrencyString(currency, true), dataBindValue: "value: ClosingBalance");
				using (P(@class: "help-block", style: "width: 400px"))
					Write(Manager.Globalization.Strings.ClosingBalanceAsPerBankStatementDescription);
			}
		}
	}
}
