/*
 * Renders the employee edit form as inputs bound through data-bind attributes to Name, Address,
 * Email, Telephone, Mobile and Notes. Some sections depend on file settings. The currency picker
 * appears only when a base currency exists. The starting balance section shows inputs only once a
 * start date is set, and a hint otherwise. The Inactive checkbox appears only for an employee that
 * already has a Key, so new employees never see it.
 */
using Manager.Model;
using System;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model.Enums;
using static Manager.Model.Master.Currencies;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.Employees
{
	internal sealed class EmployeeForm : Form<Employee>
	{
		protected override string Text => Strings.Employee;

		protected override void InnerGet()
		{
			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Name);
				}

				InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
			}

			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Address);
				}

				Textarea(@class: "form-control input-sm", style: "width: 300px; height: 100px", dataBindValue: "value: Address");
			}

			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.EmailAddress);
				}

				InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Email");
			}

			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Telephone);
				}

				InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Telephone");
			}

			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Mobile_number);
				}

				InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Mobile");
			}

			// A null base currency hides both the currency picker and the currency addon next to
			// the starting balance.
			InBuiltCurrency currency = BaseCurrencyExtensions.GetBaseCurrency(this);

			if (currency != null)
			{
				using (Div(@class: "form-group"))
				{
					using (Label())
					{
						Write(Strings.Currency);
					}

					using (Div(@class: "controls"))
					using (Select(style: "width: 300px", dataBindValue: "select2data: Currency", attributes: new Tuple<string, string>("placeholder", $"{currency.Code} - {currency.Name}")))
					{
						// The blank first option lets Currency stay empty; the placeholder shows
						// the base currency, so an empty choice stands for the base currency.
						Option();

						foreach (InBuiltCurrency item in Manager.Model.Master.Currencies.Values)
						{
							// The base currency is skipped because the blank option already
							// represents it.
							if (item.Key == currency.Key)
								continue;

							// The extra currency attribute carries the code, which the
							// starting-balance addon reads back as Currency().currency.
							Option(value: item.Key.ToString(), name: $"{item.Code} - {item.Name}", attributes: new Tuple<string, string>("currency", item.Code));
						}
					}
				}
			}

			using (Div(@class: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Additional_information);
				}

				Textarea(autofocus: true, @class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Notes");
			}

			// A null result means no start date is set for the file, and it decides both the
			// checkbox label and what the section below shows.
			DateTime? startingBalanceAsAt = Manager.Query.StartDate.GetStartDate(Objects!, FileID.Value);

			// Starting Balance
			using (Div(@class: "form-group"))
			{
				using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
				{
					InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");

					if (startingBalanceAsAt == null)
					{
						Write(Strings.StartingBalance);
					}
					else
					{
						// With a start date, the label reads as a starting balance as at that
						// date, formatted with ToLocalShortDisplayString.
						Write(string.Format(Strings.StartingBalanceAsAt, startingBalanceAsAt.Value.ToLocalShortDisplayString()));
					}
				}

				using (Div(dataBindValue: "visible: HasStartingBalance"))
				{
					// Without a start date only a hint is rendered, so no StartingBalance field
					// exists to fill in.
					if (startingBalanceAsAt == null)
					{
						using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
						{
							Write($"You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");
						}
					}
					else
					{
						using (Table())
						using (Tr())
						{
							using (Td())
							{
								// This disabled input only displays the as-at date through its
								// placeholder and binds to nothing.
								InputText(placeholder: startingBalanceAsAt.Value.ToLocalShortDisplayString(), disabled: true, @class: "form-control input-sm", style: "width: 100px; margin-bottom: 0px; text-align: center");
							}

							using (Td())
							using (Select(style: null, dataBindValue: "select2value: StartingBalanceType"))
							{
								// Debit is offered as paid in advance and Credit as amount to pay,
								// matching the two balance columns of the employee list.
								Option(value: StartingBalanceType.Debit.ToString(), name: Strings.PaidInAdvance);
								Option(value: StartingBalanceType.Credit.ToString(), name: Strings.AmountToPay);
							}

							using (Td())
							using (Div(@class: "input-group", style: "margin-bottom: 0px"))
							{
								InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");

								if (currency != null)
								{
									// The addon shows the code of the chosen currency, falling
									// back to the base currency code when Currency() is null.
									using (Span(@class: "input-group-addon input-sm", style: null, dataBindValue: $"text: (Currency() != null ? Currency().currency : '{currency.Code}')"))
									{
									}
								}
							}
						}
					}
				}
			}

			// A new employee has a null Key, so only existing employees can be marked inactive.
			if (Key != null)
			{
				using (Div(@class: "form-group"))
				using (Div(@class: "checkbox"))
				using (Label())
				{
					InputCheckbox(value: "true", dataBindValue: "checked: Inactive");
					Write(Strings.Inactive);
				}
			}
		}
	}
}
