/*
 * Builds the create/edit form for a general ledger account. Each input carries a client-side
 * data-bind expression tied to a property of the account, such as Code, Name, Category, TaxCode,
 * Currency or StartingBalance. PreGet runs on the object first and only changes new accounts: it
 * gives them the Category the caller chose and a credit starting balance where that category is
 * normally credit. InnerGet then writes the fields. Some fields appear only when the server finds
 * data for them, such as tax codes or a base currency. Others are hidden or shown in the browser
 * depending on the category currently selected.
 */
using ManagerServer.Extensions;
using System;
using System.Linq;
using System.Web;
using Strings = Manager.Globalization.Strings;
using Manager.Model.Enums;
using Manager.Model;
using Manager.Query;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts
{
  internal sealed class GeneralLedgerAccountForm : Form<GeneralLedgerAccount>
  {
    protected override string Text { get { return Strings.Account; } }

    /// <summary>
    /// Set by the code that creates this form. PreGet reads it only when the form has no Key, so it
    /// never changes an existing account's category.
    /// </summary>
    public ChartOfAccountsCategory Category;

    protected override void PreGet(GeneralLedgerAccount o)
    {
      // A missing Key means a new account is being created; existing accounts keep the values they
      // were stored with.
      if (!this.Key.HasValue)
      {
        o.Category = this.Category;
        // Income, liability and equity accounts default to a Credit starting balance. Other
        // categories keep the default value of StartingBalanceType.
        if (o.Category == ChartOfAccountsCategory.Revenue || o.Category == ChartOfAccountsCategory.Liability ||
          o.Category == ChartOfAccountsCategory.Equity)
        {
          o.StartingBalanceType = StartingBalanceType.Credit;
        }
      }
    }

    protected override void InnerGet()
    {
      using (Div(@class: "form-group pull-right"))
      {
        using (Label()) Write(Strings.Code);
        InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: Code");
      }

      using (Div(@class: "form-group"))
      {
        using (Label()) Write(Strings.Name);
        // valueUpdate 'afterkeydown' pushes the typed name into the bound value on each key press,
        // not only when the field loses focus.
        InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: Name, valueUpdate: 'afterkeydown'");
      }

      using (Div(@class: "form-group"))
      {
        using (Label()) Write(Strings.Category);
        using (Div(@class: "controls")) using (Select(style: "width: 200px", dataBindValue: "select2value: Category"))
        {
          // Option labels differ from the enum names: Revenue is shown as Income and Expense as
          // Expenses. The posted value is still the enum name.
          Option(name: Strings.Income, value: ChartOfAccountsCategory.Revenue.ToString());
          Option(name: Strings.Expenses, value: ChartOfAccountsCategory.Expense.ToString());
          Option(name: Strings.Assets, value: ChartOfAccountsCategory.Assets.ToString());
          Option(name: Strings.Liabilities, value: ChartOfAccountsCategory.Liability.ToString());
          Option(name: Strings.Equity, value: ChartOfAccountsCategory.Equity.ToString());
        }
      }

      // The tax code row is written only when the file has at least one tax code; otherwise the
      // form has no TaxCode input.
      if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
      {
        using (Div(@class: "form-group"))
        {
          using (Label()) Write(Strings.TaxCode);
          // The empty first option lets the select stay blank, which shows the NoTax placeholder.
          // Tax codes are listed highest effective rate first.
          using (Div(@class: "controls")) using (Select(null, null, "width: 200px", "select2data: TaxCode", null, null, false, Tuple.Create("placeholder", Strings.NoTax)))
          {
            Option();
            foreach (var t in Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
              Option(value: t.Key.ToString(), name: t.Name);
          }
        }
      }

      // If no base currency is found, both the currency selector and the currency label next to
      // the starting balance are left out.
      var currency = this.GetBaseCurrency();
      if (currency != null)
      {
        // Visibility is evaluated in the browser against the current Category. Switching between
        // Assets or Liabilities and another category shows or hides this block without a round
        // trip.
        using (Div(dataBindValue: "visible: (Category() == '" + ChartOfAccountsCategory.Assets.ToString() + "' || Category() == '" + ChartOfAccountsCategory.Liability.ToString() + "')"))
        {
          using (Div(@class: "form-group"))
          {
            using (Label()) Write(Strings.Currency);
            using (Div(@class: "controls")) using (Select(null, null, "width: 300px", "select2data: Currency", null, null, false, Tuple.Create("placeholder", currency.Code + " - " + currency.Name)))
            {
              Option();
              // Every master currency except the base one is listed. The base currency is chosen
              // by leaving the select empty, whose placeholder shows the base code and name.
              foreach (var t in Manager.Model.Master.Currencies.Values)
                if (t.Key != currency.Key)
                  Option(value: t.Key.ToString(), name: t.Code + " - " + t.Name);
            }
          }
        }
      }

      using (Div(dataBindValue: "visible: (Category() == '" + ChartOfAccountsCategory.Assets.ToString() + "' || Category() == '" + ChartOfAccountsCategory.Liability.ToString() + "' || Category() == '" + ChartOfAccountsCategory.Equity.ToString() + "')"))
      {
        var StartDate = Manager.Query.StartDate.GetStartDate(Objects, FileID.Value);

        using (Div(@class: "form-group"))
        {
          // class="checkbox"
          using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
          {
            InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");
            if (StartDate.HasValue)
              Write(string.Format(Strings.StartingBalanceAsAt, StartDate.Value.ToLocalShortDisplayString()));
            else
              Write(Strings.StartingBalance);
          }

          // Starting balance
          using (Div(dataBindValue: "visible: HasStartingBalance"))
          {
            // Without a start date, only the notice is written and no amount or debit/credit
            // inputs exist. Ticking the checkbox just reveals the notice.
            if (!StartDate.HasValue)
            {
              using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                Write("You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");
            }
            else
            {
              using (Table())
              using (Tr())
              {
                using (Td()) using (Select(dataBindValue: "select2value: StartingBalanceType"))
                {
                  Option(name: Strings.Debit, value: StartingBalanceType.Debit.ToString());
                  Option(name: Strings.Credit, value: StartingBalanceType.Credit.ToString());
                }

                using (Td()) using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                {
                  InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");

                  if (currency != null)
                  {
                    // The span is opened and closed with no content. Its text comes from the
                    // binding: the selected currency's code, or the base code when Currency() is
                    // null.
                    using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (Currency() != null ? Currency().currency : '" + currency.Code + "')"));
                  }
                }
              }
            }
          }
        }
      }
    }
  }
}
