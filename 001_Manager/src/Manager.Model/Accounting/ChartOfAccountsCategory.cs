/*
 * Account categories; Undefined is value 0 and the default of an unset field.
 */
namespace Manager.Model
{
    public enum ChartOfAccountsCategory { Undefined, Assets, Liability, Equity, Revenue, Expense }
}
