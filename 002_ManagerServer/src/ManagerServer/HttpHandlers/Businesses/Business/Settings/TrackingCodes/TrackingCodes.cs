/*
 * Lists tracking codes by name on a Table2 page. The New button and each row's Edit link open
 * TrackingCodeForm, blank or with the code's Key. GetExportableType lets full-access users batch
 * update or delete tracking codes from here.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TrackingCodes
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;

    // The tracking codes that lines of documents can carry.
    sealed class TrackingCodes : Table2
    {
        protected override string GetTitle()
        {
            return Strings.TrackingCodes;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.NewTrackingCode, HttpHandler = new TrackingCodeForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[] { new Column { Name = Strings.Name } };
        }

        protected override Row[] GetRows()
        {
            // Computed once and shared by every row's edit form.
            var referrer = ToReferrer();
            return Objects.Get(FileID.Value).OfType<TrackingCode>().OrderBy(x => x.Name).Select(x => new Row
            {
                Edit = new TrackingCodeForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                Cells = new[] { new Cell { Value = x.Name } }
            }).ToArray();
        }

        protected override System.Type GetExportableType()
        {
            // A non-null type here turns on Table2's batch update and delete buttons.
            return typeof(TrackingCode);
        }
    }
}
