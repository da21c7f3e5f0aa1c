/*
 * Fills the generic report list with the profit and loss statement's title, handlers and dates.
 * Each definition is sorted and shown by the dates of its first period only.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    using System;
    using System.Linq;
    using Manager.Globalization;

    // The Reports tab's profit and loss statements: their definitions (by their first period), each to edit or view.
    sealed class ProfitAndLossStatementList : ReportList<Manager.Model.ProfitAndLossStatement>
    {
        protected override string Title => Strings.Profit_and_loss_statement;

        /// <summary>
        /// Only the form gets this list as its referrer; the view is built from the file and key
        /// alone.
        /// </summary>
        protected override HttpHandler Form(Guid? key) => new ProfitAndLossStatementForm { FileID = FileID, Key = key, Referrer = ToReferrer() };

        protected override HttpHandler View(Guid key) => new ProfitAndLossStatementView { FileID = FileID, Key = key };

        /// <summary>
        /// A definition with null or empty Periods lists the default DateTime as its From, and its
        /// To is null.
        /// </summary>
        protected override DateTime From(Manager.Model.ProfitAndLossStatement report) => (report.Periods ?? new Manager.Model.ProfitAndLossStatement.Period[0]).Select(x => x.From).FirstOrDefault();

        protected override DateTime? To(Manager.Model.ProfitAndLossStatement report) => (report.Periods ?? new Manager.Model.ProfitAndLossStatement.Period[0]).Select(x => (DateTime?)x.To).FirstOrDefault();

        protected override string Description(Manager.Model.ProfitAndLossStatement report) => report.Description;
    }
}
