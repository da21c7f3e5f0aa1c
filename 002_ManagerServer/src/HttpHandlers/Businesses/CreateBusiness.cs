/*
 * Shows a form for adding a business and handles what it submits. Get renders a single name field
 * and inline jQuery that posts the field back to this resource's own URL. On success, the script
 * sends the browser to the Summary page, using the response text as FileID. Post stores the
 * business under Guid.Empty, then seeds it with capital subaccounts, income statement totals and
 * groups, default ledger accounts and balance sheet groups, all stored under the new key. Post
 * must keep that order, because groups link to the keys returned for totals and accounts link to
 * the keys returned for groups.
 */
namespace ManagerServer.HttpHandlers.Businesses
{
	using HttpFramework;
	using Manager;
	using Manager.Globalization;
	using Manager.Model;
	using ManagerServer.Extensions;
	using ManagerServer.HttpHandlers;
	using ManagerServer.HttpHandlers.Businesses.Business.Summary;
	using System;
	
	internal sealed class CreateBusiness : HtmlResource
	{
		/// <summary>
		/// Serialization.Parse fills these fields from the posted form by name, so Name must stay
		/// in step with the "Name" input that Get renders.
		/// </summary>
		public sealed class FormData
		{
			public string Name;
		}
		/// <summary>
		/// Restricted users are stopped before any markup is written, and Post applies the same
		/// check.
		/// </summary>
		public override void Get()
		{
			this.EnsureCurrentUserNotRestricted();

			using(new Template(this, Strings.Add_Business))
			{
				using(this.Div(style: @"padding: 50px; margin-left: auto; margin-right: auto; max-width: 400px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
				{
					// This is a div rather than a form element, so a browser submit never happens;
					// data goes out only through the button's click handler, which serializes
					// every input, select, button and textarea inside this div.
					using(this.Div(id: "form"))
					{
						using(this.Fieldset())
						{
							using(this.Div(@class: "page-header", style: @"margin: 0px; margin-bottom: 20px; padding-bottom: 20px"))
							{
								this.Write(Strings.Add_Business);
							}

							using(this.Div(@class: "control-group"))
							{
								using(this.Label())
								{
									this.Write(Strings.Business_Name);
								}
								// The input name must match FormData.Name, or Post will receive no
								// name.
								this.InputText("Name", placeholder: Strings.Unnamed, style: "width:100%;", autofocus: true);
							}

							using(this.Div(@class: "controls", style: "margin-top: 20px"))
							{
								// The spinner starts hidden and is shown only while the AJAX
								// request is in flight.
								this.Img("resources/ajax-loader.gif", id: "ajaxIndicator", style: "display:none; margin-right:10px");
								// This is a plain button, not a submit button, so the posting is
								// done only by the script's click handler.
								this.InputButton(@class: "btn btn-primary", value: Strings.Add_Business, id: "btnSubmit", style: "font-weight: bold");
								this.Write("&nbsp;");
								using(this.A(href: new Businesses().ToUrl(), @class: "btn btn-default", title: Strings.Cancel, style: "font-weight: bold"))
								{
									this.Write(Strings.Cancel);
								}
							}
						}
					}
				}

				// jQuery has to be loaded before the inline script below, which calls $ as soon as
				// the page is ready.
				this.Script(@"resources/jquery/jquery-1-8-2-min.js");

				using(this.Script())
				{
					// The request posts to this.ToUrl(), which is Post below. Post answers with
					// the new business key as plain text, so the success handler appends
					// jqXHR.responseText as FileID on the Summary URL. On error the button is
					// enabled again so the user can retry. The button is disabled during the
					// request, which blocks a second click from creating a duplicate business.
					this.Write(@"
$(function(){

	function enableButtons()
	{
        $('#ajaxIndicator').hide();
		$('#btnSubmit').removeAttr('disabled');
	}
	enableButtons();

	function disableButtons()
	{
        $('#ajaxIndicator').show();
		$('#btnSubmit').attr('disabled', 'disabled');
	}

	function ajaxSubmit(data)
	{
		$.ajax({
			url: '" + this.ToUrl() + @"',
			type: 'post',
			data: data,
	        // callback handler that will be called on success
			success: function(response, textStatus, jqXHR){
				window.location = '" + (new Summary()).ToUrl() + @"?FileID='+jqXHR.responseText;
			},
			// callback handler that will be called on error
			error: function(jqXHR, textStatus, errorThrown){
				enableButtons();
			}
		});
	}

	$('#btnSubmit').click(function(){
        $form = $('#form');
		$inputs = $form.find('input, select, button, textarea');
		disableButtons();
		ajaxSubmit($inputs.serialize());
	});
});
");
				}
			}
		}
	
		public override void Post()
		{
			this.EnsureCurrentUserNotRestricted();

			// Every field, including Name, is parsed as sent; an empty name is not rejected here.
			FormData data = HttpFramework.Serialization.Parse<FormData>(this.Request.Form);

			// A fresh key is made for each request, so posting twice creates two separate
			// businesses.
			Guid businessKey = Guid.NewGuid();

			// The business record itself goes under Guid.Empty, while every object seeded below
			// goes under businessKey, tying it to this business.
			this.Objects.Put(Guid.Empty, new Manager.Model.Business{ Key = businessKey, Name = data.Name });

			// Create Subaccounts
			this.Objects.Put(businessKey, new CapitalSubaccount { Key = Guid.NewGuid(), Name = Strings.Drawings });
			this.Objects.Put(businessKey, new CapitalSubaccount { Key = Guid.NewGuid(), Name = Strings.FundsContributed });
			this.Objects.Put(businessKey, new CapitalSubaccount { Key = Guid.NewGuid(), Name = Strings.ShareOfProfit });

			// Create Income Statement Types
			Guid grossProfitTotalKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementTotal { Key = Guid.NewGuid(), Name = "Gross Profit (Loss)", Position = 1 });
			// The Position values 1 to 3 set the order of the running totals, and the keys
			// returned by Put are what the groups below refer to.
			Guid operatingProfitTotalKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementTotal { Key = Guid.NewGuid(), Name = "Operating Profit (Loss)", Position = 2 });
			Guid netProfitTotalKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementTotal { Key = Guid.NewGuid(), Name = "Net Profit (Loss)", Position = 3 });
			
			// Create Income Statement Groups
			Guid revenueKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementGroup { Key = Guid.NewGuid(), Name = "Revenue", Position = 1, MultiStepIncomeStatementTotal = grossProfitTotalKey });
			// The key for Direct Expenses is not kept, because none of the default accounts below
			// is placed in this group.
			this.Objects.Put(businessKey, new MultiStepIncomeStatementGroup { Key = Guid.NewGuid(), Name = "Direct Expenses", Position = 2, MultiStepIncomeStatementTotal = grossProfitTotalKey });
			Guid operatingExpensesKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementGroup { Key = Guid.NewGuid(), Name = "Operating Expenses", Position = 3, MultiStepIncomeStatementTotal = operatingProfitTotalKey });
			Guid otherIncomeKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementGroup { Key = Guid.NewGuid(), Name = "Other Income", Position = 4, MultiStepIncomeStatementTotal = netProfitTotalKey });
			Guid otherExpensesKey = this.Objects.Put(businessKey, new MultiStepIncomeStatementGroup { Key = Guid.NewGuid(), Name = "Other Expenses", Position = 5, MultiStepIncomeStatementTotal = netProfitTotalKey });

			// Create Chart of Accounts
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Accounting_fees, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Advertising_and_promotion, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Bank_charges, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Computer_equipment, MultiStepIncomeStatementGroup = operatingExpensesKey });
			// Donations is the only default expense account placed in Other Expenses; every other
			// expense account goes to Operating Expenses.
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Donations, MultiStepIncomeStatementGroup = otherExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Electricity, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Entertainment, MultiStepIncomeStatementGroup = operatingExpensesKey });
			// Only the two Revenue accounts, Interest_received and Sales, set StartingBalanceType
			// to Credit; the expense accounts leave it unset.
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Revenue, Name = Strings.Interest_received, StartingBalanceType = Manager.Model.Enums.StartingBalanceType.Credit, MultiStepIncomeStatementGroup = otherIncomeKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Legal_fees, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Motor_vehicle_expenses, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Printing_and_stationery, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Rent, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Repairs_and_maintenance, MultiStepIncomeStatementGroup = operatingExpensesKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Revenue, Name = Strings.Sales, StartingBalanceType = Manager.Model.Enums.StartingBalanceType.Credit, MultiStepIncomeStatementGroup = revenueKey });
			this.Objects.Put(businessKey, new GeneralLedgerAccount { Key = Guid.NewGuid(), Category = ChartOfAccountsCategory.Expense, Name = Strings.Telephone, MultiStepIncomeStatementGroup = operatingExpensesKey });

			// Create Balance Sheet Types
			this.Objects.Put(businessKey, new ClassifiedBalanceSheetAssetGroup { Key = Guid.NewGuid(), Name = "Current Assets", Position = 1 });
			// These groups link to nothing else, and their Position values restart at 1 for each
			// kind, so assets and liabilities are ordered separately.
			this.Objects.Put(businessKey, new ClassifiedBalanceSheetAssetGroup { Key = Guid.NewGuid(), Name = "Non-current Assets", Position = 2 });
			this.Objects.Put(businessKey, new ClassifiedBalanceSheetLiabilityGroup { Key = Guid.NewGuid(), Name = "Current Liabilities", Position = 1 });
			this.Objects.Put(businessKey, new ClassifiedBalanceSheetLiabilityGroup { Key = Guid.NewGuid(), Name = "Non-current Liabilities", Position = 2 });

			// The body is just the key as text, which the page script reads as the FileID for its
			// redirect.
			this.Write(businessKey.ToString());
			// A 200 status is what makes jQuery call the success handler rather than the error
			// handler.
			this.Response.StatusCode = 200;
		}
	}
}
