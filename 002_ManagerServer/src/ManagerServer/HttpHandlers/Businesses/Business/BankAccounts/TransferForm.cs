namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using HttpFramework;
	using Manager.Globalization;
	using Manager.Model;
	using Manager.Model.Enums;
	using Manager.Query;

	sealed class TransferForm : Form<Transfer>
	{
		public Guid? CreditAccount;

		public DateTime? Date;

		public bool? Cleared;
		protected override string Text { get { return Strings.TransferMoney; } }

		protected override void PreGet(Transfer o)
		{
			if (!Key.HasValue)
			{
				o.Date = Date ?? Manager.DateTimeWithTimeZone.Today;
				o.CreditAccount = CreditAccount;
				o.CreditClearStatus = BankClearStatus.Cleared;

				if ((Cleared ?? true) == false)
					o.CreditClearStatus = BankClearStatus.Uncleared;
			}
		}

		protected override DateTime? GetTransactionDate(Transfer o)
		{
			return o.Date;
		}

		protected override void InnerGet()
		{
			using (Div(style: "float: right"))
			{
				using (Div(classes: "form-group"))
				{
					using (Label()) Write(Strings.Reference);

					using (Div(classes: "input-group"))
					{
						using (Span(classes: "input-group-addon")) Write("#");

						InputText(classes: "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, data_bind: "value: Reference");
					}
				}
			}

			using (Div(classes: "form-group"))
			{
				using (Label()) Write(Strings.Date);

				using (Div(classes: "controls")) InputDate("Date");
			}

			using (Div(classes: "form-group"))
			{
				using (Label()) Write(Strings.Description);

				InputText(classes: "form-control input-sm", style: "width: 400px", data_bind: "value: Description");
			}

			Guid? baseCurrency = BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
			var currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

			using (Table())
			{
				using (Tr())
				{
					using (Td())
					{
						using (Div(classes: "form-group"))
						{
							using (Label()) Write(Strings.TransferFrom);

							using (Div(classes: "controls"))
							{
								if (CreditAccount.HasValue) InputText(classes: "form-control input-sm", style: "width: 300px", readOnly: true, data_bind: "value: CreditAccount().text");
								else
									using (Select(style: "width: 300px", data_bind: "select2data: CreditAccount", TupleArray: new[] { new Tuple<string, string>("placeholder", Strings.Suspense) }))
									{
										Option(value: null);

										var banks = Objects.Get(FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name).ToArray();

										if (banks.Any())
											using (OptGroup(label: Strings.Cash_at_bank))
												foreach (var bank in banks)
												{
													var tuples = new List<Tuple<string, string>>();
													tuples.Add(new Tuple<string, string>("type", "bank"));
													if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[bank.Currency ?? baseCurrency.Value]));

													Option(value: bank.Key.ToString(), TupleArray: tuples.ToArray(), content: bank.Name);
												}

										var cashAccounts = Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name).ToArray();

										if (cashAccounts.Any())
											using (OptGroup(label: Strings.Cash_on_hand))
												foreach (var cashAccount in cashAccounts)
												{
													var tuples = new List<Tuple<string, string>>();
													tuples.Add(new Tuple<string, string>("type", "cash"));
													if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[cashAccount.Currency ?? baseCurrency.Value]));

													Option(value: cashAccount.Key.ToString(), TupleArray: tuples.ToArray(), content: cashAccount.Name);
												}
									}
							}
						}
					}

					using (Td())
					{
						using (Div(classes: "form-group"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Amount);

							InputText(classes: "form-control input-sm", style: "width: 100px; text-align: right", data_bind: "value: CreditAmount, valueUpdate:'afterkeydown', visible: CreditAccount() == null || CreditAccount().currency == null");

							using (Div(data_bind: "visible: CreditAccount() != null && CreditAccount().currency != null"))
								using (Table())
									using (Tr())
										using (Td(style: "padding: 0px"))
											using (Div(classes: "input-group", style: "margin-bottom: 0px"))
											{
												InputText(classes: "form-control input-sm", style: "width: 100px; text-align: right", data_bind: "value: CreditAmount, valueUpdate:'afterkeydown'");

												using (Span(classes: "input-group-addon input-sm", data_bind: "text: (CreditAccount() != null ? CreditAccount().currency : null)")) { }
											}
						}
					}

					using (Td())
					{
						using (Div(classes: "form-group", data_bind: "visible: CreditAccount() != null && CreditAccount().type == 'bank'"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Status);

							using (Div(classes: "controls"))
							{
								if (Cleared.HasValue) InputText(classes: "form-control input-sm", style: "width: 100px", value: Cleared.Value ? Strings.Cleared : Strings.Uncleared, readOnly: true);
								else
									using (Select(data_bind: "select2value: CreditClearStatus"))
									{
										Option(value: BankClearStatus.Uncleared.ToString(), content: Strings.Uncleared);
										Option(value: BankClearStatus.Cleared.ToString(), content: Strings.Cleared);
									}
							}
						}
					}

					if (!Cleared.HasValue)
					{
						using (Td())
						{
							using (Div(classes: "form-group", data_bind: "visible: CreditAccount() != null && CreditAccount().type == 'bank' && CreditClearStatus() == '" + BankClearStatus.Cleared.ToString() + "'"))
							{
								using (Label()) Write("&nbsp;");

								using (Div(classes: "controls")) InputDate("CreditClearDate", placeholder: Strings.Date);
							}
						}
					}
				}
			}

			using (Table())
			{
				using (Tr())
				{
					using (Td())
					{
						using (Div(classes: "form-group"))
						{
							using (Label()) Write(Strings.TransferTo);

							using (Div(classes: "controls"))
								using (Select(style: "width: 300px", data_bind: "select2data: DebitAccount", TupleArray: new[] { new Tuple<string, string>("placeholder", Strings.Suspense) }))
								{
									Option(value: null);

									var banks = Objects.Get(FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name).ToArray();

									if (banks.Any())
										using (OptGroup(label: Strings.Cash_at_bank))
											foreach (var bank in banks)
											{
												var tuples = new List<Tuple<string, string>>();
												tuples.Add(new Tuple<string, string>("type", "bank"));
												if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[bank.Currency ?? baseCurrency.Value]));

												Option(value: bank.Key.ToString(), TupleArray: tuples.ToArray(), content: bank.Name);
											}

									var cashAccounts = Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name).ToArray();

									if (cashAccounts.Any())
										using (OptGroup(label: Strings.Cash_on_hand))
											foreach (var cashAccount in cashAccounts)
											{
												var tuples = new List<Tuple<string, string>>();
												tuples.Add(new Tuple<string, string>("type", "cash"));
												if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[cashAccount.Currency ?? baseCurrency.Value]));

												Option(value: cashAccount.Key.ToString(), TupleArray: tuples.ToArray(), content: cashAccount.Name);
											}
								}
						}
					}

					using (Td())
					{
						using (Div(classes: "form-group", data_bind: "visible: DebitAccount() != null && CreditAccount() != null && DebitAccount().currency != CreditAccount().currency"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Amount);

							using (Table())
								using (Tr())
									using (Td(style: "padding: 0px"))
										using (Div(classes: "input-group", style: "margin-bottom: 0px"))
										{
											InputText(classes: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", data_bind: "value: DebitAmount");

											using (Span(classes: "input-group-addon input-sm", data_bind: "text: (DebitAccount() != null ? DebitAccount().currency : null)")) { }
										}
						}

						using (Div(classes: "form-group", data_bind: "visible: DebitAccount() != null && CreditAccount() != null && DebitAccount().currency == CreditAccount().currency"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Amount);

							InputText(classes: "form-control input-sm", style: "width: 100px; text-align: right", data_bind: "value: CreditAmount, valueUpdate:'afterkeydown', visible: CreditAccount() == null || CreditAccount().currency == null");

							using (Div(data_bind: "visible: CreditAccount() != null && CreditAccount().currency != null"))
								using (Table())
									using (Tr())
										using (Td(style: "padding: 0px"))
											using (Div(classes: "input-group", style: "margin-bottom: 0px"))
											{
												InputText(classes: "form-control input-sm", style: "width: 100px; text-align: right", data_bind: "value: CreditAmount, valueUpdate:'afterkeydown'");

												using (Span(classes: "input-group-addon input-sm", data_bind: "text: (CreditAccount() != null ? CreditAccount().currency : null)")) { }
											}
						}
					}

					using (Td())
					{
						using (Div(classes: "form-group", data_bind: "visible: DebitAccount() != null && DebitAccount().type == 'bank'"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Status);

							using (Div(classes: "controls"))
								using (Select(data_bind: "select2value: DebitClearStatus"))
								{
									Option(value: BankClearStatus.Uncleared.ToString(), content: Strings.Uncleared);
									Option(value: BankClearStatus.Cleared.ToString(), content: Strings.Cleared);
								}
						}
					}

					using (Td())
					{
						using (Div(classes: "form-group", data_bind: "visible: DebitAccount() != null && DebitAccount().type == 'bank' && DebitClearStatus() == '" + BankClearStatus.Cleared.ToString() + "'"))
						{
							using (Label()) Write("&nbsp;");

							using (Div(classes: "controls")) InputDate("DebitClearDate", placeholder: Strings.Date);
						}
					}
				}
			}
		}
	}
}
