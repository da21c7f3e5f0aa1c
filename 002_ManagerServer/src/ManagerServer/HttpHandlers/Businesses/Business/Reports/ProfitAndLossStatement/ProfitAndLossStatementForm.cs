namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    using Manager;
    using Manager.Globalization;

    // A profit and loss statement report: its title, periods (with comparative columns), accounting method, rounding and footer.
    internal sealed class ProfitAndLossStatementForm : PeriodsReportForm<Manager.Model.ProfitAndLossStatement>
    {
        protected override string Text { get { return Strings.Profit_and_loss_statement; } }

        protected override void PreGet(Manager.Model.ProfitAndLossStatement o)
        {
            if (Key == null)
                o.Periods = new[] { new Manager.Model.ProfitAndLossStatement.Period { From = DateTimeWithTimeZone.Today, To = DateTimeWithTimeZone.Today } };
        }
    }
}
