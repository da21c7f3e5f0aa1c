/*
 * GetTransactions runs each line through GetAmount and GetTransaction, signing each posting and
 * summing the unsigned amounts into total. GetMoneyTransaction builds a bank or cash posting.
 * Complete then stamps the shared fields on the gathered transactions. GetAmount rounds to the
 * currency's decimals before any tax is added, so tax is worked out on the rounded net amount.
 */
namespace Manager.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model;

    // The ledger side of a document's lines: a line's amount (quantity, discount, tax included) and the transaction
    // that posts it to the line's account and subsidiary (bank account, customer, sales invoice...).
    static class DocumentLines
    {
        /// <summary>
        /// Quantity defaults to 1 and Discount is a percentage; for example, 3 at 10.00 with a 10%
        /// discount gives 30 / 100 * 90 = 27.00 before tax. A null or zero discount leaves the
        /// amount as it is, and a 100% discount gives zero.
        /// </summary>
        public static decimal GetAmount(GeneralLedgerContext.Context context, TransactionLine line, bool amountsIncludeTax, Guid? currency)
        {
            var amount = line.Amount * (line.Qty ?? 1);
            if (amount != 0 && line.Discount != null && line.Discount != 0)
                amount = amount / 100 * (100 - line.Discount.Value);
            amount = context.Round(amount, currency);
            // Tax is added only when amounts exclude it and the context knows the tax code; the
            // second value of each pair CalculateTaxAmounts returns is summed on. An unknown code
            // adds nothing.
            if (!amountsIncludeTax && line.TaxCode != null && context.TaxCodes.ContainsKey(line.TaxCode.Value))
                amount += context.TaxCodes[line.TaxCode.Value].CalculateTaxAmounts(amount, Manager.Model.Master.Currencies.GetDecimalDigits(currency), false).Sum(x => x.Item2);
            return amount;
        }

        // the transactions of a document's lines, debited (sign 1) or credited (sign -1), and their total
        public static List<Transaction> GetTransactions(GeneralLedgerContext.Context context, TransactionLine[] lines, bool amountsIncludeTax, Guid? currency, int sign, out decimal total)
        {
            var transactions = new List<Transaction>();
            total = 0;
            // Null lines give an empty list and a total of zero.
            foreach (var line in lines ?? new TransactionLine[0])
            {
                var amount = GetAmount(context, line, amountsIncludeTax, currency);
                // total gathers the amounts before the sign is applied.
                total += amount;
                transactions.Add(GetTransaction(line, sign * amount));
            }
            return transactions;
        }

        public static Transaction GetTransaction(TransactionLine line, decimal amount)
        {
            // A line without an account posts to Suspense; the currency is left for Complete to
            // fill.
            return new Transaction
            {
                Account = line.Account ?? ChartOfAccounts.Suspense,
                Description = line.Description,
                TransactionAmount = amount,
                Qty = line.Qty,
                Tax = line.TaxCode,
                Item = line.Item,
                InventoryItem = line.InventoryItem,
                TrackingCode = line.TrackingCode,
                BankAccount = line.BankAccount,
                CashAccount = line.CashAccount,
                Customer = line.Customer,
                Supplier = line.Supplier,
                Employee = line.Employee,
                SalesInvoice = line.SalesInvoice,
                PurchaseInvoice = line.PurchaseInvoice,
                Disbursement = line.Disbursement,
                FixedAsset = line.FixedAsset,
                IntangibleAsset = line.IntangibleAsset,
                Member = line.Member,
                MemberAccount = line.MemberAccount,
                ExpenseClaimPayer = line.ExpenseClaimPayer,
                ProposedAccountAmount = line.ProposedAccountAmount
            };
        }

        // Sets what a document's transactions share: its key, date, type, reference, contact and currency.
        public static Transaction[] Complete(IEnumerable<Transaction> transactions, Guid key, DateTime date, TransactionType type, string reference, string contact, Guid? currency)
        {
            foreach (var transaction in transactions)
            {
                transaction.Key = key;
                transaction.Date = date;
                transaction.Type = type;
                transaction.Reference = reference;
                transaction.Contact = contact;
                // Keeps a currency already set, as GetMoneyTransaction sets from its account, and
                // fills the rest from the document.
                transaction.TransactionCurrency = transaction.TransactionCurrency ?? currency;
            }
            // The sequence is walked twice, here and by ToArray, so it should be a built
            // collection such as GetTransactions' list; otherwise the stamps may not show in the
            // result.
            return transactions.ToArray();
        }

        // The posting to a bank or cash account, by the key of the account.
        public static Transaction GetMoneyTransaction(GeneralLedgerContext.Context context, Guid? account, decimal amount)
        {
            // Bank accounts are tried before cash accounts; a key in neither, or no key at all,
            // posts to Suspense with no currency.
            if (account.HasValue && context.BankAccounts.ContainsKey(account.Value))
                return new Transaction { Account = ChartOfAccounts.CashAtBank, BankAccount = account, TransactionAmount = amount, TransactionCurrency = context.BankAccounts[account.Value].Currency };
            if (account.HasValue && context.CashAccounts.ContainsKey(account.Value))
                return new Transaction { Account = ChartOfAccounts.CashOnHand, CashAccount = account, TransactionAmount = amount, TransactionCurrency = context.CashAccounts[account.Value].Currency };
            return new Transaction { Account = ChartOfAccounts.Suspense, TransactionAmount = amount };
        }
    }
}
