/*
 * Renders the logo settings page and handles its submission. Get shows the current logo, if it has
 * content, through a BusinessLogo URL, followed by a file input and the Update and Delete buttons.
 * Post either removes every Logo in the file when Delete was pressed, or replaces all existing
 * logos with the uploaded file when it is under 1 MB. Post then redirects back to this form.
 * Because Post clears old logos before adding the new one, the file normally holds at most one
 * Logo, which is why Get can take the first.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using HttpFramework;
    using Manager.Model;
    using HttpFramework.Html;

    internal sealed class BusinessLogoForm : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Manager.Globalization.Strings.BusinessLogo))
            using (Form(enctype: Enctype.MultipartFormData))
            using (Div(@class: "panel panel-default"))
            {
                using (Div(@class: "panel-heading"))
                using (Span(@class: "header"))
                {
                    Write(Manager.Globalization.Strings.BusinessLogo);
                }

                using (Div(@class: "panel-body", style: "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
                {
                    var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();

                    // The image is skipped when no logo exists or when its content is null or
                    // empty, matching the empty-content check in BusinessLogo.Get.
                    if (logo != null)
                    if (logo.Content != null && logo.Content.Length > 0)
                    Img(src: new BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), style: "max-width: 300px; max-height: 150px; border: 2px #ccc inset; margin-bottom: 20px");

                    using (Div(@class: "form-group"))
                    {
                        using (Label()) Write(Manager.Globalization.Strings.SelectFileFromYourComputer);

                        InputFile(name: "File");

                        using (P(@class: "help-block")) Write("Logo must be less than 1 MB is size.");
                    }
                }

                using (Div(@class: "panel-footer", style: "padding: 15px 30px"))
                {
                    InputSubmit(value: Manager.Globalization.Strings.Update, @class: "btn btn-success", style: "font-weight: bold");

                    // Only this button has a name, so its presence in Request.Form is what tells
                    // Post that Delete was pressed rather than Update.
                    InputSubmit(name: "Delete", value: Manager.Globalization.Strings.Delete, @class: "btn btn-danger", style: "font-weight: bold; margin-left: 10px");
                }
            }
        }

        public override void Post()
        {
            if (Request.Form.ContainsKey("Delete"))
            {
                // Keys are copied into an array first, so removals happen after the query has been
                // fully read.
                foreach (var key in Objects.Get(FileID.Value).OfType<Logo>().Select(x => x.Key).ToArray())
                {
                    Objects.Remove(FileID.Value, key);
                }
            }
            else if (Request.Files.Count > 0)
            {
                // Only the first uploaded file is used; any others are ignored.
                var file = Request.Files[0];

                // The limit is 1,048,576 bytes, and a file of exactly that size is refused. A
                // refused file changes nothing, and the page simply redirects back.
                if (file.Content.Length < 1024 * 1024)
                {
                    foreach (var key in Objects.Get(FileID.Value).OfType<Logo>().Select(x => x.Key).ToArray())
                    {
                        Objects.Remove(FileID.Value, key);
                    }

                    var logo = new Logo
                    {
                        Key = Guid.NewGuid(),
                        ContentType = file.ContentType,
                        Content = file.Content
                    };

                    Objects.Put(FileID.Value, logo);
                }
            }

            // Every branch, including the cases with no file or an oversized file, ends in a
            // redirect to this same form.
            Response.RedirectLocation = ToUrl();
        }
    }
}
