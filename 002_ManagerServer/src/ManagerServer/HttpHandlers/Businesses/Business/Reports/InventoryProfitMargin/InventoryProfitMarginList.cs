/*
 * Lists inventory profit margin definitions for the base ReportList: handlers to create, edit and
 * view one, each definition's period and its description.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.InventoryProfitMargin
{
    using System;
    using Manager.Globalization;

    // The Reports tab's inventory profit margin: its report definitions, each to edit or view.
    sealed class InventoryProfitMarginList : ReportList<Manager.Model.InventoryProfitMargin>
    {
        protected override string Title => Strings.InventoryProfitMargin;

        protected override HttpHandler Form(Guid? key) => new InventoryProfitMarginForm { FileID = FileID, Key = key, Referrer = ToReferrer() };

        protected override HttpHandler View(Guid key) => new InventoryProfitMarginView { FileID = FileID, Key = key };

        protected override DateTime From(Manager.Model.InventoryProfitMargin report) => report.From;

        protected override DateTime? To(Manager.Model.InventoryProfitMargin report) => report.To;

        /// <summary>
        /// The definition's own Description, which may be empty, is what the list shows beside the
        /// period.
        /// </summary>
        protected override string Description(Manager.Model.InventoryProfitMargin report) => report.Description;
    }
}
