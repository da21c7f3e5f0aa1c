/*
 * Lets an administrator pick one business by name and take it off the business list. Get renders a
 * form whose dropdown lists every Business object stored under Guid.Empty, sorted by Name, with a
 * submit button and a Cancel link back to the businesses page. Post refuses restricted users,
 * reads the chosen key from the form, removes that object from the Guid.Empty collection, and
 * redirects to the businesses page.
 */
namespace ManagerServer.HttpHandlers.Businesses
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using ManagerServer.Extensions;

    // Removes one business from the list (its file stays in the data folder).
    sealed class RemoveBusiness : HtmlResource
    {
        public sealed class FormData
        {
            /// <summary>
            /// Bound by name from the "Business" select in Get; each option's value is a business
            /// key written as a Guid string.
            /// </summary>
            public Guid Business;
        }

        public override void Get()
        {
            using (new Template(this, Strings.Remove_Business))
            using (Div(style: "margin: 0 auto; width: 500px; padding: 50px; background-color: #fff; border: 1px solid #ccc"))
            using (Form())
            {
                using (Div(@class: "form-group"))
                using (Select(@class: "form-control", name: "Business"))
                    foreach (var business in Objects.Get(Guid.Empty).OfType<Manager.Model.Business>().OrderBy(x => x.Name))
                        Option(value: business.Key.ToString(), name: business.Name);

                InputSubmit(@class: "btn btn-danger", style: "font-weight: bold", value: Strings.Remove_Business);
                Write("&nbsp;");
                using (A(new Businesses().ToUrl(), @class: "btn btn-default", style: "font-weight: bold"))
                    Write(Strings.Cancel);
            }
        }

        public override void Post()
        {
            // Runs before the form is read or anything is removed. The tests show a restricted
            // session's post here leaving the business count unchanged.
            this.EnsureCurrentUserNotRestricted();
            var data = HttpFramework.Serialization.Parse<FormData>(Request.Form);
            Objects.Remove(Guid.Empty, data.Business);
            Response.RedirectLocation = new Businesses().ToUrl();
        }
    }
}
