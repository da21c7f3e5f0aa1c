/*
 * Shows the general ledger movements against accounts payable for one purchase invoice, using
 * accrual basis, and offers a Spend Money button prefilled with the outstanding amount. Both
 * methods run their own ledger query and filter it to the invoice key held in PurchaseInvoice. The
 * button amount includes the invoice's own posting. The listed transactions leave that posting out
 * and have their signs flipped.
 */
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
	internal sealed class PurchaseInvoiceTransactions : TransactionViewer
	{
		public Guid PurchaseInvoice;

		protected override Table2.TitleButton[] GetPrimaryButtons()
		{
			var invoice = Objects.Get(FileID.Value).OfType<PurchaseInvoice>().SingleOrDefault(x => x.Key == PurchaseInvoice);
			// Returns null rather than an array when no invoice in the file has this key;
			// SingleOrDefault throws if two share it.
			if (invoice == null) return null;
			var suppiers = Objects.Get(FileID.Value).OfType<Supplier>().ToDictionary(x => x.Key);
			// Supplier stays null when the invoice has no From value or that key matches no
			// supplier, and the payee is then left null.
			var supplier = invoice.From.HasValue && suppiers.ContainsKey(invoice.From.Value) ? suppiers[invoice.From.Value] : null;
			string payee = null;
			if (supplier != null)
				payee = supplier.Name;

			const AccountingBasis basis = AccountingBasis.Accrual;
			// Sums every accounts payable entry for this invoice, including the invoice itself,
			// then negates it. For example, an invoice posting -100 and a payment posting +40 sum
			// to -60, giving a prefilled amount of 60.
			decimal amount = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, basis).Where(x => x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice == PurchaseInvoice).ToArray().Sum(x => x.AccountAmount) * -1;

			return new[]
			{
				new Table2.TitleButton { Name = Strings.SpendMoney, HttpHandler = new BankAccounts.PaymentForm { FileID = FileID, Referrer = ToReferrer(), Amount = amount, PurchaseInvoice = PurchaseInvoice, Payee = payee } }
			};
		}

		protected override Transaction[] GetTransactions()
		{
			// Excluding the PurchaseInvoice transaction type leaves only later movements such as
			// payments.
			var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual).Where(x => x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice == PurchaseInvoice && x.Type != TransactionType.PurchaseInvoice).ToArray();
			foreach (var t in transactions)
			{
				// All three amounts are negated together on the returned objects so they stay
				// consistent with each other.
				t.AccountAmount = t.AccountAmount * -1;
				t.TransactionAmount = t.TransactionAmount * -1;
				t.BaseAmount = t.BaseAmount * -1;
			}
			return transactions;
		}
	}
}
