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
				case ChartOfAccountsCategory.Income:
					return Strings.Income;
				case ChartOfAccountsCategory.Expenses:
					return Strings.Expenses;
				case ChartOfAccountsCategory.Assets:
					return Strings.Assets;
				case ChartOfAccountsCategory.Liabilities:
					return Strings.Liabilities;
				case ChartOfAccountsCategory.Equity:
					return Strings.Equity;
				default:
					return category.ToString();
			}
		}
	}
}
