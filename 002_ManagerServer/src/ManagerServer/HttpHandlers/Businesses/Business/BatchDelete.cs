/*
 * Shows and performs bulk deletion of the objects of one type in a business file, leaving out any
 * object that another object in the file still refers to. Get and Post both build their list
 * through GetBatchDeleteObjects, so the preview table and the actual deletion apply the same
 * filter, recomputed on each request. Restricted users get a plain message from either method
 * instead of the table or the deletion. After deleting, Post sends the browser back to the page
 * identified by Referrer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class BatchDelete : HtmlResource
    {
        /// <summary>
        /// Guid of the object type to delete, resolved to a CLR type through
        /// Manager.Serialization.GetTypeByGuid.
        /// </summary>
        public Guid Type;
        public Guid Referrer;

        public override void Get()
        {
            using (new Template(this, Strings.BatchDelete))
                if (this.GetCurrentUser()?.Type == UserType.Restricted)
                {
                    Write("This section is available to administrators only.");
                    return;
                }
                else
                    using (Form())
                        using (Div(null, "panel panel-default", null, null, null))
                        {
                            using (Div(null, "panel-heading", null, null, null))
                                using (Span(null, "header", null, null, null))
                                    Write(Strings.BatchDelete);

                            using (Div(null, null, "background-color: #ffffee; padding: 5px 10px; font-size: 11px; border-bottom: 1px solid #ddd", null, null))
                                Write(Strings.BackupReminder);
                            
                            {
                                var objects = this.GetBatchDeleteObjects();
                                var objectType = Manager.Serialization.GetTypeByGuid(this.Type);

                                // Each row is built from OldObject alone, with no new value set,
                                // so the table lists the objects that the submit button will
                                // remove.
                                new ImportTable(this)
                                {
                                    Type = objectType,
                                    Items = objects.Select(x => new ImportTable.Item() { OldObject = x }).ToArray()
                                }.Write();
                            }

                            using (Div(null, "panel-footer", "padding: 15px 30px", null, null))
                            {
                                Img("resources/webalys/_32px/interface-1.png", "opacity: 0.1; margin-left: -15px; margin-right: 15px");
                                this.InputSubmit(null, "btn-primary btn btn-danger", "font-weight: bold", null, null, Strings.BatchDelete);
                            }
                        }
        }

        Manager.Model.Object[] GetBatchDeleteObjects()
        {
            var objectType = Manager.Serialization.GetTypeByGuid(this.Type);
            var objects = this.Objects.Get(base.FileID.Value).Where(x => x.GetType().Equals(objectType)).ToList();
            // The loop walks this array snapshot while removing from the list, so removals never
            // shift the items still to be visited.
            var objectArray = objects.ToArray();

            for (int i = 0; i < objectArray.Length; i++)
            {
                var o = objectArray[i];

                // A candidate is kept off the delete list when any object in the file returns true
                // from Contains for its key; the file's objects are fetched again for each
                // candidate.
                if (this.Objects.Get(base.FileID.Value).Any(x => x.Contains(o.Key)))
                    objects.Remove(o);
            }

            return objects.ToArray();
        }

        public override void Post()
        {
            if (this.GetCurrentUser()?.Type == UserType.Restricted)
            {
                Write("This section is available to administrators only.");
                return;
            }

            foreach (var o in this.GetBatchDeleteObjects())
                this.Objects.Remove(base.FileID.Value, o.Key);

            base.Response.RedirectLocation = UrlFromGuid(this.Referrer);
        }
    }
}
