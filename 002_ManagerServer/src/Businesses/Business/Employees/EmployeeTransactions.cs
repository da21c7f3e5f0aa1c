/*
 * Lists one employee's cash-basis ledger lines on the employee clearing account, newest first.
 * Amounts are sign-flipped before return, the same inversion the employee list applies to its
 * balances.
 */
using System;
using System.Linq;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Employees
{
	internal sealed class EmployeeTransactions : TransactionViewer
	{
		public Guid Employee;

		protected override Manager.Query.Transaction[] GetTransactions()
		{
			Manager.Query.Transaction[] transactions =
				Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(this.Objects, FileID.Value, AccountingBasis.Cash)
					.Where(x => x.Account == ChartOfAccounts.EmployeeClearingAccount && x.Employee == Employee)
					.OrderByDescending(x => x.Date)
					.ToArray();

			foreach (Manager.Query.Transaction transaction in transactions)
			{
				// The flip turns an account amount of -100 into 100, so what the business owes the
				// employee reads as positive.
				transaction.AccountAmount *= -1;
			}

			return transactions;
		}
	}
}
