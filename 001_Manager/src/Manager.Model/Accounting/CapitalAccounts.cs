/*
 * Holds one fixed key, ExpenseClaims, which differs from ChartOfAccounts.ExpenseClaims.
 */
namespace Manager.Model
{
    using System;

    public static class CapitalAccounts
    {
        public static readonly Guid ExpenseClaims = new Guid("9916604b-8121-4874-ac71-07abcae65604");
    }
}
