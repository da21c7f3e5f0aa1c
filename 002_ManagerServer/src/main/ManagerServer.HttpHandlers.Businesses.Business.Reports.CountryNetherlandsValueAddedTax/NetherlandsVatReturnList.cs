/*
 * Renders an HTML page listing the Netherlands VAT return objects stored in the current file,
 * sorted by start date, inside a page template. Each row links to an edit form and a read-only
 * view, both keyed by the file identifier and the return's key. The edit and "New VAT Return"
 * links also carry a referrer from ToReferrer. When there are no returns, a large centered "New
 * VAT Return" button replaces the table and the method returns early.
 */
using System;
using System.Linq;
using HttpFramework;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Model.Regional.Netherlands;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryNetherlandsValueAddedTax
{
  sealed class NetherlandsVatReturnList : HtmlResource
  {
    public override void Get()
    {
      using (new Template(this, "VAT Return"))
      {
        // Keeps only the file's VAT return objects and sorts them by From, so the oldest period
        // comes first; a return starting in April is listed after one starting in January. ToArray
        // materializes the query so the Any check and the foreach don't enumerate it twice.
        var list = Objects.Get(FileID.Value)
          .OfType<CountryNetherlandsVatReturn>()
          .OrderBy(x => x.From)
          .ToArray();

        using (Div(@class: "panel panel-default"))
        {
          using (Div(@class: "panel-heading"))
          {
            using (Span(@class: "header"))
              Write("VAT Returns");

            using (A(new NetherlandsVatReturnForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
              Write("New VAT Return");
          }

          // Returning here skips the table; the enclosing using blocks still close the panel div
          // and the template.
          if (!list.Any())
          {
            using (Div(@class: "well", style: "text-align: center; padding: 50px"))
            {
              using (A(new NetherlandsVatReturnForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-primary btn-lg", style: "font-weight: bold"))
                Write("New VAT Return");
            }

            return;
          }

          using (Table(@class: "table table-striped"))
          {
            using (THead())
            {
              using (Tr())
              {
                // These two icon-only headers sit above the Edit and View button columns in each
                // row.
                using (Th(style: "text-align: center"))
                  Img("resources/webalys/_16px/edition-35.png");

                using (Th(style: "text-align: center"))
                  Img("resources/webalys/_16px/edition-29.png");

                using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                  Write(Strings.From);

                using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                  Write(Strings.To);

                using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                  Write(Strings.Accounting_Method);

                using (Th())
                  Write(Strings.Description);
              }
            }

            foreach (var item in list)
            {
              using (Tr())
              {
                using (Td(style: "width: 1px"))
                  using (A(new NetherlandsVatReturnForm { FileID = FileID, Key = item.Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn-xs btn-default btn"))
                    Write(Strings.Edit);

                using (Td(style: "width: 1px"))
                  using (A(new NetherlandsVatReturnView { FileID = FileID, Key = item.Key }.ToUrl(), @class: "btn-xs btn-default btn"))
                    Write(Strings.View);

                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                  Write(item.From.ToLocalShortDisplayString());

                // A return without a To date gets an empty cell.
                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                  if (item.To.HasValue)
                    Write(item.To.Value.ToLocalShortDisplayString());

                using (Td(style: "text-align: center; width: 1px; white-space: nowrap"))
                {
                  // Only Accrual and Cash produce text; any other AccountingBasis value leaves the
                  // cell blank.
                  if (item.AccountingBasis == AccountingBasis.Accrual) Write(Strings.Accrual_basis);
                  if (item.AccountingBasis == AccountingBasis.Cash) Write(Strings.Cash_basis);
                }

                using (Td())
                  Write(System.Net.WebUtility.HtmlEncode(item.Description));
              }
            }
          }
        }
      }
    }
  }
}
