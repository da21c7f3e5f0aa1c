/*
 * Shows a product key form and checks the submitted key, only for the Server edition; other
 * editions are redirected to the default page by both GET and POST. POST parses the five posted
 * parts and compares them in order. On the first missing or unequal part it re-renders the form
 * with the entered values and an error; on a full match it stores a License object and redirects
 * to the About page.
 */
using System;
using HttpFramework;

namespace ManagerServer.HttpHandlers.About
{
    internal sealed class License : HtmlResource
    {
        /// <summary>
        /// Fields are named like the inputs, so the posted Value1 to Value5 bind to them. Each is
        /// nullable so a part can be absent, and Post treats an absent part as a mismatch.
        /// </summary>
        public sealed class FormData
        {
            public int? Value1;
            public int? Value2;
            public int? Value3;
            public int? Value4;
            public int? Value5;
        }

        public override void Get()
        {
            // A new FormData has every part null, so the inputs render empty and no error is
            // shown.
            Get(new FormData(), false);
        }

        private void Get(FormData form, bool error)
        {
            // Returns before the template opens, so other editions get the redirect and no page
            // body.
            if (Application.Edition != Edition.Server)
            {
                this.Response.RedirectLocation = new Default().ToUrl();
                return;
            }

            using (new Template(this, "License"))
            using (Div(style: "padding: 50px; background-color: #fff; max-width: 800px; text-align: center; margin: 0 auto; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
            {
                using (H4(style: "margin-top: 0px; font-size: 32px; font-weight: bold"))
                    Write("Product Key");
                Br();

                using (var form_obj = Form(method: "POST", @class: "form-inline"))
                {
                    // A null part's ToString gives an empty string, so only the placeholder shows;
                    // after a failed POST the parsed numbers are filled back in.
                    InputText(@class: "form-control", maxLength: 4, style: "text-align: center; width: 80px", name: "Value1", value: form.Value1.ToString(), placeholder: "XXXX");
                    Write(" - ");
                    InputText(@class: "form-control", maxLength: 4, style: "text-align: center; width: 80px", name: "Value2", value: form.Value2.ToString(), placeholder: "XXXX");
                    Write(" - ");
                    InputText(@class: "form-control", maxLength: 4, style: "text-align: center; width: 80px", name: "Value3", value: form.Value3.ToString(), placeholder: "XXXX");
                    Write(" - ");
                    InputText(@class: "form-control", maxLength: 4, style: "text-align: center; width: 80px", name: "Value4", value: form.Value4.ToString(), placeholder: "XXXX");
                    Write(" - ");
                    InputText(@class: "form-control", maxLength: 4, style: "text-align: center; width: 80px", name: "Value5", value: form.Value5.ToString(), placeholder: "XXXX");
                    Br();
                    Br();
                    using (P(style: "color: #666; font-size: 12px"))
                    {
                        Write("If you don't have one, you will need to ");
                        using (A("https://store.example/purchase", style: "font-weight: bold"))
                            Write("purchase the license");
                        Write(" to obtain your product key.");
                    }
                    Br();
                    InputSubmit(value: "Continue", @class: "btn btn-primary", style: "font-weight: bold");
                    if (error)
                    {
                        Br();
                        Br();
                        using (Div(style: "color: red; font-weight: bold"))
                            Write("License number is not valid. Please try again.");
                    }
                }
            }
        }

        public override void Post()
        {
            if (Application.Edition != Edition.Server)
            {
                this.Response.RedirectLocation = new Default().ToUrl();
                return;
            }

            var data = HttpFramework.Serialization.Parse<FormData>(this.Request.Form);

            // Each input is compared with the element at the same position, Value1 with index 0 up
            // to Value5 with index 4.
            var licences = new[] { 1111, 2222, 3333, 4444, 5555 };

            // The first failing part ends the check: if part 1 matches and part 2 is empty, parts
            // 3 to 5 are never compared and the form returns with the error.
            if (!data.Value1.HasValue || data.Value1.Value != licences[0])
            {
                Get(data, true);
                return;
            }
            if (!data.Value2.HasValue || data.Value2.Value != licences[1])
            {
                Get(data, true);
                return;
            }
            if (!data.Value3.HasValue || data.Value3.Value != licences[2])
            {
                Get(data, true);
                return;
            }
            if (!data.Value4.HasValue || data.Value4.Value != licences[3])
            {
                Get(data, true);
                return;
            }
            if (!data.Value5.HasValue || data.Value5.Value != licences[4])
            {
                Get(data, true);
                return;
            }

            // Reached only when all five parts match; the stored Key comes from
            // Manager.Serialization.License, not from the typed digits.
            this.Objects.Put(Guid.Empty, new Manager.Model.License { Key = Manager.Serialization.License });

            this.Response.RedirectLocation = new About().ToUrl();
        }
    }
}
