/*
 * Lists the file's expense claim payers as a one-column table sorted by name. It offers a button
 * to create a new payer and an edit link on each row. Both open ExpenseClaimsPayerForm with this
 * page as referrer.
 */
using System.Linq;
using System.Web;
using Strings = Manager.Globalization.Strings;
using Manager.Query;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ExpenseClaimPayers
{
  internal sealed class ExpenseClaimsPayers : Table2
  {
    protected override string GetTitle() { return Strings.ExpenseClaimPayers; }

    protected override TitleButton[] GetPrimaryButtons()
    {
      return new Table2.TitleButton[]
      {
        new TitleButton
        {
          Name = "New Expense Claim Payer",
          HttpHandler = new ExpenseClaimsPayerForm { FileID = FileID, Referrer = ToReferrer() },
        }
      };
    }

    protected override Column[] GetColumns()
    {
      return new[]
      {
        new Column { Name = Strings.Name },
      };
    }

    protected override Row[] GetRows()
    {
      // OfType keeps only ExpenseClaimsPayer instances from what Objects.Get returns. The result
      // is sorted by Name.
      var expenseClaimsPayers = Objects.Get<ExpenseClaimsPayer>(FileID.Value).OfType<ExpenseClaimsPayer>().OrderBy(x => x.Name).ToArray();

      var array = new Row[expenseClaimsPayers.Length];
      for (var i = 0; i < array.Length; i++)
      {
        array[i] = new Row();
        // Passing Key opens the form on this existing payer; the title button omits Key, so that
        // form creates a new one.
        array[i].Edit = new ExpenseClaimsPayerForm { FileID = FileID, Key = expenseClaimsPayers[i].Key, Referrer = ToReferrer() };

        array[i].Cells = new[] { new Cell { Value = expenseClaimsPayers[i].Name } };
      }
      return array;
    }
  }
}
