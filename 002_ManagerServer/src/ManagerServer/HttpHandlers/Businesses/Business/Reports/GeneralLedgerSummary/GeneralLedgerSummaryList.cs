/*
 * Lists general ledger summary definitions for the base ReportList: handlers to create, edit and
 * view one, and each definition's period.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary
{
    using System;
    using Manager.Globalization;

    // The Reports tab's general ledger summary: its report definitions, each to edit or view.
    sealed class GeneralLedgerSummaryList : ReportList<Manager.Model.GeneralLedgerSummary>
    {
        protected override string Title => Strings.General_Ledger_Summary;

        protected override HttpHandler Form(Guid? key) => new GeneralLedgerSummaryForm { FileID = FileID, Key = key, Referrer = ToReferrer() };

        protected override HttpHandler View(Guid key) => new GeneralLedgerSummaryView { FileID = FileID, Key = key };

        protected override DateTime From(Manager.Model.GeneralLedgerSummary report) => report.From;

        protected override DateTime? To(Manager.Model.GeneralLedgerSummary report) => report.To;

        /// <summary>
        /// These definitions have no title or description field, so none is shown.
        /// </summary>
        protected override string Description(Manager.Model.GeneralLedgerSummary report) => null;
    }
}
