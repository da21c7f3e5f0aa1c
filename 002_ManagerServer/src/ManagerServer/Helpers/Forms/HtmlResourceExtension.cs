/*
 * Adds a DisplayLines extension method to HtmlResource for drawing a line-item grid. It wraps the
 * resource in a new GridRendered and hands every option on to that object's Render method.
 */
using System;
using ManagerServer.HttpHandlers;

namespace ManagerServer.Helpers.Forms
{
    static class HtmlResourceExtension
    {
        /// <summary>
        /// Arguments go to Render by position, so each one must stay in the same place in both
        /// lists. Render takes two more arguments than DisplayLines does. Both are passed as
        /// literal false, one after inventoryOnHandAccount and one after workInProgressIncome, so
        /// callers of DisplayLines cannot turn them on. Any parameter added here has to go in at
        /// the matching position in the forwarding call.
        /// </summary>
        internal static void DisplayLines(this HtmlResource htmlResource, string propertyName = null, Guid? fileId = null, bool descriptionColumn = false, bool debitsCreditsColumn = false, bool unitPriceColumn = false, bool salesInvoiceItemColumn = false, bool taxLiabilityAccount = false, bool cashAtBankAccount = false, bool cashOnHandAccount = false, bool accountsReceivableAccount = false, bool accountsPayableAccount = false, bool retainedEarningsAccount = false, bool expenseCategoryFirst = false, bool amountColumn = false, bool purchaseInvoiceItemsColumn = false, bool discountColumn = false, bool inventoryOnHandAccount = false, bool salesOfInventoryItems = false, bool accountColumn = false, bool qtyColumn = false, bool fixedAssets = false, bool capitalAccounts = false, bool workInProgressIncome = false, bool gainLossOnDisposal = false, bool multiline = false, string descriptionPlaceholder = null, bool hideDescriptionOnSingleLineItem = false, bool employeeClearingAccount = false, bool payrollLiabilities = false, bool expenseClaims = false, bool billableExpenses = false, bool billableExpensesWithoutSubaccount = false, string currencyExpression = null, bool intangibleAssets = false, bool withholdingTax = false)
        {
            (new GridRendered(htmlResource)).Render(propertyName, fileId, descriptionColumn, debitsCreditsColumn, unitPriceColumn, salesInvoiceItemColumn, taxLiabilityAccount, cashAtBankAccount, cashOnHandAccount, accountsReceivableAccount, accountsPayableAccount, retainedEarningsAccount, expenseCategoryFirst, amountColumn, purchaseInvoiceItemsColumn, discountColumn, inventoryOnHandAccount, false, salesOfInventoryItems, accountColumn, qtyColumn, fixedAssets, capitalAccounts, workInProgressIncome, false, gainLossOnDisposal, multiline, descriptionPlaceholder, hideDescriptionOnSingleLineItem, employeeClearingAccount, payrollLiabilities, expenseClaims, billableExpenses, billableExpensesWithoutSubaccount, currencyExpression, intangibleAssets, withholdingTax);
        }
    }
}
