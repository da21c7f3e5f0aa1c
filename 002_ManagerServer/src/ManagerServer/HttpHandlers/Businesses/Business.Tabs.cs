/*
 * Renders the form for choosing which tabs are shown, as a checkbox list of every tab. Tabs that
 * must stay visible are drawn checked, disabled and styled "inactive". Every other tab is bound by
 * name through data-bind expressions, both for its checked state and for an "active" CSS class. A
 * "Popular" badge is added only while the tab set is still the default.
 */
using Manager.Globalization;
using Manager.Model;
using System;
using System.Web;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class Tabs : Form<Manager.Model.Tabs>
    {
        protected override string Text => Strings.Customize;
        protected override bool IsUpdateOnly => true;

        protected override void InnerGet()
        {
            var tabs = Extensions.Tabs.GetTabs(this, false);

            using (Style())
            {
                Write("div#form ul { list-style: none; padding-left: 35px }");
                Write("div#form li { line-height: 20px }");
                Write("div#form label { margin: 0px; margin-bottom: 3px; background-color: #fff; padding: 10px; border: 1px solid #ccc; cursor: pointer }");
                Write("div#form label span.name { color: #666; text-shadow: 1px 1px 0px #fff;  }");
                Write("div#form label.inactive { background-color: #ffffee; color: #999; box-shadow: 1px 1px 0px #fff inset }");
                Write("div#form label.active { background-color: #ffffdb; color: #333; box-shadow: 1px 1px 0px #fff inset }");
                Write("div#form input[type=checkbox] { margin-left: 0px; margin-right: 10px }");
            }

            using (Div("form"))
            {
                using (Ul(style: "padding-left: 0px"))
                {
                    foreach (var tab in tabs.GetAll())
                    {
                        // A null binding marks a locked tab. A non-null binding toggles the
                        // "active" class from the value named after the tab.
                        var externalUrl = "css: { active: " + tab.Name + " }";
                        if (tab.Name == "Summary") externalUrl = null;
                        if (tab.Name == "JournalEntries") externalUrl = null;
                        if (tab.Name == "Reports") externalUrl = null;
                        if (tab.Name == "Settings") externalUrl = null;
                        // Any tab with a count above zero is locked like the four fixed tabs. For
                        // example, a tab with Count 3 is shown checked and disabled and cannot be
                        // hidden.
                        if (tab.Count > 0) externalUrl = null;

                        using (Li())
                        using (var label = Label(@class: "checkbox" + (string.IsNullOrWhiteSpace(externalUrl) ? " inactive" : ""), dataBindValue: externalUrl))
                        {
                            // Locked tabs get checked with no value and no binding, and they are
                            // disabled. Under standard HTML a disabled input is not submitted with
                            // the form. Other tabs get the value "true" and a "checked" binding on
                            // their name.
                            InputCheckbox(value: string.IsNullOrWhiteSpace(externalUrl) ? null : "true", @checked: string.IsNullOrWhiteSpace(externalUrl) ? true : (bool?)null, dataBindValue: string.IsNullOrWhiteSpace(externalUrl) ? null : "checked: " + tab.Name, disabled: string.IsNullOrWhiteSpace(externalUrl));
                            using (Span(null, "name"))
                            {
                                Write(tab.DisplayName);
                            }

                            // The badge is only a hint for the default tab set. Once the tabs have
                            // been customized, it is no longer shown.
                            if (tabs.IsDefault && tab.Popular)
                            {
                                using (Span(@class: "label label-primary", style: "margin-left: 10px"))
                                {
                                    Write(Strings.Popular);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
