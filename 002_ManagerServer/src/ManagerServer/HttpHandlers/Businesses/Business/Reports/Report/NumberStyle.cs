/*
 * How a column shows its figures; Currency is the default.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.Report
{
    enum NumberStyle
    {
        Currency,
        CurrencyParentheses,
        DebitCredit,
        Quantity
    }
}
