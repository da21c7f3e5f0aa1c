/*
 * Base of the views of stored report definitions: the sealed parameterless GetViewModel finds the
 * definition of type T whose Key matches in the file's objects and hands it to the subclass's
 * typed GetViewModel.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business
{
    using System;
    using System.Linq;

    // A report page of a stored report definition T (its Key).
    abstract class Report<T> : Reports.Report.Report where T : Manager.Model.Object
    {
        public Guid Key;

        public abstract override HttpHandler ParentHandler { get; }

        public abstract override HttpHandler EditHandler { get; }

        public abstract Reports.Report.ViewModel GetViewModel(T report);

        public sealed override Reports.Report.ViewModel GetViewModel()
        {
            // Single throws when no object of type T has this Key or when more than one does, and
            // FileID.Value throws when FileID is unset.
            return GetViewModel(Objects.Get(FileID.Value).OfType<T>().Single(x => x.Key == Key));
        }
    }
}
