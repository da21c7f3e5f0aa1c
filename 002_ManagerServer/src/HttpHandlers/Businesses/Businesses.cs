/*
 * Renders an HTML page listing the businesses stored under the empty Guid key, inside a Template
 * titled with the businesses string. Restricted users see only the businesses whose keys are in
 * their own list, and they get no add or remove controls. Anonymous and unrestricted users get a
 * dropdown to create or import a business, plus a remove button when any businesses exist. Rows
 * are sorted by name and grouped by their first letter, and an empty list shows a centred
 * placeholder instead.
 */
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses
{
    sealed class Businesses : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Manager.Globalization.Strings.Businesses))
            {
                // Keeps only Business objects from the store and materialises them once, so the
                // later Any checks and the ordering work on the same snapshot.
                var Values = this.Objects.Get(System.Guid.Empty).OfType<Manager.Model.Business>().ToArray();

                var CurrentUser = this.GetCurrentUser();

                if (CurrentUser != null && CurrentUser.Type == Manager.Model.UserType.Restricted)
                {
                    // A restricted user whose Businesses list is null is treated as having none,
                    // so the filter leaves nothing and the empty placeholder is shown.
                    var currentUserBusinesses = CurrentUser.Businesses ?? new System.Guid[0];

                    Values = Values.Where(x => currentUserBusinesses.Contains(x.Key)).ToArray();
                }

                using (this.Div(style: "margin: 0 auto; width: 800px"))
                {
                    using (var t = this.Table(style: "width: 100%"))
                    using (var tr = Tr())
                    {
                        using (var td = Td(style: "padding: 0px; vertical-align: bottom"))
                        using (this.Div(style: "font-weight: bold; font-size: 14px; text-shadow: 1px 1px 0px #fff; padding-left: 10px; color: #999")) this.Write(Manager.Globalization.Strings.Businesses);

                        using (var td = Td(style: "text-align: right; padding: 0px"))
                        {
                            // This is the inverse of the restriction test above, so a null user
                            // also counts as unrestricted and sees the management controls.
                            if (CurrentUser == null || CurrentUser.Type != Manager.Model.UserType.Restricted)
                            {
                                using (this.Div(@class: "btn-group"))
                                {
                                    using (this.A("#", @class: "btn btn-primary dropdown-toggle", style: "font-weight: bold", attributes: new System.Tuple<string, string>("toggle", "dropdown"))) 
                                    {
                                        this.Write(Manager.Globalization.Strings.Add_Business);
                                        this.Write("&nbsp;&nbsp;");
                                        using (Span(@class: "caret")) ;
                                    }
                                    using (Ul(@class: "dropdown-menu"))
                                    {
                                        using (var li = Li(style: "text-align: left")) using (var a = A(new CreateBusiness().ToUrl())) this.Write(Manager.Globalization.Strings.CreateNewBusiness);
                                        using (var li = Li(style: "text-align: left")) using (var a = A(new ImportBusiness().ToUrl())) this.Write(Manager.Globalization.Strings.ImportBackup);
                                    }
                                }
                                // The remove button is offered only when at least one business is
                                // visible.
                                if (Values.Any()) using (this.A(new RemoveBusiness().ToUrl(), style: "font-weight: bold; margin-left: 10px", @class: "btn btn-danger")) this.Write(Manager.Globalization.Strings.Remove_Business);
                            }
                        }
                    }

                    // With no businesses, a placeholder is rendered between two separator lines in
                    // place of the grouped table.
                    if (!Values.Any()) using (var t = this.Table(style: "width: 100%; font-size: 14px; color: #333; margin-top: 10px"))
                    {
                            using (var tr = Tr())
                            using (var td = Td(style: "padding: 0px", colspan: 3))
                            using (this.Div(style: "border-bottom: 1px solid #fff; border-top: 1px solid #ccc")) ;

                            using (var td = Td(style: "padding: 10px 0px", colspan: 3))
                            using (this.Div(style: "text-align: center; padding: 50px 0px; font-size: 18px; font-weight: bold; color: #ccc; text-shadow: 1px 1px 0px #fff")) this.Write(Manager.Globalization.Strings.Empty);

                            using (var tr = Tr())
                            using (var td = Td(style: "padding: 0px", colspan: 3))
                            using (this.Div(style: "border-bottom: 1px solid #fff; border-top: 1px solid #ccc")) ;
                    }
                    else using (var t = this.Table(style: "width: 100%; font-size: 14px; font-weight: bold; color: #333; margin-top: 10px"))
                    {
                        // Holds the first letter of the previous row; it starts as null so the
                        // first business always opens a new group.
                        char? group = null;

                        foreach (var Value in Values.OrderBy(x => x.Name))
                        {
                            var Name = Value.Name;

                            // A null or empty name becomes "-", so indexing its first character
                            // cannot fail, and such businesses group under "-".
                            if (string.IsNullOrEmpty(Name)) Name = "-";

                            // Upper-casing keeps letter case from splitting groups: "acme" and
                            // "Alpha" both give 'A' and share one group.
                            var letter = Name.ToUpper()[0];

                            if (group != letter)
                            {
                                using (var tr = Tr())
                                using (var td = Td(style: "padding: 0px", colspan: 3))
                                using (this.Div(style: "border-bottom: 1px solid #fff; border-top: 1px solid #ccc")) ;
                            }

                            using (var tr = Tr())
                            {
                                // The letter is shown only in the first row of its group; later
                                // rows leave this narrow cell blank.
                                using (var td = Td(style: "padding: 10px; color: #999; text-shadow: 1px 1px 0px #fff; width: 1px"))
                                    if (group != letter) this.Write(letter.ToString());

                                // Each name links to Business.Start with FileID set to the
                                // business key, and the name is HTML-encoded before it is written.
                                using (var td = Td(style: "padding: 10px"))
                                using (var a = A(new Business.Start() { FileID = Value.Key }.ToUrl(), style: "font-weight: bold; font-size: 14px; display: block; padding: 5px"))
                                    this.Write(System.Net.WebUtility.HtmlEncode(Name));

                                // An empty third cell keeps every row at three columns, matching
                                // the colspan of the separator rows.
                                using (var td = Td(style: "text-align: right; color: #999; text-shadow: 1px 1px 0px #fff; font-size: 12px")) ;
                            }

                            // The group is updated only after the row is written, so both checks
                            // above compare against the previous row's letter.
                            if (group != letter)
                            {
                                group = letter;
                            }
                        }

                        {
                            // Closes the list with a final separator line after the last row.
                            using (var tr = Tr())
                            using (var td = Td(style: "padding: 0px", colspan: 3))
                            using (this.Div(style: "border-bottom: 1px solid #fff; border-top: 1px solid #ccc")) ;
                        }
                    }
                }

                this.Script("resources/jquery/jquery-1-8-2-min.js");
                // Adding the assembly version to the query string changes the script URL whenever
                // the version changes.
                this.Script("resources/bootstrap/js/bootstrap-min.js?v=" + typeof(Template).Assembly.GetName().Version);
            }
        }
    }
}
