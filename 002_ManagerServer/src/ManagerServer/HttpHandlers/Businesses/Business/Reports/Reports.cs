/*
 * Builds the Reports tab from Navigation.Reports, hiding items a custom-access user has no
 * permission for. Items go into table cells by Column, then into panels by Category. Each item
 * links to a handler given on the item, or to one found by type name through reflection. An item
 * with neither is shown in grey without a link. A button to the custom reports sits above the
 * table.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The Reports tab: the reports of Navigation.Reports by category, each linking to its list of report definitions
    // (the handler <Namespace>List in ...Business.Reports.<Namespace>), or to the form of a statement (namespace and
    // list named in the singular: Reports.CustomerStatement.CustomerStatementsForm, Reports.RemittanceAdvice.RemittanceAdviceList),
    // where that page exists, or to the page the item names itself (the country reports).
    internal sealed class Reports : HtmlResource
    {
        public override void Get()
        {
            var permissions = this.GetCurrentUserPermissions();
            // Under custom access, the permission is read by reflection from the UserPermissions
            // field named after the item's Namespace. So each such Namespace must name a bool
            // field of UserPermissions. Other access types see every item.
            var items = Navigation.Reports.GetAll()
                .Where(x => permissions.AccessType != AccessType.CustomAccess || (bool)typeof(UserPermissions).GetField(x.Namespace).GetValue(permissions))
                .ToArray();

            using (new Template(this, Strings.Reports))
            {
                using (Div(style: "margin-bottom: 10px"))
                using (A(new CustomReports.CustomReports2 { FileID = FileID }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                    Write(Strings.CustomReports);
                using (Table(style: "width: 100%"))
                using (Tr())
                    foreach (var column in items.GroupBy(x => x.Column).OrderBy(x => x.Key))
                        using (Td(style: "vertical-align: top; width: 50%; padding: 0px 10px"))
                            foreach (var category in column.GroupBy(x => x.Category))
                                using (Div(@class: "panel panel-default"))
                                {
                                    using (Div(@class: "panel-heading"))
                                    using (Span(@class: "header"))
                                        Write(category.Key);
                                    using (Ul(@class: "list-group"))
                                        foreach (var item in category)
                                            using (Li(@class: "list-group-item"))
                                            {
                                                // An item's own HttpHandler wins, but only its type
                                                // is used: a fresh instance is made below.
                                                var page = item.HttpHandler != null ? item.HttpHandler.GetType() : Page(item.Namespace);
                                                if (page == null)
                                                {
                                                    using (Span(style: "color: #999"))
                                                        Write(item.DisplayName);
                                                    continue;
                                                }
                                                // The page type needs a parameterless constructor.
                                                // Only FileID is set on the new instance, so nothing
                                                // else the item's handler held carries over.
                                                var handler = (HttpHandler)Activator.CreateInstance(page);
                                                handler.FileID = FileID;
                                                using (A(handler.ToUrl(), style: "font-weight: bold"))
                                                    Write(item.DisplayName);
                                            }
                                }
            }
        }

        /// <summary>
        /// Tries three type names in order, and the first that exists wins. Example:
        /// "CustomerStatements" tries CustomerStatements.CustomerStatementsList, then
        /// CustomerStatement.CustomerStatementsForm, then CustomerStatement.CustomerStatementList.
        /// TrimEnd drops every trailing s, not just one.
        /// </summary>
        static Type Page(string name)
        {
            var singular = name.TrimEnd('s');
            // Names are relative to this class's namespace and looked up in its assembly; the
            // result is null when none exists.
            return new[] { name + "." + name + "List", singular + "." + name + "Form", singular + "." + singular + "List" }
                .Select(x => typeof(Reports).Assembly.GetType(typeof(Reports).Namespace + "." + x))
                .FirstOrDefault(x => x != null);
        }
    }
}
