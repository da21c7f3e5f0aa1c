/*
 * Imports a backup as a new business. Get shows the upload form, adding an error line after a
 * rejected upload. Post writes the file under a fresh key in the data folder and checks it. Only
 * if it passes does Post add a Business object, named after the file, to the list under
 * Guid.Empty. A file that fails is deleted.
 */
namespace ManagerServer.HttpHandlers.Businesses
{
    using System;
    using System.IO;
    using System.Linq;
    using HttpFramework;
    using Manager.Globalization;
    using Manager.Persistence;

    // Adds a business from a backup file (Business.Backup) as a new business.
    sealed class ImportBusiness : HtmlResource
    {
        public override void Get()
        {
            Get(false);
        }

        void Get(bool invalid)
        {
            using (new Template(this, Strings.ImportBackup))
            using (Div(style: "margin: 0 auto; width: 500px; padding: 50px; background-color: #fff; border: 1px solid #ccc"))
            using (Form(enctype: Enctype.MultipartFormData))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.SelectFileFromYourComputer);
                    InputFile(name: "File");
                }

                if (invalid)
                    using (Div(style: "color: red; font-weight: bold; margin-bottom: 10px"))
                        Write(Strings.ImportedFileInvalid);

                InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Strings.Import);
                Write("&nbsp;");
                using (A(new Businesses().ToUrl(), @class: "btn btn-default", style: "font-weight: bold"))
                    Write(Strings.Cancel);
            }
        }

        public override void Post()
        {
            // Only the first uploaded file is used. With no file, the form comes back marked
            // invalid.
            var file = Request.Files.FirstOrDefault();
            // The same key names the data file and the Business entry, which ties the list entry
            // to its file.
            var key = Guid.NewGuid();
            var path = Path.Combine(Objects.BaseDirectory, key + ".manager");

            if (file == null || !IsBackup(file.Content, path))
            {
                Get(true);
                return;
            }

            Objects.Put(Guid.Empty, new Manager.Model.Business { Key = key, Name = Path.GetFileNameWithoutExtension(file.FileName) });
            Response.RedirectLocation = new Businesses().ToUrl();
        }

        // writes the file, and keeps it if every object in it can be read
        static bool IsBackup(byte[] content, string path)
        {
            File.WriteAllBytes(path, content);
            // Any exception while opening or decoding ends in the catch, which removes the written
            // file so none is left behind.
            try
            {
                using (var dictionary = new PersistentDictionary(path))
                    foreach (var key in dictionary.Keys)
                    {
                        var bytes = dictionary.Get(key);
                        // Each value is split into its first 16 bytes, read as a Guid, and the
                        // rest. Every value must deserialize for the file to pass.
                        Manager.Serialization.Deserialize(new Guid(bytes.Take(16).ToArray()), bytes.Skip(16).ToArray());
                    }
                return true;
            }
            catch (Exception)
            {
                File.Delete(path);
                return false;
            }
        }
    }
}
