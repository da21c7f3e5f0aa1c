/*
 * Renders the edit form for a supplier as HTML, with each input tied by a binding expression to a
 * property of a client-side model (Code, Name, Currency, StartingBalance and so on). PreGet
 * adjusts the supplier before InnerGet writes the markup. The base currency and the file's start
 * date are looked up during rendering and decide which currency and starting-balance controls
 * appear. Both Inactive and the starting-balance controls change with the state of the record.
 */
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

		/// <summary>
		/// A negative starting balance is not kept as entered: for example, -50 becomes 0 with type
		/// Credit. The form therefore never shows a negative amount.
		/// </summary>
		protected override void PreGet(Supplier o)
		{
			// Fix false data

			if (o.StartingBalance < 0.0M)
			{
				o.StartingBalance = 0.0M;
				o.StartingBalanceType = StartingBalanceType.Credit;
			}
		}

		protected override void InnerGet()
		{
			// Code and credit limit are written first, inside a right-floated block, so they sit
			// beside the fields that follow.
			using (Div(@class: "pull-right"))
			{
				using (Div(@class: "form-group"))
				{
					using (Label()) { Write(Strings.Code); }
					InputText(@class: "form-control input-sm", style: "width: 100px", placeholder: Strings.Optional, dataBindValue: "value: Code");
				}

				using (Div(@class: "form-group"))
				{
					using (Label()) { Write(Strings.CreditLimit); }
					InputText(@class: "form-control input-sm", style: "width: 100px", placeholder: Strings.Optional, dataBindValue: "value: CreditLimit");
				}
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Name); }
				InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
			}

			// Currencies

			var baseCurrency = this.GetBaseCurrency();

			// Without a base currency the currency selector is left out. The starting-balance
			// input below then has no currency label.
			if (baseCurrency != null)
			{
				using (Div(@class: "form-group"))
				{
					using (Label()) { Write(Strings.Currency); }
					using (Div(@class: "controls"))
					using (Select(style: "width: 300px", dataBindValue: "select2data: Currency", attributes: new[] { new Tuple<string, string>("placeholder", "{0} - {1}".FormatWith(baseCurrency.Code, baseCurrency.Name)) }))
					{
						// The empty first option leaves the select on its placeholder, which names
						// the base currency, so no choice means the base currency.
						Option();

						foreach (var currency in Manager.Model.Master.Currencies.Values)
						{
							// The base currency is left out of the list because the empty option
							// already stands for it. Each option carries its code in a currency
							// attribute, which the amount label reads.
							if (currency.Key != baseCurrency.Key)
							{
								Option(value: currency.Key.ToString(), name: currency.Code + " - " + currency.Name, attributes: new[]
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
				Textarea(@class: "form-control input-sm", style: "width: 300px; height: 100px", dataBindValue: "value: Address");
			}

			// E-mail address

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.EmailAddress); }
				InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Email");
			}

			// Telephones

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Telephone); }
				InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Telephone");
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Fax); }
				InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Fax");
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Mobile_number); }
				InputText(@class: "form-control input-sm", style: "width: 200px", dataBindValue: "value: Mobile");
			}

			// Notes

			using (Div(@class: "form-group"))
			{
				using (Label()) { Write(Strings.Additional_information); }
				Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Notes");
			}

			// Starting Balance

			var startDate = Manager.Query.StartDate.GetStartDate(this.Objects, this.FileID.Value);

			using (Div(@class: "form-group"))
			{
				using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
				{
					InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");

					// The start date comes from the file behind FileID, which must have a value.
					// With no start date the label has no date and the body below shows a notice
					// instead of inputs.
					if (startDate == null)
					{
						Write(Strings.StartingBalance);
					}
					else
					{
						Write(Strings.StartingBalanceAsAt.FormatWith(startDate.Value.ToLocalShortDisplayString()));
					}
				}

				// Everything in this block is shown only while the starting-balance checkbox is
				// ticked.
				using (Div(dataBindValue: "visible: HasStartingBalance"))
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
							using (Select(dataBindValue: "select2value: StartingBalanceType"))
							{
								// Option values are the enum names. Debit is labelled as available
								// credit and Credit as balance due.
								StartingBalanceType type;

								type = StartingBalanceType.Debit;
								Option(value: type.ToString(), name: Strings.AvailableCredit);

								type = StartingBalanceType.Credit;
								Option(value: type.ToString(), name: Strings.Balance_due);
							}

							// The amount input appears only for Debit. For Credit, the description
							// block further down is shown instead.
							using (Td(dataBindValue: "visible: StartingBalanceType() == '{0}'".FormatWith(StartingBalanceType.Debit)))
							{
								if (baseCurrency == null)
								{
									InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");
								}
								else
								{
									// The addon shows the code of the selected currency, or the
									// base currency code when none is selected.
									using (Div(@class: "input-group", style: "margin-bottom: 0px"))
									{
										InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");

										if (baseCurrency != null)
										{
											using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (Currency() != null ? Currency().currency : '{0}')".FormatWith(baseCurrency.Code)))
											{
											}
										}
									}
								}
							}
						}

						// Shown only when Credit is chosen, explaining what that choice means for
						// a supplier.
						using (Div(dataBindValue: "visible: StartingBalanceType() == '{0}'".FormatWith(StartingBalanceType.Credit)))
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
				// Key is null for a supplier that has not been saved yet, so only existing
				// suppliers get the Inactive checkbox.
				using (Div(@class: "form-group"))
				using (Div(@class: "checkbox"))
				using (Label())
				{
					InputCheckbox(dataBindValue: "checked: Inactive", value: "true");
					Write("Inactive");
				}
			}
		}
	}
}
