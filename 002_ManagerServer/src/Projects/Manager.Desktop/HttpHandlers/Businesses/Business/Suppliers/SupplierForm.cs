using System;
using Manager.Extensions;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Model.Master;
using Manager.Query;
using HttpFramework.Html;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Suppliers
{
	internal sealed class SupplierForm : Form<Supplier>
	{
		protected override string Text { get { return Strings.Supplier; } }

		protected override void PreGet(Supplier o)
		{
			// Fix false data

			if (o.StartingBalance < 0.0M)
			{
				o.StartingBalance = 0.0M;
				o.StartingBalanceType = StartingBalanceType.BalanceDue;
			}
		}

		protected override void InnerGet()
		{
			using (Div(@class: "pull-right"))
			{
				using (Div(@class: "form-group"))
				{
					using (Label()) { Write(Strings.Code); }
					InputText(@class: "form-control input-sm", inputStyle: "width: 100px", placeholder: Strings.Optional, data_bind: "value: Code");
				}

				using (Div(@class: "form-group"))
				{
					using (Label()) { Write(Strings.CreditLimit); }
					InputText(@class: "form-control input-sm", inputStyle: "width: 100px", placeholder: Strings.Optional, data_bind: "value: CreditLimit");
				}
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Name); }
				InputText(@class: "form-control input-sm", inputStyle: "width: 300px", data_bind: "value: Name");
			}

			// Currencies

			var baseCurrency = this.GetBaseCurrency();

			if (baseCurrency != null)
			{
				using (Div(@class: "form-group"))
				{
					using (Label()) { Write(Strings.Currency); }
					using (Div(@class: "controls"))
					using (Select(inputStyle: "width: 300px", data_bind: "select2data: Currency", data: new[] { new Tuple<string, string>("placeholder", "{0} - {1}".FormatWith(baseCurrency.Code, baseCurrency.Name)) }))
					{
						Option();

						foreach (var currency in Currencies.Values)
						{
							if (currency.Key != baseCurrency.Key)
							{
								Option(value: currency.Key.ToString(), text: currency.Code + " - " + currency.Name, data: new[]
								{
									new Tuple<string, string>("currency", currency.Code)
								});
							}
						}
					}
				}
			}

			// Address

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Address); }
				Textarea(class_: "form-control input-sm", style: "width: 300px; height: 100px", data_bind: "value: Address");
			}

			// E-mail address

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.EmailAddress); }
				InputText(@class: "form-control input-sm", inputStyle: "width: 300px", data_bind: "value: Email");
			}

			// Telephones

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Telephone); }
				InputText(@class: "form-control input-sm", inputStyle: "width: 200px", data_bind: "value: Telephone");
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Fax); }
				InputText(@class: "form-control input-sm", inputStyle: "width: 200px", data_bind: "value: Fax");
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Mobile_number); }
				InputText(@class: "form-control input-sm", inputStyle: "width: 200px", data_bind: "value: Mobile");
			}

			// Notes

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Additional_information); }
				Textarea(class_: "form-control input-sm", style: "width: 500px; height: 100px", data_bind: "value: Notes", placeholderAsRequired: true);
			}

			// Starting Balance

			var startDate = StartDate.GetStartDate(this.Objects, this.FileID.Value);

			using (Div(@class: "form-group"))
			{
				using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
				{
					InputCheckbox(inputStyle: "margin-top: 3px", data_bind: "checked: HasStartingBalance");

					if (startDate == null)
					{
						Write(Strings.StartingBalance);
					}
					else
					{
						Write(Strings.StartingBalanceAsAt.FormatWith(startDate.Value.ToLocalShortDisplayString()));
					}
				}

				using (Div(data_bind: "visible: HasStartingBalance"))
				{
					if (startDate == null)
					{
						using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
						{
							Write(Strings.StartingBalanceNoStartDate);
						}
					}
					else
					{
						using (Table())
						using (Tr())
						{
							using (Td())
							using (Select(data_bind: "select2value: StartingBalanceType"))
							{
								StartingBalanceType type;

								type = StartingBalanceType.AvailableCredit;
								Option(value: type.ToString(), text: Strings.AvailableCredit);

								type = StartingBalanceType.BalanceDue;
								Option(value: type.ToString(), text: Strings.Balance_due);
							}

							using (Td(data_bind: "visible: StartingBalanceType() == '{0}'".FormatWith(StartingBalanceType.AvailableCredit)))
							{
								if (baseCurrency == null)
								{
									InputText(@class: "form-control input-sm", inputStyle: "width: 100px; text-align: right", placeholder: "0", data_bind: "value: StartingBalance");
								}
								else
								{
									using (Div(@class: "input-group", style: "margin-bottom: 0px"))
									{
										InputText(@class: "form-control input-sm", inputStyle: "width: 100px; text-align: right", placeholder: "0", data_bind: "value: StartingBalance");

										if (baseCurrency != null)
										{
											using (Span(@class: "input-group-addon input-sm", data_bind: "text: (Currency() != null ? Currency().currency : '{0}')".FormatWith(baseCurrency.Code)))
											{
											}
										}
									}
								}
							}
						}

						using (Div(data_bind: "visible: StartingBalanceType() == '{0}'".FormatWith(StartingBalanceType.BalanceDue)))
						using (Div(style: "margin-top: 10px; padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px; max-width: 400px"))
						{
							Write(Strings.StartingBalanceSupplierDescription);
						}
					}
				}
			}

			// Inactive

			if (this.Key != null)
			{
				using (Div(@class: "form-group"))
				using (Div(@class: "checkbox"))
				using (Label())
				{
					InputCheckbox(data_bind: "checked: Inactive", value: "true");
					Write("Inactive");
				}
			}
		}
	}
}
