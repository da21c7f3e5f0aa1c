/*
 * Lists capital accounts summary definitions by supplying its title, the handlers to create, edit
 * and view a definition, and each one's period and description (its title) to the base ReportList.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    using System;
    using Manager.Globalization;

    // The Reports tab's capital accounts summary: its report definitions, each to edit or view.
    sealed class CapitalAccountsSummaryList : ReportList<Manager.Model.CapitalAccountsSummary>
    {
        protected override string Title => Strings.CapitalAccountsSummary;

        /// <summary>
        /// A null key opens the form for a new definition, and the referrer lets the form return to
        /// this list.
        /// </summary>
        protected override HttpHandler Form(Guid? key) => new CapitalAccountsSummaryForm { FileID = FileID, Key = key, Referrer = ToReferrer() };

        protected override HttpHandler View(Guid key) => new CapitalAccountsSummaryView { FileID = FileID, Key = key };

        protected override DateTime From(Manager.Model.CapitalAccountsSummary report) => report.From;

        /// <summary>
        /// To is nullable in the base's signature, though this report always has one.
        /// </summary>
        protected override DateTime? To(Manager.Model.CapitalAccountsSummary report) => report.To;

        protected override string Description(Manager.Model.CapitalAccountsSummary report) => report.Title;
    }
}
