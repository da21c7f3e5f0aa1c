/*
 * Offers recovery for a business file that could not be read: Get shows the business name with
 * Continue and Cancel buttons, and Post copies whatever entries can still be read into a fresh
 * database file under a new Guid. Entries whose read throws FileCorruptedException are skipped
 * rather than stopping the copy. The business list held under Guid.Empty is then updated to drop
 * the old file id and register the new one under the same name, and the browser is sent to the new
 * file's summary.
 */
using System;
using System.IO;
using System.Linq;
using HttpFramework;
using Manager;
using Manager.Persistence;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class FileCorruped : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, "File Corrupted"))
                using (Div(null, null, "margin-top: 100px; padding: 50px; margin-left: auto; margin-right: auto; width: 400px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc", null, null))
                {
                    using (Div(null, "page-header", "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;", null, null))
                        using (H4(null, null, "margin: 0px", null))
                            Write(this.GetBusinessName());

                    using (P())
                        Write("This file appears to be corrupted. Manager can attempt to restore data from corrupted file.");

                    using (var f = Form(null, null, "POST", null, null, null, null, null, "margin-top: 20px"))
                    {
                        this.InputSubmit(null, "btn btn-primary", "font-weight: bold", null, null, "Continue");

                        Write("&nbsp;");

                        using (A(new Businesses().ToUrl(), null, "btn btn-default", "font-weight: bold", null, null, null, null, null, null, null, null, null, null, null))
                            Write(Manager.Globalization.Strings.Cancel);
                    }
                }
        }

        public override void Post()
        {
            // The name is read before the old business record is removed, since the new record
            // reuses it.
            var name = this.Objects.GetBusinessName(this.FileID.Value);
            var newFileID = Guid.NewGuid();
            var path = this.Objects.BaseDirectory;

            var damagedDatabasePath = Path.Combine(path, this.FileID.Value + ".manager");
            var newDatabasePath = Path.Combine(this.Objects.BaseDirectory, newFileID + ".manager");

            // Both databases are closed by the using blocks before the new file is registered in
            // the business list.
            using (var damagedDatabase = new PersistentDictionary(damagedDatabasePath))
            using (var newDatabase = new PersistentDictionary(newDatabasePath))
            {
                foreach (var key in damagedDatabase.Keys)
                    try
                    {
                        var bytes = damagedDatabase.Get(key);

                        // Each key keeps its raw bytes unchanged; only entries that fail to read
                        // are lost.
                        newDatabase.Put(key, bytes);
                    }
                    catch (FileCorruptedException)
                    {
                    }
            }

            this.Objects.Remove(Guid.Empty, this.FileID.Value);
            this.Objects.Put(Guid.Empty, new Manager.Model.Business { Key = newFileID, Name = name });
            this.Response.RedirectLocation = new ManagerServer.HttpHandlers.Businesses.Business.Summary.Summary { FileID = newFileID }.ToUrl();
        }
    }
}
