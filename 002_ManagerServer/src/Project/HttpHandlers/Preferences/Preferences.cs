/*
 * Renders the preferences page. It shows the timezone or the usage-data choice depending on the
 * edition, then the language and the date-and-number format with sample values. The current user
 * is read once into a readOnly flag. That flag decides whether timezone, language and format
 * appear as plain text or as links to their own forms, and whether a red edit-denied notice closes
 * the page.
 */
using System;
using System.Linq;
using Manager;
using Manager.Model;
using ManagerServer.Extensions;
using HttpFramework;
using Manager.Globalization;
using Manager.Query;
using Serialization = Manager.Serialization;

namespace ManagerServer.HttpHandlers.Preferences
{
    sealed class Preferences : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Manager.Globalization.Strings.Preferences))
            {
                using (Div(null, null, "padding: 50px; margin-left: auto; margin-right: auto; width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                {
                    using (Div(null, "page-header", "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                        using (H3(null, null, "margin: 0px")) Write(Manager.Globalization.Strings.Preferences);

                    User user = this.GetCurrentUser();
                    // A null user is not treated as restricted and gets the editable links. Only
                    // UserType.Restricted switches the page to read-only.
                    bool readOnly = user != null && user.Type == UserType.Restricted;

                    using (Div(null, null, "line-height: 200%"))
                    {
                        // Application is cast through object to HttpApplication to reach Edition.
                        // If the runtime object is not an HttpApplication, this cast throws
                        // InvalidCastException.
                        var application = (HttpApplication)(object)Application;

                        // This condition is the exact complement of the one below, so each edition
                        // shows either the timezone block or the usage-data block, never both.
                        if (application.Edition != Edition.ManagerPersonal)
                        {
                            using (Span(null, null, "font-weight: bold")) Write("Timezone");
                            Br();
                            if (readOnly)
                                Write(Manager.DateTimeWithTimeZone.TimeZone.DisplayName);
                            else
                            {
                                var form = new TimezoneForm();
                                using (var a = A(form.ToUrl())) Write(Manager.DateTimeWithTimeZone.TimeZone.DisplayName);
                            }
                            Br();
                            Br();
                        }

                        if (application.Edition == Edition.ManagerPersonal)
                        {
                            using (Span(null, null, "font-weight: bold")) Write("Your usage data");
                            Br();
                            // Unlike timezone, language and format, the usage-data link is
                            // rendered without checking readOnly.
                            var form = new UsageDataForm();
                            using (var a = A(form.ToUrl()))
                            {
                                // Looks for the UsageData object whose Key matches
                                // Serialization.UsageData. If there is none, a freshly constructed
                                // default instance supplies NotShared. SingleOrDefault throws if
                                // more than one match exists.
                                var usageData = this.Objects.Get(Guid.Empty).OfType<Manager.Model.UsageData>().SingleOrDefault(x => x.Key == Serialization.UsageData) ?? new Manager.Model.UsageData();
                                Write(usageData.NotShared ? "Not shared" : "Anonymously shared to help improve Manager");
                            }
                            Br();
                            Br();
                        }

                        using (Span(null, null, "font-weight: bold")) Write(Manager.Globalization.Strings.Language);
                        Br();
                        // The language is resolved from the stored objects, while the format
                        // section below reads the request thread's current culture instead.
                        var language = Manager.Query.Language.GetLanguage(Objects);
                        if (readOnly)
                            Write(language.NativeName);
                        else
                        {
                            var form = new LanguageForm();
                            using (var a = A(form.ToUrl())) Write(language.NativeName);
                        }
                        // The English name is added in grey only when it differs from the native
                        // name, so a language whose two names match is shown once.
                        if (language.NativeName != language.EnglishName)
                            using (Span(null, null, "color: #ccc; margin-left: 10px")) Write(language.EnglishName);
                        Br();
                        Br();
                        using (Span(null, null, "font-weight: bold")) Write(Manager.Globalization.Strings.DateAndNumberFormat);
                        Br();
                        if (readOnly)
                            Write(System.Threading.Thread.CurrentThread.CurrentCulture.NativeName);
                        else
                        {
                            var form = new FormatForm();
                            using (var a = A(form.ToUrl())) Write(System.Threading.Thread.CurrentThread.CurrentCulture.NativeName);
                        }
                        // The same native-versus-English rule applies here to the current
                        // culture's names.
                        if (System.Threading.Thread.CurrentThread.CurrentCulture.NativeName != System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName)
                            using (Span(null, null, "color: #ccc; margin-left: 10px")) Write(System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName);
                        using (Div(null, null, "color: #999; font-size: 11px; line-height: 175%; padding-top: 10px"))
                        {
                            Write(Manager.Globalization.Strings.DateExample + " &minus; ");
                            // Today's date in the configured timezone is shown in the short local
                            // format, so the user can see the current culture applied.
                            Write(DateExtensions.ToLocalShortDisplayString(Manager.DateTimeWithTimeZone.Today));
                            Br();
                            Write(Manager.Globalization.Strings.NumberExample + " &minus; ");
                            // The fixed sample 1234567.89 is large enough to show both the
                            // thousands grouping and the decimal separator of the active format.
                            Write(1234567.89M.ToNumberString());
                        }
                    }

                    // The notice appears after all the settings and only for restricted users,
                    // explaining why the values above are not links.
                    if (readOnly)
                        using (Div(null, null, "margin-top: 40px; text-align: center; color: red; font-weight: bold; line-height: 175%"))
                            Write(Manager.Globalization.Strings.PreferencesEditDenied);
                }
            }
        }
    }
}
