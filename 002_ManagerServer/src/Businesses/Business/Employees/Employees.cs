/*
 * Builds the employee list table. The columns are name and contact fields, then employee custom
 * fields flagged DisplayOnList, then two summed balance columns. GetColumns and GetRows must
 * produce columns and cells in the same order. For that reason both filter and sort custom fields
 * identically, and the balance cells come last in the same order as their columns. GetRows sums
 * cash-basis clearing-account amounts per employee, negates the total, and puts it in the
 * paid-in-advance or amount-to-pay column by its sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.Employees
{
	internal sealed class Employees : Table2
	{
		protected override string GetTitle() => Strings.Employees;

		protected override Type GetExportableType() => typeof(Employee);

		/// <summary>
		/// The new-employee button opens an empty EmployeeForm with this list as referrer.
		/// </summary>
		protected override TitleButton[] GetPrimaryButtons() => new TitleButton[]
		{
			new TitleButton
			{
				Name = Strings.NewEmployee,
				HttpHandler = new EmployeeForm
				{
					FileID = FileID,
					Referrer = this.ToReferrer()
				}
			}
		};

		protected override Column[] GetColumns()
		{
			List<Column> columns = new()
			{
				new Column { Name = Strings.Name },
				new Column { Name = Strings.Telephone, IsOptional = true },
				new Column { Name = Strings.Mobile_number, IsOptional = true },
				new Column { Name = Strings.EmailAddress, IsOptional = true }
			};

			// The filter and the Position-then-Name order here must match the customFields query
			// in GetRows, or cells would land under the wrong headings.
			foreach (CustomField customField in Objects!
				.Get(FileID.Value)
				.OfType<CustomField>()
				.Where(x => x.Type == Manager.Serialization.Employee && x.DisplayOnList)
				.OrderBy(x => x.Position)
				.ThenBy(x => x.Name))
			{
				columns.Add(new Column { Name = customField.Name });
			}

			// These two columns line up with the last two cells added per row: paid in advance,
			// then amount to pay.
			columns.Add(new Column { Name = Strings.PaidInAdvance, IsBold = true, Sum = true, Type = typeof(decimal), IsOptional = true });
			columns.Add(new Column { Name = Strings.AmountToPay, IsBold = true, Sum = true, Type = typeof(decimal) });

			return columns.ToArray();
		}

		protected override Row[] GetRows()
		{
			Guid referrer = this.ToReferrer();

			var employees = Objects!
				.Get(FileID.Value)
				.OfType<Employee>()
				.OrderBy(x => x.Name)
				.ToArray();

			CustomField[] customFields = Objects!
				.Get(FileID.Value)
				.OfType<CustomField>()
				.Where(x => x.Type == Manager.Serialization.Employee && x.DisplayOnList)
				.OrderBy(x => x.Position)
				.ThenBy(x => x.Name)
				.ToArray();

			// Each clearing-account transaction must carry an Employee, since the grouping reads
			// Employee!.Value. Employees without transactions get no entry in the dictionary.
			Dictionary<Guid, decimal> balances = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(this.Objects, FileID.Value, AccountingBasis.Cash)
				.Where(x => x.Account == ChartOfAccounts.EmployeeClearingAccount)
				.GroupBy(x => x.Employee!.Value)
				.Select(x => new { x.Key, Balance = x.Sum(y => y.AccountAmount) })
				.ToDictionary(x => x.Key, x => x.Balance);

			Guid? baseCurrencyID = BaseCurrencyExtensions.GetBaseCurrencyGuid(this);

			Row[] rows = new Row[employees.Length];

			for (int i = 0; i < rows.Length; i++)
			{
				Employee employee = employees[i];

				decimal balance = 0M;

				if (balances.ContainsKey(employee.Key))
				{
					// Negation turns the account sum into what the business owes: a sum of -250
					// gives 250 to pay, and a sum of 80 gives -80, shown as 80 paid in advance.
					balance = balances[employee.Key] * -1;
				}

				Guid? currency = null;

				// A currency is attached only when the file has a base currency; the employee's
				// own currency wins, and otherwise the base currency is used.
				if (baseCurrencyID != null)
				{
					currency = employee.Currency ?? baseCurrencyID.Value;
				}

				rows[i] =
					new Row
					{
						Inactive = employee.Inactive,
						Edit = new EmployeeForm
						{
							FileID = FileID,
							Key = employee.Key,
							Referrer = referrer
						}
					};

				List<Cell> cells = new()
				{
					new Cell { Value = employee.Name },
					new Cell { Value = employee.Telephone },
					new Cell { Value = employee.Mobile },
					new Cell { Value = employee.Email }
				};

				foreach (CustomField customField in customFields)
				{
					// An employee with no value for a listed custom field gets an empty cell,
					// which keeps the column count aligned.
					string v = string.Empty;

					if (employee.CustomFields != null && employee.CustomFields.ContainsKey(customField.Key))
					{
						v = employee.CustomFields[customField.Key];
					}

					cells.Add(new Cell { Value = v });
				}

				// A zero balance leaves this cell empty and shows 0 under amount to pay. Both
				// balance cells open the same employee transaction view.
				cells.Add(new Cell
				{
					Value = balance < 0 ? new CurrencyAmount(balance * -1, currency) : null,
					HttpHandler = new EmployeeTransactions { FileID = FileID, Employee = employee.Key, AccountCurrency = true }
				});

				cells.Add(new Cell
				{
					Value = balance >= 0 ? new CurrencyAmount(balance, currency) : null,
					HttpHandler = new EmployeeTransactions { FileID = FileID, Employee = employee.Key, AccountCurrency = true }
				});

				rows[i].Cells = cells.ToArray();
			}

			return rows;
		}
	}
}
