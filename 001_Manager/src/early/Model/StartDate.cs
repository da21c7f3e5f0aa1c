/*
 * Builds the opening-balance journal for a start date as an array of transactions, all dated at
 * Date and flagged IsOpeningBalance. Each section scans one kind of record in the
 * GeneralLedgerContext and, for every record that qualifies, adds a pair of rows. One row posts to
 * the record's own ledger account and the other posts the negated amount to StartingBalanceEquity,
 * so each pair sums to zero. Amounts are signed with debit positive and credit negative. Besides
 * the starting balances, it carries forward uncleared receipts and payments, and invoices issued
 * before the start date. When Date is unset it returns null.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Query;
    using ProtoBuf;

    [ProtoContract]
    public sealed class StartDate : Object, ITransaction
    {
        #region Serialized
        [ProtoMember(1)]
        public System.DateTime? Date;

        // Append new members at the end in increasing order, and use the next number
        // Mark previously-used but removed members as Obsolete, but do not delete or re-use them
        // Changing order or deleting or re-using will cause forward/backward compliance problems
        [ProtoMember(2)]
        public bool Obsolete_Enabled;
        #endregion

        /// <summary>
        /// Because this is an explicit interface implementation, it can only be called through an
        /// ITransaction reference. Every Add below reuses the source record's Key on both rows of
        /// its pair, which ties the two rows back to one entity.
        /// </summary>
        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            // A missing start date yields null, not an empty array, so callers have to check for
            // null. Past this point every (DateTime)this.Date cast is guaranteed to succeed.
            if (this.Date == null)
            {
                return null;
            }

            var ret = new List<Transaction>();

            // Only balance-sheet accounts (assets, liability, equity) get opening entries.
            // Accounts in any other category are skipped even when they have a starting balance.
            foreach (var a in context.GeneralLedgerAccounts.Values.Where(x => x.HasStartingBalance))
            {
                if (a.Category == ChartOfAccountsCategory.Assets
                    || a.Category == ChartOfAccountsCategory.Liability
                    || a.Category == ChartOfAccountsCategory.Equity)
                {
                    decimal startingBalance = a.StartingBalance;

                    // A credit balance is negated so that it posts as a credit. For example, a
                    // credit balance of 500 gives -500 on the account and +500 on
                    // StartingBalanceEquity.
                    if (a.StartingBalanceType == Model.Enums.StartingBalanceType.Credit)
                    {
                        startingBalance *= -1;
                    }

                    ret.Add(new Transaction { Account = a.Key, TransactionAmount = startingBalance, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.GeneralLedgerAccountOpeningBalance, TransactionCurrency = a.Currency, IsOpeningBalance = true });
                    ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, TransactionAmount = startingBalance * decimal.MinusOne, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.GeneralLedgerAccountOpeningBalance, TransactionCurrency = a.Currency, IsOpeningBalance = true });
                }
            }

            // these bank accounts only, will debit CashAtBank
            foreach (var a in context.BankAccounts.Values.Where(x => x.HasStartingBalance))
            {
                // Bank balances are taken as entered, with no StartingBalanceType check. They are
                // debited to CashAtBank with BankAccount set, so the figures can be told apart per
                // bank.
                decimal startingBalance = a.StartingBalance;
                ret.Add(new Transaction { Account = ChartOfAccounts.CashAtBank, Description = a.Name, BankAccount = a.Key, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.BankAccountOpeningBalance, TransactionAmount = startingBalance, TransactionCurrency = a.Currency, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, BankAccount = a.Key, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.BankAccountOpeningBalance, TransactionAmount = startingBalance * decimal.MinusOne, TransactionCurrency = a.Currency, IsOpeningBalance = true });
            }

            // Picks receipts dated before the start date that were paid into a known bank account
            // and were not cleared by then. That means they are still uncleared, or cleared on or
            // after the start date. With a start of 1 Jan, a receipt of 20 Dec cleared on 3 Jan is
            // included, but one cleared on 28 Dec is not.
            foreach (Receipt r in context.Receipts.Values.Where(x => x.Date < this.Date && x.DebitAccount.HasValue && context.BankAccounts.ContainsKey(x.DebitAccount.Value) && (x.BankClearStatus == Enums.BankClearStatus.Uncleared || (x.BankClearDate != null && x.BankClearDate >= this.Date))))
            {
                // This lookup cannot miss because the filter above already checked ContainsKey for
                // the same DebitAccount.
                Guid? currency = context.BankAccounts[(Guid)r.DebitAccount].Currency;
                // The amount is the plain sum of the line Amount values. No quantity, discount or
                // tax is applied, unlike the invoice sections further down.
                var amount = r.Lines.Sum(x => x.Amount);
                // CashAccount is set to the bank account key as well as BankAccount. Only the
                // CashAtBank row carries it; the equity row leaves both empty.
                ret.Add(new Transaction { Account = ChartOfAccounts.CashAtBank, Description = r.Description, BankAccount = r.DebitAccount, CashAccount = r.DebitAccount, Date = (DateTime)this.Date, Key = r.Key, Type = TransactionType.Receipt, TransactionAmount = amount, TransactionCurrency = currency, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = r.Description, Date = (DateTime)this.Date, Key = r.Key, Type = TransactionType.Receipt, TransactionAmount = amount * decimal.MinusOne, TransactionCurrency = currency, IsOpeningBalance = true });
            }

            // The filter mirrors the receipt filter but uses CreditAccount, the bank account the
            // payment came out of.
            foreach (Payment r in context.Payments.Values.Where(x => x.Date < this.Date && x.CreditAccount.HasValue && context.BankAccounts.ContainsKey(x.CreditAccount.Value) && (x.BankClearStatus == Enums.BankClearStatus.Uncleared || (x.BankClearDate != null && x.BankClearDate >= this.Date))))
            {
                Guid? currency = context.BankAccounts[(Guid)r.CreditAccount].Currency;
                // The payment is negated so that it credits CashAtBank. For example, lines of 30
                // and 20 give -50 on CashAtBank and +50 on StartingBalanceEquity.
                var amount = r.Lines.Sum(x => x.Amount) * decimal.MinusOne;
                ret.Add(new Transaction { Account = ChartOfAccounts.CashAtBank, Description = r.Description, BankAccount = r.CreditAccount, CashAccount = r.CreditAccount, Date = (DateTime)this.Date, Key = r.Key, Type = TransactionType.Payment, TransactionAmount = amount, TransactionCurrency = currency, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = r.Description, Date = (DateTime)this.Date, Key = r.Key, Type = TransactionType.Payment, TransactionAmount = amount * decimal.MinusOne, TransactionCurrency = currency, IsOpeningBalance = true });
            }

            // Cash balances are taken as entered, like bank balances, and are debited to
            // CashOnHand with CashAccount set.
            foreach (var a in context.CashAccounts.Values.Where(x => x.HasStartingBalance))
            {
                decimal startingBalance = a.StartingBalance;
                ret.Add(new Transaction { Account = ChartOfAccounts.CashOnHand, Description = a.Name, CashAccount = a.Key, TransactionAmount = startingBalance, TransactionCurrency = a.Currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.CashAccountOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, CashAccount = a.Key, TransactionAmount = startingBalance * decimal.MinusOne, TransactionCurrency = a.Currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.CashAccountOpeningBalance, IsOpeningBalance = true });
            }

            // these prepayments only, will credit CustomerCredits
            foreach (var c in context.Customers.Values.Where(x => x.HasStartingBalance && x.StartingBalanceType == Model.Enums.StartingBalanceType.Credit))
            {
                // Only customers with a credit-type starting balance reach this point, and their
                // balance is negated to a credit on CustomerCredits. For example, 200 becomes -200
                // on CustomerCredits and +200 on equity.
                decimal startingBalance = c.StartingBalance * decimal.MinusOne;

                // If StartingBalance was stored as a negative number, the negation makes it
                // positive. In that case it is clamped to zero, so the pair is still added but
                // both amounts are 0.
                if (startingBalance > 0)
                {
                    startingBalance = 0;
                }

                ret.Add(new Transaction { Account = ChartOfAccounts.CustomerCredits, Description = c.Name, Customer = c.Key, TransactionAmount = startingBalance, TransactionCurrency = c.Currency, Date = (DateTime)this.Date, Key = c.Key, Type = TransactionType.CustomerAdvancePaymentsOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = c.Name, Customer = c.Key, TransactionAmount = startingBalance * decimal.MinusOne, TransactionCurrency = c.Currency, Date = (DateTime)this.Date, Key = c.Key, Type = TransactionType.CustomerAdvancePaymentsOpeningBalance, IsOpeningBalance = true });
            }

            // these prepayments only, will debit SupplierCredits
            foreach (var c in context.Suppliers.Values.Where(x => x.HasStartingBalance && x.StartingBalanceType == Model.Enums.StartingBalanceType.Debit))
            {
                // Suppliers with a debit-type starting balance are posted as a debit to
                // SupplierCredits. For example, 150 gives +150 on SupplierCredits and -150 on
                // equity.
                decimal startingBalance = c.StartingBalance;

                // A negative stored balance is clamped to zero, mirroring the customer clamp, so
                // the pair can only ever debit SupplierCredits.
                if (startingBalance < 0)
                {
                    startingBalance = 0;
                }

                ret.Add(new Transaction { Account = ChartOfAccounts.SupplierCredits, Description = c.Name, Supplier = c.Key, TransactionAmount = startingBalance, TransactionCurrency = c.Currency, Date = (DateTime)this.Date, Key = c.Key, Type = TransactionType.SupplierAdvancePaymentsOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = c.Name, Supplier = c.Key, TransactionAmount = startingBalance * decimal.MinusOne, TransactionCurrency = c.Currency, Date = (DateTime)this.Date, Key = c.Key, Type = TransactionType.SupplierAdvancePaymentsOpeningBalance, IsOpeningBalance = true });
            }

            foreach (var a in context.Employees.Values.Where(x => x.HasStartingBalance))
            {
                decimal startingBalance = a.StartingBalance;

                // Employee balances are posted on either side, following StartingBalanceType, to
                // the EmployeeClearingAccount.
                if (a.StartingBalanceType == Model.Enums.StartingBalanceType.Credit)
                {
                    startingBalance *= -1;
                }

                ret.Add(new Transaction { Account = ChartOfAccounts.EmployeeClearingAccount, Description = a.Name, Employee = a.Key, TransactionAmount = startingBalance, TransactionCurrency = a.Currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.EmployeeOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, Employee = a.Key, TransactionAmount = startingBalance * decimal.MinusOne, TransactionCurrency = a.Currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.EmployeeOpeningBalance, IsOpeningBalance = true });
            }

            // Sales invoices issued before the start date are rebuilt from their lines. An invoice
            // whose Lines is null adds no rows at all.
            foreach (var a in context.SalesInvoices.Values.Where(x => x.IssueDate < this.Date))
            {
                if (a.Lines != null)
                {
                    var currency = default(Guid?);

                    // Currency comes from the customer only when To is set and the customer
                    // exists. Otherwise it stays null, and that null is passed on to
                    // GetDecimalDigits and Round.
                    if (a.To.HasValue && context.Customers.ContainsKey((Guid)a.To))
                    {
                        currency = context.Customers[(Guid)a.To].Currency;
                    }

                    var decimalDigits = Model.Master.Currencies.GetDecimalDigits(currency);
                    var total = 0.0M;

                    foreach (var line in a.Lines)
                    {
                        // A missing Qty counts as 1. For example, Amount 10 with Qty 3 gives 30
                        // before any discount.
                        var qty = line.Qty == null ? 1.0M : (decimal)line.Qty;
                        var amount = line.Amount * qty;

                        if (amount != 0 && line.Discount != null && line.Discount != 0)
                        {
                            // Discount is a percentage taken off the line. For example, 30 with
                            // Discount 10 becomes 30/100*90 = 27. Zero amounts and zero or null
                            // discounts skip this step.
                            amount = (amount / 100) * (100 - (decimal)line.Discount);
                        }

                        // Each line is rounded to the currency before tax is added, so the invoice
                        // total is a sum of rounded lines, not a rounding of the raw sum.
                        amount = context.Round(amount, currency);

                        // Tax is added only when the line amounts exclude tax and the tax code is
                        // known. The Item2 values returned by CalculateTaxAmounts are summed into
                        // the line. Tax-inclusive amounts are used as they stand.
                        if (a.AmountsIncludeTax == false && line.TaxCode != null && context.TaxCodes.ContainsKey((Guid)line.TaxCode))
                        {
                            amount += context.TaxCodes[(Guid)line.TaxCode].CalculateTaxAmounts(amount, decimalDigits, false).Sum(x => x.Item2);
                        }

                        total += amount;
                    }

                    // The rebuilt invoice total is debited to AccountsReceivable, with the
                    // Reference copied onto that row only.
                    ret.Add(new Transaction { Account = ChartOfAccounts.AccountsReceivable, SalesInvoice = a.Key, Customer = a.To, TransactionAmount = total, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Reference = a.Reference, Type = TransactionType.SalesInvoice, IsOpeningBalance = true });
                    ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, SalesInvoice = a.Key, Customer = a.To, TransactionAmount = total * decimal.MinusOne, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.SalesInvoice, IsOpeningBalance = true });

                    // A second pair takes ConversionBalance back off receivables. For example, a
                    // total of 1000 with ConversionBalance 400 leaves AR at +1000-400 = 600 and
                    // equity at -1000+400 = -600.
                    ret.Add(new Transaction { Account = ChartOfAccounts.AccountsReceivable, SalesInvoice = a.Key, Reference = a.Reference, Customer = a.To, TransactionAmount = a.ConversionBalance * decimal.MinusOne, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.AccountsReceivableOpeningBalance, IsOpeningBalance = true });
                    ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, SalesInvoice = a.Key, Customer = a.To, TransactionAmount = a.ConversionBalance, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.AccountsReceivableOpeningBalance, IsOpeningBalance = true });
                }
            }

            // Purchase invoices use the same line arithmetic as sales invoices. Their currency
            // comes from the supplier in From, and the signs are reversed because the invoice
            // posts to payables.
            foreach (var a in context.PurchaseInvoices.Values.Where(x => x.IssueDate < this.Date))
            {
                var currency = default(Guid?);

                if (a.From.HasValue && context.Suppliers.ContainsKey((Guid)a.From))
                {
                    currency = context.Suppliers[(Guid)a.From].Currency;
                }

                var decimalDigits = Model.Master.Currencies.GetDecimalDigits(currency);
                var total = 0.0M;

                foreach (var line in a.Lines)
                {
                    var qty = line.Qty == null ? 1.0M : (decimal)line.Qty;
                    var amount = line.Amount * qty;

                    if (amount != 0 && line.Discount != null && line.Discount != 0)
                    {
                        amount = (amount / 100) * (100 - (decimal)line.Discount);
                    }

                    amount = context.Round(amount, currency);

                    if (a.AmountsIncludeTax == false && line.TaxCode != null && context.TaxCodes.ContainsKey((Guid)line.TaxCode))
                    {
                        amount += context.TaxCodes[(Guid)line.TaxCode].CalculateTaxAmounts(amount, decimalDigits, false).Sum(x => x.Item2);
                    }

                    total += amount;
                }

                // The invoice total is credited to AccountsPayable, which is why it is negated
                // here while the equity row gets the positive total.
                ret.Add(new Transaction { Account = ChartOfAccounts.AccountsPayable, PurchaseInvoice = a.Key, Reference = a.Reference, Supplier = a.From, TransactionAmount = total * decimal.MinusOne, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.PurchaseInvoice, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, PurchaseInvoice = a.Key, Supplier = a.From, TransactionAmount = total, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.PurchaseInvoice, IsOpeningBalance = true });

                // ConversionBalance is debited back to payables. For example, a total of 800 with
                // ConversionBalance 300 leaves AP at -800+300 = -500.
                ret.Add(new Transaction { Account = ChartOfAccounts.AccountsPayable, PurchaseInvoice = a.Key, Reference = a.Reference, Supplier = a.From, TransactionAmount = a.ConversionBalance, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.AccountsPayableOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, PurchaseInvoice = a.Key, Supplier = a.From, TransactionAmount = a.ConversionBalance * decimal.MinusOne, TransactionCurrency = currency, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.AccountsPayableOpeningBalance, IsOpeningBalance = true });
            }

            // Each asset adds two pairs: cost debited to FixedAssets, and accumulated depreciation
            // credited to its contra account. For example, cost 5000 and depreciation 1200 net to
            // -3800 on equity. No TransactionCurrency is set on these rows.
            foreach (var a in context.FixedAssets.Values.Where(x => x.HasStartingBalance))
            {
                ret.Add(new Transaction { Account = ChartOfAccounts.FixedAssets, Description = a.Name, FixedAsset = a.Key, Date = (DateTime)this.Date, TransactionAmount = a.StartingBalanceCost, Key = a.Key, Type = TransactionType.FixedAssetOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, FixedAsset = a.Key, Date = (DateTime)this.Date, TransactionAmount = a.StartingBalanceCost * decimal.MinusOne, Key = a.Key, Type = TransactionType.FixedAssetOpeningBalance, IsOpeningBalance = true });

                ret.Add(new Transaction { Account = ChartOfAccounts.FixedAssetsAccumulatedDepreciation, Description = a.Name, FixedAsset = a.Key, TransactionAmount = a.StartingBalanceAccumulatedDepreciation * decimal.MinusOne, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.FixedAssetAccumulatedDepreciationOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, FixedAsset = a.Key, TransactionAmount = a.StartingBalanceAccumulatedDepreciation, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.FixedAssetAccumulatedDepreciationOpeningBalance, IsOpeningBalance = true });
            }

            // This is the same two-pair pattern as fixed assets, with amortization in place of
            // depreciation, and again no TransactionCurrency is set.
            foreach (var a in context.IntangibleAssets.Values.Where(x => x.HasStartingBalance))
            {
                ret.Add(new Transaction { Account = ChartOfAccounts.IntangibleAssets, Description = a.Name, IntangibleAsset = a.Key, Date = (DateTime)this.Date, TransactionAmount = a.StartingBalanceCost, Key = a.Key, Type = TransactionType.IntangibleAssetOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, IntangibleAsset = a.Key, Date = (DateTime)this.Date, TransactionAmount = a.StartingBalanceCost * decimal.MinusOne, Key = a.Key, Type = TransactionType.IntangibleAssetOpeningBalance, IsOpeningBalance = true });

                ret.Add(new Transaction { Account = ChartOfAccounts.IntangibleAssetsAccumulatedAmortization, Description = a.Name, IntangibleAsset = a.Key, TransactionAmount = a.StartingBalanceAccumulatedAmortization * decimal.MinusOne, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.IntangibleAssetAccumulatedAmortizationOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = a.Name, IntangibleAsset = a.Key, TransactionAmount = a.StartingBalanceAccumulatedAmortization, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.IntangibleAssetAccumulatedAmortizationOpeningBalance, IsOpeningBalance = true });
            }

            // Capital account balances follow StartingBalanceType as the employee section does,
            // with the account key stored in Member.
            foreach (var m in context.CapitalAccounts.Values.Where(x => x.HasStartingBalance))
            {
                decimal startingBalance = m.StartingBalance;

                if (m.StartingBalanceType == Model.Enums.StartingBalanceType.Credit)
                {
                    startingBalance *= -1;
                }

                ret.Add(new Transaction { Account = ChartOfAccounts.CapitalAccounts, Description = m.Name, Member = m.Key, TransactionAmount = startingBalance, Date = (DateTime)this.Date, Key = m.Key, Type = TransactionType.CapitalAccountOpeningBalance, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = m.Name, Member = m.Key, TransactionAmount = startingBalance * decimal.MinusOne, Date = (DateTime)this.Date, Key = m.Key, Type = TransactionType.CapitalAccountOpeningBalance, IsOpeningBalance = true });
            }

            foreach (var i in context.InventoryItems.Values.Where(x => x.HasStartingBalance))
            {
                // Opening inventory value is unit cost times quantity. For example, 2.5 times 4
                // gives 10. A negative product is clamped to zero and then rounded in the base
                // currency.
                decimal total = i.StartingBalanceCost * i.StartingBalanceQty;

                if (total < 0)
                {
                    total = 0;
                }

                total = context.Round(total, context.BaseCurrency);
                // Trim drops the joining space when Code or Name is empty. For example, an empty
                // Code with Name "Bolt" gives "Bolt".
                var description = (i.Code + " " + i.Name).Trim();

                // Qty carries the opening quantity on both rows, while the amount is the clamped
                // and rounded value.
                ret.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Description = description, InventoryItem = i.Key, TransactionAmount = total, Date = (DateTime)this.Date, Key = i.Key, Type = TransactionType.InventoryItemOpeningBalance, Qty = i.StartingBalanceQty, IsOpeningBalance = true });
                ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, Description = description, InventoryItem = i.Key, TransactionAmount = total * decimal.MinusOne, Date = (DateTime)this.Date, Key = i.Key, Type = TransactionType.InventoryItemOpeningBalance, Qty = i.StartingBalanceQty, IsOpeningBalance = true });
            }

            foreach (ControlAccount a in context.ControlAccounts.Values.Where(x => x.HasStartingBalance))
            {
                // Of all the control accounts, only these three get opening entries, and they post
                // to the control account's own key. Any other control account with a starting
                // balance is ignored.
                if (a.Key == ChartOfAccounts.TaxLiability
                    || a.Key == ChartOfAccounts.RetainedEarnings
                    || a.Key == ChartOfAccounts.PayrollLiabilities)
                {
                    decimal startingBalance = a.StartingBalance;

                    if (a.StartingBalanceType == Model.Enums.StartingBalanceType.Credit)
                    {
                        startingBalance *= -1;
                    }

                    ret.Add(new Transaction { Account = a.Key, TransactionAmount = startingBalance, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.ControlAccountOpeningBalance, IsOpeningBalance = true });
                    ret.Add(new Transaction { Account = ChartOfAccounts.StartingBalanceEquity, TransactionAmount = startingBalance * decimal.MinusOne, Date = (DateTime)this.Date, Key = a.Key, Type = TransactionType.ControlAccountOpeningBalance, IsOpeningBalance = true });
                }
            }

            // The rows are returned in the order the sections above ran, each pair kept next to
            // each other.
            return ret.ToArray();
        }
    }
}
