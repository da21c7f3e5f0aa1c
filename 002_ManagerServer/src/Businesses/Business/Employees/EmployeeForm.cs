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
			using (Div(classes: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Name);
				}

				InputText(classes: "form-control input-sm", style: "width: 300px", data_bind: "value: Name");
			}

			using (Div(classes: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Address);
				}

				Textarea(classes: "form-control input-sm", style: "width: 300px; height: 100px", data_bind: "value: Address");
			}

			using (Div(classes: "form-group"))
			{
				using (Label())
				{
					Write(Strings.EmailAddress);
				}

				InputText(classes: "form-control input-sm", style: "width: 300px", data_bind: "value: Email");
			}

			using (Div(classes: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Telephone);
				}

				InputText(classes: "form-control input-sm", style: "width: 200px", data_bind: "value: Telephone");
			}

			using (Div(classes: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Mobile_number);
				}

				InputText(classes: "form-control input-sm", style: "width: 200px", data_bind: "value: Mobile");
			}

			InBuiltCurrency currency = BaseCurrencyExtensions.GetBaseCurrency(this);

			if (currency != null)
			{
				using (Div(classes: "form-group"))
				{
					using (Label())
					{
						Write(Strings.Currency);
					}

					using (Div(classes: "controls"))
					using (Select(style: "width: 300px", data_bind: "select2data: Currency", tuples: new Tuple<string, string>("placeholder", $"{currency.Code} - {currency.Name}")))
					{
						Option();

						foreach (InBuiltCurrency item in Manager.Model.Master.Currencies.Values)
						{
							if (item.Key == currency.Key)
								continue;

							Option(value: item.Key.ToString(), text: $"{item.Code} - {item.Name}", tuples: new Tuple<string, string>("currency", item.Code));
						}
					}
				}
			}

			using (Div(classes: "form-group"))
			{
				using (Label())
				{
					Write(Strings.Additional_information);
				}

				Textarea(auto_focus: true, classes: "form-control input-sm", style: "width: 500px; height: 100px", data_bind: "value: Notes");
			}

			DateTime? startingBalanceAsAt = StartDate.GetStartDate(Objects!, FileID.Value);

			// Starting Balance
			using (Div(classes: "form-group"))
			{
				using (Label(classes: "checkbox", style: "margin-bottom: 5px"))
				{
					InputCheckbox(style: "margin-top: 3px", data_bind: "checked: HasStartingBalance");

					if (startingBalanceAsAt == null)
					{
						Write(Strings.StartingBalance);
					}
					else
					{
						Write(string.Format(Strings.StartingBalanceAsAt, startingBalanceAsAt.Value.ToLocalShortDisplayString()));
					}
				}

				using (Div(data_bind: "visible: HasStartingBalance"))
				{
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
								InputText(placeholder: startingBalanceAsAt.Value.ToLocalShortDisplayString(), enabled: false, classes: "form-control input-sm", style: "width: 100px; margin-bottom: 0px; text-align: center");
							}

							using (Td())
							using (Select(style: null, data_bind: "select2value: StartingBalanceType"))
							{
								Option(value: StartingBalanceType.PaidInAdvance.ToString(), text: Strings.PaidInAdvance);
								Option(value: StartingBalanceType.AmountToPay.ToString(), text: Strings.AmountToPay);
							}

							using (Td())
							using (Div(classes: "input-group", style: "margin-bottom: 0px"))
							{
								InputText(classes: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", data_bind: "value: StartingBalance");

								if (currency != null)
								{
									using (Span(classes: "input-group-addon input-sm", style: null, data_bind: $"text: (Currency() != null ? Currency().currency : '{currency.Code}')"))
									{
									}
								}
							}
						}
					}
				}
			}

			if (Key != null)
			{
				using (Div(classes: "form-group"))
				using (Div(classes: "checkbox"))
				using (Label())
				{
					InputCheckbox(value: "true", data_bind: "checked: Inactive");
					Write(Strings.Inactive);
				}
			}
		}
	}
}
