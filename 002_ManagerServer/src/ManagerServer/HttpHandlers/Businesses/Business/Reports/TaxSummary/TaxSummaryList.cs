/*
 * Fills the generic report list with tax summaries, sorted and shown by their own From and To.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxSummary
{
    using System;
    using Manager.Globalization;

    // The Reports tab's tax summary: its report definitions, each to edit or view.
    sealed class TaxSummaryList : ReportList<Manager.Model.TaxSummary>
    {
        protected override string Title => Strings.Tax_summary;

        protected override HttpHandler Form(Guid? key) => new TaxSummaryForm { FileID = FileID, Key = key, Referrer = ToReferrer() };

        protected override HttpHandler View(Guid key) => new TaxSummaryView { FileID = FileID, Key = key };

        protected override DateTime From(Manager.Model.TaxSummary report) => report.From;

        protected override DateTime? To(Manager.Model.TaxSummary report) => report.To;

        /// <summary>
        /// Tax summaries have no description, so ReportList writes an empty cell for each.
        /// </summary>
        protected override string Description(Manager.Model.TaxSummary report) => null;
    }
}
