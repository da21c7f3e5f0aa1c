/*
 * Returns active employees as JSON for a paged autocomplete. Employees are sorted by name,
 * filtered by Term without regard to case, and served ten per page. The reply has the shape
 * {"more": bool, "results": [{"id", "text"}]}.
 */
using System;
using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using Manager.Model;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Payslips
{
    sealed class EmployeeAutocomplete : HtmlResource
    {
        public string Term;
        public int Page;

        public override void Get()
        {
            Response.ContentType = "text/json";

            var result = Objects.Get(FileID.Value)
                .OfType<Employee>()
                .Where(x => !x.Inactive)
                .OrderBy(x => x.Name)
                .ToArray();
            // A blank or missing Term returns all active employees.
            if (!string.IsNullOrWhiteSpace(Term))
                result = result.Where(x => x.Name.Contains(Term, StringComparison.CurrentCultureIgnoreCase)).ToArray();
            // Page is 1-based, so page 2 skips the first 10.
            result = result.Skip((Page - 1) * 10).ToArray();
            // "more" is true when at least ten matches remain from this page on. Example: 25
            // matches on page 3 leaves 5, so it is false.
            Write("{ \"more\": " + (result.Length < 10 ? "false" : "true") + ", \"results\": [");
            Write(string.Join(", ", result.Take(10)
                .Select(x => "{ \"id\": \"" + x.Key + "\", \"text\": " + x.Name.EncodeJsString() + " }").ToArray()));
            Write("]}");
        }
    }
}
