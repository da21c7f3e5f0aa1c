/*
 * Renders the payer form, whose only input is the payer's Name, bound client-side to the object's
 * Name property.
 */
using System.Web;
using Strings = Manager.Globalization.Strings;
using Manager.Query;
using Manager.Model;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ExpenseClaimPayers
{
  internal sealed class ExpenseClaimsPayerForm : Form<ExpenseClaimsPayer>
  {
    protected override string Text { get { return Strings.Payer; } }

    protected override void InnerGet()
    {
      using (Div(@class: "form-group"))
      {
        using (Label()) Write(Strings.Name);
        // The name is the only editable field, and it is also the sort key in the payers list.
        InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Name");
      }
    }
  }
}
