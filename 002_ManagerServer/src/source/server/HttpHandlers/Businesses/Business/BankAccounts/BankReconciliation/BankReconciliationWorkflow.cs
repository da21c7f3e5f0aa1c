/*
 * Works out the next step of a bank reconciliation for one bank account and redirects there
 * without rendering anything. It checks three things in order: a missing reconciliation date, a
 * missing closing balance on that date, and, when the assistant is disabled, an unreconciled item
 * with a middle date. Each of these sends the user to the form that supplies the missing value.
 * Otherwise it opens the transactions of the latest unreconciled item, or returns to the bank
 * accounts list when everything up to the reconciliation date is reconciled.
 */
using System;
using System.Linq;
using Manager.Model;
using Manager.Model.Enums;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts.BankReconciliation;

internal sealed class BankReconciliationWorkflow : HtmlResource
{
    public Guid BankAccount;

    public override void Get()
    {
        var objects = Objects.Get(FileID.Value);
        // Single throws unless exactly one bank account in the file has this key.
        var bankAccount = objects.OfType<BankAccount>().Single(x => x.Key == BankAccount);
        if (!bankAccount.BankReconciliationDate.HasValue)
        {
            Response.RedirectLocation = new BankReconciliationDateForm
            {
                FileID = FileID,
                Key = BankAccount,
                Referrer = ToReferrer()
            }.ToUrl();
            return;
        }

        var items = BankReconciliations.GetBankReconciliationItems(this);
        // Items after the reconciliation date are dropped, so only balances up to that date count
        // toward the checks below.
        var accountItems = items.Where(x => x.BankAccountID == BankAccount && x.ClosingBalanceDate <= bankAccount.BankReconciliationDate.Value).ToArray();
        if (!accountItems.Any(x => x.ClosingBalanceDate == bankAccount.BankReconciliationDate.Value))
        {
            Response.RedirectLocation = new BankReconciliationClosingBalanceForm
            {
                FileID = FileID,
                BankAccount = BankAccount,
                Date = bankAccount.BankReconciliationDate.Value,
                Referrer = ToReferrer()
            }.ToUrl();
            return;
        }

        if (bankAccount.BankReconciliationAssistant == EnabledDisabled.Disabled)
        {
            // Last means last in the order GetBankReconciliationItems returns. With the assistant
            // disabled, the closing balance form for that item's middle date comes before any
            // transactions page.
            var formItem = accountItems.LastOrDefault(x => x.MiddleDate.HasValue && !x.IsReconciled);
            if (formItem != null)
            {
                Response.RedirectLocation = new BankReconciliationClosingBalanceForm
                {
                    BankAccount = BankAccount,
                    Date = formItem.MiddleDate!.Value,
                    FileID = FileID,
                    Referrer = ToReferrer()
                }.ToUrl();
                return;
            }
        }

        // Reached when the assistant is enabled or when no unreconciled item has a middle date.
        var item = accountItems.LastOrDefault(x => !x.IsReconciled);
        if (item != null)
        {
            Response.RedirectLocation = new BankReconciliationTransactions
            {
                FileID = FileID,
                AccountReconciliationBalance = item.ClosingBalanceKey,
                BankAccount = item.BankAccountID
            }.ToUrl();
            return;
        }

        Response.RedirectLocation = new BankAccounts { FileID = FileID }.ToUrl();
    }
}
