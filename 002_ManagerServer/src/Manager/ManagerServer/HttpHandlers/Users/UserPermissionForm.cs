/*
 * Shows and saves what one user may do within one business, and only administrators can use it.
 * Get looks up the business, the user and any stored UserPermissions record for that pair, falling
 * back to full access when none exists. It then writes an HTML form whose checkbox names are field
 * names on UserPermissions, plus client script that shows or hides sections as choices change.
 * Post deletes every stored record for the pair and stores one new record parsed from the posted
 * form. Both methods read BusinessID and UserID, so these must be set before either runs.
 */
using System;
using System.IO;
using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Users
{
    internal sealed class UserPermissionForm
        : HtmlResource
    {
        /// <summary>
        /// Identify the business and user being edited. Get echoes them back as hidden User and
        /// Business inputs, and both methods filter stored records on them.
        /// </summary>
        public Guid BusinessID;
        public Guid UserID;

        /// <summary>
        /// Builds the edit form from the current stored record, or from an unsaved full-access
        /// default, so the controls start out showing what Post last saved.
        /// </summary>
        public override void Get()
        {
            var user = this.GetCurrentUser();

            // A missing or non-administrator user gets only a redirect to the Users list and no
            // page body.
            if (user == null || user.Type != UserType.Administrator)
            {
                this.Response.RedirectLocation = new Users().ToUrl();

                return;
            }

            // The Template is opened for the page title, and everything written before its
            // disposal ends up inside it.
            using (new Template(this, Strings.UserPermissions))
            {
                // The assembly version is added as a query string, so a new build changes the URL
                // and browsers fetch the script and stylesheets again.
                this.Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version);
                this.Script("resources/select2/select2.js?v=" + typeof(Template).Assembly.GetName().Version);
                this.LinkStylesheet("resources/select2/select2.css?" + typeof(Template).Assembly.GetName().Version);
                this.LinkStylesheet("resources/select2/select2-bootstrap.css?" + typeof(Template).Assembly.GetName().Version);

                using (this.Form(this.ToUrl(), null, "POST", null, null, null, null, "form"))
                {
                    // Single throws when the key matches no business or more than one, so an
                    // unknown BusinessID or UserID fails the request here. Every lookup in this
                    // class reads the store under Guid.Empty.
                    var business = this.Objects.Get(Guid.Empty).OfType<Business>().Single(x => x.Key == this.BusinessID);
                    var person = this.Objects.Get(Guid.Empty).OfType<User>().Single(x => x.Key == this.UserID);

                    // This is null when the pair has no record yet, and it throws if there are
                    // several. Post removes all matches before inserting, which keeps the count at
                    // one or fewer.
                    var permissions = this.Objects.Get(Guid.Empty).OfType<UserPermissions>().SingleOrDefault(x => x.User == this.UserID && x.Business == this.BusinessID);

                    // An unsaved pair defaults to full access. This object is only used for
                    // rendering and is not stored here.
                    if (permissions == null)
                    {
                        permissions = new UserPermissions()
                                          {
                                              AccessType = AccessType.FullAccess,
                                              Business = this.BusinessID,
                                              User = this.UserID,
                                          };
                    }

                    using (this.Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; width: 800px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                    {
                        using (this.Div(null, "page-header", "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                        {
                            using (this.H3(null, null, "margin: 0px"))
                            {
                                this.Write(Strings.UserPermissions);
                            }
                        }

                        using (this.Div(null, "form-group"))
                        {
                            using (this.Label(null, null, null, null, null, null))
                            {
                                this.Write(Strings.Business_Name);
                            }

                            using (this.Div(null, "controls"))
                            {
                                this.InputText(null, "form-control input-sm", null, "width: 100%", null, business.Name, true, null, null, null, false, null);
                            }
                        }

                        using (this.Div(null, "form-group"))
                        {
                            using (this.Label(null, null, null, null, null, null))
                            {
                                this.Write(Strings.Name);
                            }

                            using (this.Div(null, "controls"))
                            {
                                this.InputText(null, "form-control input-sm", null, "width: 100%", null, person.Name, true, null, null, null, false, null);
                            }
                        }

                        using (this.Div(null, "form-group"))
                        {
                            using (this.Label(null, null, null, null, null, null))
                            {
                                this.Write(Strings.UserPermissions);
                            }

                            using (this.Div(null, "controls"))
                            {
                                // The select is named AccessType, and each option's value is the
                                // enum member's name, so the posted value is a name such as
                                // "CustomAccess".
                                using (this.Select(null, null, null, null, null, "AccessType", false, null))
                                {
                                    this.Option(null, null, null, AccessType.FullAccess.ToString(), permissions.AccessType == AccessType.FullAccess, Strings.FullAccess);
                                    this.Option(null, null, null, AccessType.CustomAccess.ToString(), permissions.AccessType == AccessType.CustomAccess, Strings.LimitedAccess);
                                }
                            }
                        }

                        // These three lists drive the checkbox columns below. Tabs and settings
                        // are fetched with the same false flag, and all three for this business.
                        var tabs = ManagerServer.Extensions.Tabs.GetTabs(this, false, this.BusinessID);
                        var reports = Reports.GetReports(this, this.BusinessID);
                        var settings = Settings.GetSettings(this, false, this.BusinessID);

                        // The custom-access block is written to the page even under full access,
                        // hidden with an inline style, so the script can show it without a reload.
                        using (this.Div("customAccess", null, permissions.AccessType == AccessType.CustomAccess ? null : "display: none"))
                        {
                            using (this.Div(null, "form-group"))
                            {
                                using (this.Label(null, null, null, null, null, null))
                                {
                                    this.Write("Permitted Actions");
                                }

                                using (this.Div(null, "controls"))
                                {
                                    using (this.Select(null, null, null, null, null, "PermittedActions", false, null))
                                    {
                                        // The option values are PermittedActions names, and each
                                        // label joins the localized verbs with ", ". For example,
                                        // ViewCreate reads as "View, Create" in English.
                                        this.Option(null, null, null, PermittedActions.All.ToString(), permissions.PermittedActions == PermittedActions.All, string.Join(", ", new[] { Strings.View, Strings.Create, Strings.Update, Strings.Delete }));
                                        this.Option(null, null, null, PermittedActions.ViewCreateUpdate.ToString(), permissions.PermittedActions == PermittedActions.ViewCreateUpdate, string.Join(", ", new[] { Strings.View, Strings.Create, Strings.Update }));
                                        this.Option(null, null, null, PermittedActions.ViewCreate.ToString(), permissions.PermittedActions == PermittedActions.ViewCreate, string.Join(", ", new[] { Strings.View, Strings.Create }));
                                        this.Option(null, null, null, PermittedActions.View.ToString(), permissions.PermittedActions == PermittedActions.View, Strings.View);
                                    }
                                }
                            }

                            using (this.Table(null))
                            {
                                using (this.Tr(null))
                                {
                                    using (this.Td(null, null, "vertical-align: top"))
                                    {
                                        using (this.Ul(null, null, "list-style: none; padding-left: 0px"))
                                        {
                                            foreach (var tab in tabs.GetAll().Where(x => x.Visible))
                                            {
                                                using (this.Li(null))
                                                {
                                                    using (this.Label(null, "checkbox", null, null, null, null))
                                                    {
                                                        // The checkbox state is read by reflection from a
                                                        // public UserPermissions field named exactly like
                                                        // the tab. GetField returns null when there is no
                                                        // such field, which throws here, and the cast throws
                                                        // unless the field is a bool. A checked box posts
                                                        // "true", while an unchecked one posts nothing.
                                                        this.InputCheckbox(name: tab.Name, value: "true", @checked: (bool)permissions.GetType().GetField(tab.Name).GetValue(permissions));
                                                        this.Write(tab.DisplayName);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    using (this.Td(null, null, "vertical-align: top"))
                                    {
                                        // The style is built by concatenation: with Reports false
                                        // it becomes "padding-left: 40px; display: none", and with
                                        // Reports true it stays "padding-left: 40px".
                                        using (this.Div("reportsColumn", null, "padding-left: 40px" + (permissions.Reports ? null : "; display: none")))
                                        {
                                            using (this.Ul(null, null, "list-style: none; padding-left: 0px"))
                                            {
                                                foreach (var report in reports.GetAll().Where(x => x.Visible))
                                                {
                                                    using (this.Li(null))
                                                    {
                                                        using (this.Label(null, "checkbox", null, null, null, null))
                                                        {
                                                            // Like the tab checkboxes, each report name must
                                                            // match a bool field on UserPermissions.
                                                            this.InputCheckbox(name: report.Name, value: "true", @checked: (bool)permissions.GetType().GetField(report.Name).GetValue(permissions));
                                                            this.Write(report.DisplayName);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    using (this.Td(null, null, "vertical-align: top"))
                                    {
                                        // The settings column uses the same show-or-hide rule as
                                        // the reports column, keyed on permissions.Settings.
                                        using (this.Div("settingsColumn", null, "padding-left: 40px" + (permissions.Settings ? null : "; display: none")))
                                        {
                                            using (this.Ul(null, null, "list-style: none; padding-left: 0px"))
                                            {
                                                // Settings are listed alphabetically by display
                                                // name, while tabs and reports keep the order their
                                                // lists return them in.
                                                foreach (var setting in settings.GetAll().Where(x => x.Visible).OrderBy(x => x.DisplayName))
                                                {
                                                    // The setting named "UserPermissions" is never
                                                    // offered as a checkbox on this form.
                                                    if (setting.Name == "UserPermissions")
                                                    {
                                                        continue;
                                                    }

                                                    using (this.Li(null))
                                                    {
                                                        using (this.Label(null, "checkbox", null, null, null, null))
                                                        {
                                                            // The reflection read needs a bool field on
                                                            // UserPermissions named after each setting that is
                                                            // listed.
                                                            this.InputCheckbox(name: setting.Name, value: "true", @checked: (bool)permissions.GetType().GetField(setting.Name).GetValue(permissions));
                                                            this.Write(setting.DisplayName);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        using (this.Div(null, "form-group", "margin-top: 20px"))
                        {
                            // These hidden inputs send the pair's identifiers in the posted form,
                            // alongside the AccessType, PermittedActions and checkbox values.
                            this.InputHidden(null, "User", this.UserID.ToString(), null, null, null);
                            this.InputHidden(null, "Business", this.BusinessID.ToString(), null, null, null);
                            this.InputSubmit(null, "btn-primary btn", "font-weight: bold", null, null, Strings.Update);
                        }
                    }
                }

                // The script runs once the document is ready. It turns every select in the form
                // into a 200px select2 control and wires up the show and hide handlers.
                using (this.Script())
                {
                    this.Write("$(function () {");
                    this.Write("$('form select').select2({ width: '200px' });");
                    // select2's change event carries the chosen value in e.val, so picking
                    // "CustomAccess" shows the block and any other value hides it.
                    this.Write("$('form select[name=AccessType]').on('change', function(e) { if (e.val == 'CustomAccess') { $('#customAccess').show(); } else { $('#customAccess').hide(); } });");
                    // The Reports and Settings checkboxes are among the tab checkboxes, and
                    // clicking either one shows or hides the matching column to follow its checked
                    // state.
                    this.Write("$('form input[name=Reports]').click(function() { $('#reportsColumn').toggle(this.checked); });");
                    this.Write("$('form input[name=Settings]').click(function() { $('#settingsColumn').toggle(this.checked); });");
                    this.Write("});");
                }
            }
        }

        /// <summary>
        /// Replaces the pair's permissions with the posted values. It applies the same
        /// administrator check as Get.
        /// </summary>
        public override void Post()
        {
            var user = this.GetCurrentUser();

            if (user == null || user.Type != UserType.Administrator)
            {
                this.Response.RedirectLocation = new Users().ToUrl();

                return;
            }

            // ToArray takes a snapshot of the matching records first, so removing them does not
            // change the sequence while it is being enumerated. It also clears any duplicates.
            foreach (var permissions in this.Objects.Get(Guid.Empty).OfType<UserPermissions>().Where(x => x.User == this.UserID && x.Business == this.BusinessID).ToArray())
            {
                this.Objects.Remove(Guid.Empty, permissions.Key);
            }

            // The new record is built only from the request's form fields, so which checkboxes and
            // selections end up set depends on the names posted by Get's form.
            var userPermissions = Serialization.Parse<UserPermissions>(this.Request.Form);

            // Each save gets a new key instead of reusing the removed record's key.
            userPermissions.Key = Guid.NewGuid();

            this.Objects.Put(Guid.Empty, userPermissions);

            // After saving, the browser is sent back to the Users list, the same place the
            // administrator check redirects to.
            this.Response.RedirectLocation = new Users().ToUrl();
        }
    }
}
