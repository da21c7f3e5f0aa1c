/*
 * Builds one reconciliation row for each recorded bank closing balance dated on or after the
 * opening-balances date. Each row uses the same account's previous closing balance as its opening
 * figure. Cleared cash bank transactions in the period between the two balances are summed, so the
 * row can report whether they account for the change in balance. Rows are returned newest closing
 * date first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using Manager.Model;
using Manager.Query;

namespace ManagerServer.Extensions
{

  public static class BankReconciliations
  {

    public static Item[] GetBankReconciliationItems(this HttpHandler httpHandler)
    {
      var objects = httpHandler.GetEntityObjects();

      // With no opening-balances date, every balance and cleared transaction is considered.
      var startDate = StartDate.GetOpeningBalancesDate(httpHandler) ?? DateTime.MinValue;

      var bankAccounts = objects.OfType<BankAccount>().ToDictionary(x => x.Key);

      // Only the first balance for each account and date is kept, so duplicate entries for the
      // same day do not produce two rows.
      var bankReconciliationBalances = (
        from x in objects.OfType<AccountReconciliationBalance>()
        where x.Date >= startDate
        group x by new { x.Account, x.Date } into g
        select g.First() into x
        select new BankReconciliationBalance
        {
          Key = x.Key,
          BankAccount = x.Account,
          ClosingBalanceDate = x.Date,
          ClosingBalance = x.ClosingBalance,
        }).ToArray();

      var transactions = BankTransactions.GetCashBankTransactions(httpHandler.Objects, httpHandler.FileID.Value)
        .Where(x => x.Status == Manager.Model.Enums.BankClearStatus.Cleared)
        .Where(x => x.ClearDate >= startDate)
        .ToArray();

      var productItems = new List<Item>();

      foreach (var item in bankReconciliationBalances)
      {
        var productItem = new Item
        {
          BankAccountID = item.BankAccount,
          ClosingBalanceKey = item.Key,
          ClosingBalanceDate = item.ClosingBalanceDate,
          ClosingBalance = item.ClosingBalance,
        };

        // The nearest earlier balance of the same account supplies the opening figure, and the
        // period starts the day after it, so a transaction cleared on that earlier date counts
        // toward the earlier row.
        var previous = bankReconciliationBalances
          .Where(x => x.BankAccount == item.BankAccount && x.ClosingBalanceDate < item.ClosingBalanceDate)
          .OrderByDescending(x => x.ClosingBalanceDate).FirstOrDefault();
        if (previous != null)
        {
          productItem.OpeningBalanceKey = previous.Key;
          productItem.OpeningBalance = previous.ClosingBalance;
          productItem.OpeningBalanceDate = previous.ClosingBalanceDate.AddDays(1);
        }

        // Without a previous balance the period runs back to the start date, and OpeningBalance
        // stays zero.
        Manager.Query.BankTransactions.Item[] lines = transactions
          .Where(x => x.Account == item.BankAccount && x.ClearDate <= productItem.ClosingBalanceDate)
          .OrderBy(x => x.ClearDate).ToArray();
        if (productItem.OpeningBalanceDate != null)
        {
          lines = lines.Where(x => x.ClearDate >= productItem.OpeningBalanceDate.Value).ToArray();
        }

        productItem.NetMovementAsPerTransactions = lines.Sum(x => x.Amount);

        // These are the transactions strictly inside the period, leaving out its first and last
        // days.
        var moveLines = lines.Where(x => x.ClearDate < productItem.ClosingBalanceDate).ToArray();
        if (productItem.OpeningBalanceDate != null)
          moveLines = moveLines.Where(x => x.ClearDate > productItem.OpeningBalanceDate.Value).ToArray();

        // For example, five inner lines give the clear date of the third (index 2). With one inner
        // line or none, the first line's date is used only if the period's lines span more than
        // one day.
        if (moveLines.Length > 1)
          productItem.MiddleDate = moveLines.Skip(moveLines.Length / 2).First().ClearDate;
        else if (lines.Any() && lines.First().ClearDate != lines.Last().ClearDate)
          productItem.MiddleDate = lines.First().ClearDate;

        productItems.Add(productItem);
      }

      return productItems.OrderByDescending(x => x.ClosingBalanceDate).ToArray();
    }

    public sealed class BankReconciliationBalance
    {
      public Guid Key;
      public Guid BankAccount;
      public DateTime ClosingBalanceDate;
      public decimal ClosingBalance;
    }
    public sealed class Item
    {
      public Guid BankAccountID;
      public decimal OpeningBalance;
      public Guid? OpeningBalanceKey;
      public DateTime? OpeningBalanceDate;
      public decimal ClosingBalance;
      public Guid ClosingBalanceKey;
      public DateTime ClosingBalanceDate;
      public decimal NetMovementAsPerTransactions;
      public DateTime? MiddleDate;
      public bool IsReconciled
      {
        get
        {
          // For example, an opening of 100, a closing of 150 and cleared transactions summing to
          // 50 reconcile; any difference, however small, does not.
          return NetMovementAsPerTransactions == ClosingBalance - OpeningBalance;
        }
      }
    }

  } // BankReconciliations

} // ManagerServer.Extensions
