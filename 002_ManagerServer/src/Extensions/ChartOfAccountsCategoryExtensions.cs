/*
 * Maps each chart-of-accounts category to its localized heading, so Revenue reads as income and
 * Expense as expenses; any other value falls back to its enum name.
 */
using Manager.Model;
using Manager.Globalization;

namespace ManagerServer.Extensions
{
	internal static class ChartOfAccountsCategoryExtensions
	{
		internal static string ToDisplayString(this ChartOfAccountsCategory category)
		{
			switch (category)
			{
				case ChartOfAccountsCategory.Revenue:
					return Strings.Income;
				case ChartOfAccountsCategory.Expense:
					return Strings.Expenses;
				case ChartOfAccountsCategory.Assets:
					return Strings.Assets;
				case ChartOfAccountsCategory.Liability:
					return Strings.Liabilities;
				case ChartOfAccountsCategory.Equity:
					return Strings.Equity;
				default:
					return category.ToString();
			}
		}
	}
}
