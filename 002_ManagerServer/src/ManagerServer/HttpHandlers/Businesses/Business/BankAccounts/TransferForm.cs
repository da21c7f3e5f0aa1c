/*
 * Renders the form for moving money between two bank or cash accounts, and fills in defaults for a
 * new transfer before drawing it. PreGet runs first and, only when Key has no value, sets the
 * date, source account and source clear status from the optional CreditAccount, Date and Cleared
 * fields. InnerGet then writes a reference box, date and description, followed by a "from" row and
 * a "to" row. Each row has an account picker, an amount and, for bank accounts, a clear status and
 * clear date. The dataBindValue strings show or hide these controls in the browser, based on the
 * chosen accounts' type and currency attributes.
 */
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
		/// <summary>
		/// When set, a new transfer starts from this account, and the "from" picker becomes a
		/// read-only box bound to the chosen account's text.
		/// </summary>
		public Guid? CreditAccount;

		/// <summary>
		/// Default date for a new transfer; when null, PreGet uses
		/// Manager.DateTimeWithTimeZone.Today.
		/// </summary>
		public DateTime? Date;

		/// <summary>
		/// Null or true starts a new transfer's source side as Cleared, and false as Uncleared. Any
		/// value also makes the source status read-only and drops the source clear-date cell.
		/// </summary>
		public bool? Cleared;
		protected override string Text { get { return Strings.TransferMoney; } }

		protected override void PreGet(Transfer o)
		{
			// An existing transfer (Key set) keeps its stored date, account and status untouched.
			if (!Key.HasValue)
			{
				o.Date = Date ?? Manager.DateTimeWithTimeZone.Today;
				o.CreditAccount = CreditAccount;
				o.CreditClearStatus = BankClearStatus.Cleared;

				// Example: Cleared null gives null ?? true = true, so the status stays Cleared;
				// only an explicit false switches it to Uncleared.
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
				using (Div(@class: "form-group"))
				{
					using (Label()) Write(Strings.Reference);

					using (Div(@class: "input-group"))
					{
						using (Span(@class: "input-group-addon")) Write("#");

						InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: Reference");
					}
				}
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) Write(Strings.Date);

				using (Div(@class: "controls")) InputDate("Date");
			}

			using (Div(@class: "form-group"))
			{
				using (Label()) Write(Strings.Description);

				InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: Description");
			}

			// When no base currency is found, no option gets a currency attribute, so the bindings
			// see currency as null and show the plain amount box.
			Guid? baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
			// Maps each master currency key to its code for the options' currency attributes; an
			// account currency key absent here would make the dictionary indexer throw.
			var currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

			using (Table())
			{
				using (Tr())
				{
					using (Td())
					{
						using (Div(@class: "form-group"))
						{
							using (Label()) Write(Strings.TransferFrom);

							using (Div(@class: "controls"))
							{
								if (CreditAccount.HasValue) InputText(@class: "form-control input-sm", style: "width: 300px", readOnly: true, dataBindValue: "value: CreditAccount().text");
								else
									using (Select(style: "width: 300px", dataBindValue: "select2data: CreditAccount", attributes: new[] { new Tuple<string, string>("placeholder", Strings.Suspense) }))
									{
										// The empty option leaves nothing selected, so select2
										// shows the Suspense placeholder.
										Option(value: null);

										var banks = Objects.Get(FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name).ToArray();

										if (banks.Any())
											using (OptGroup(label: Strings.Cash_at_bank))
												foreach (var bank in banks)
												{
													var tuples = new List<Tuple<string, string>>();
													tuples.Add(new Tuple<string, string>("type", "bank"));
													// An account with no currency of its own is labelled
													// with the base currency. Example: Currency null and
													// base currency set gives the base currency's code.
													if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[bank.Currency ?? baseCurrency.Value]));

													Option(value: bank.Key.ToString(), attributes: tuples.ToArray(), name: bank.Name);
												}

										var cashAccounts = Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name).ToArray();

										if (cashAccounts.Any())
											using (OptGroup(label: Strings.Cash_on_hand))
												foreach (var cashAccount in cashAccounts)
												{
													var tuples = new List<Tuple<string, string>>();
													tuples.Add(new Tuple<string, string>("type", "cash"));
													if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[cashAccount.Currency ?? baseCurrency.Value]));

													Option(value: cashAccount.Key.ToString(), attributes: tuples.ToArray(), name: cashAccount.Name);
												}
									}
							}
						}
					}

					using (Td())
					{
						using (Div(@class: "form-group"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Amount);

							// The plain box is shown while no account is chosen or the chosen
							// account has no currency attribute; otherwise the box below, with a
							// currency suffix, takes its place.
							InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: CreditAmount, valueUpdate:'afterkeydown', visible: CreditAccount() == null || CreditAccount().currency == null");

							using (Div(dataBindValue: "visible: CreditAccount() != null && CreditAccount().currency != null"))
								using (Table())
									using (Tr())
										using (Td(style: "padding: 0px"))
											using (Div(@class: "input-group", style: "margin-bottom: 0px"))
											{
												InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: CreditAmount, valueUpdate:'afterkeydown'");

												// The empty span is filled on the client by the text
												// binding with the source account's currency code.
												using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (CreditAccount() != null ? CreditAccount().currency : null)")) { }
											}
						}
					}

					using (Td())
					{
						// Status applies only to options tagged type "bank", so cash accounts hide
						// it.
						using (Div(@class: "form-group", dataBindValue: "visible: CreditAccount() != null && CreditAccount().type == 'bank'"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Status);

							using (Div(@class: "controls"))
							{
								// A supplied Cleared value is shown as fixed text rather than a
								// choice, matching the status PreGet set.
								if (Cleared.HasValue) InputText(@class: "form-control input-sm", style: "width: 100px", value: Cleared.Value ? Strings.Cleared : Strings.Uncleared, readOnly: true);
								else
									using (Select(dataBindValue: "select2value: CreditClearStatus"))
									{
										Option(value: BankClearStatus.Uncleared.ToString(), name: Strings.Uncleared);
										Option(value: BankClearStatus.Cleared.ToString(), name: Strings.Cleared);
									}
							}
						}
					}

					if (!Cleared.HasValue)
					{
						using (Td())
						{
							// The comparison uses the enum name, the same string given as the
							// option values above, so the date appears only while Cleared is
							// selected.
							using (Div(@class: "form-group", dataBindValue: "visible: CreditAccount() != null && CreditAccount().type == 'bank' && CreditClearStatus() == '" + BankClearStatus.Cleared.ToString() + "'"))
							{
								using (Label()) Write("&nbsp;");

								using (Div(@class: "controls")) InputDate("CreditClearDate", placeholder: Strings.Date);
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
						using (Div(@class: "form-group"))
						{
							using (Label()) Write(Strings.TransferTo);

							using (Div(@class: "controls"))
								using (Select(style: "width: 300px", dataBindValue: "select2data: DebitAccount", attributes: new[] { new Tuple<string, string>("placeholder", Strings.Suspense) }))
								{
									Option(value: null);

									// The destination picker lists the same bank and cash
									// accounts, queried and ordered by name again.
									var banks = Objects.Get(FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name).ToArray();

									if (banks.Any())
										using (OptGroup(label: Strings.Cash_at_bank))
											foreach (var bank in banks)
											{
												var tuples = new List<Tuple<string, string>>();
												tuples.Add(new Tuple<string, string>("type", "bank"));
												if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[bank.Currency ?? baseCurrency.Value]));

												Option(value: bank.Key.ToString(), attributes: tuples.ToArray(), name: bank.Name);
											}

									var cashAccounts = Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name).ToArray();

									if (cashAccounts.Any())
										using (OptGroup(label: Strings.Cash_on_hand))
											foreach (var cashAccount in cashAccounts)
											{
												var tuples = new List<Tuple<string, string>>();
												tuples.Add(new Tuple<string, string>("type", "cash"));
												if (baseCurrency != null) tuples.Add(new Tuple<string, string>("currency", currencies[cashAccount.Currency ?? baseCurrency.Value]));

												Option(value: cashAccount.Key.ToString(), attributes: tuples.ToArray(), name: cashAccount.Name);
											}
								}
						}
					}

					using (Td())
					{
						// A separate DebitAmount is asked for only when both accounts are chosen
						// and their currency codes differ. For example, moving money between
						// accounts in two currencies needs both amounts.
						using (Div(@class: "form-group", dataBindValue: "visible: DebitAccount() != null && CreditAccount() != null && DebitAccount().currency != CreditAccount().currency"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Amount);

							using (Table())
								using (Tr())
									using (Td(style: "padding: 0px"))
										using (Div(@class: "input-group", style: "margin-bottom: 0px"))
										{
											InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: DebitAmount");

											using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (DebitAccount() != null ? DebitAccount().currency : null)")) { }
										}
						}

						// With equal currencies, the destination side shows CreditAmount again, so
						// one amount covers both sides. The inner visibility rules still depend on
						// the source account's currency.
						using (Div(@class: "form-group", dataBindValue: "visible: DebitAccount() != null && CreditAccount() != null && DebitAccount().currency == CreditAccount().currency"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Amount);

							InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: CreditAmount, valueUpdate:'afterkeydown', visible: CreditAccount() == null || CreditAccount().currency == null");

							using (Div(dataBindValue: "visible: CreditAccount() != null && CreditAccount().currency != null"))
								using (Table())
									using (Tr())
										using (Td(style: "padding: 0px"))
											using (Div(@class: "input-group", style: "margin-bottom: 0px"))
											{
												InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: CreditAmount, valueUpdate:'afterkeydown'");

												using (Span(@class: "input-group-addon input-sm", dataBindValue: "text: (CreditAccount() != null ? CreditAccount().currency : null)")) { }
											}
						}
					}

					using (Td())
					{
						// Unlike the source side, the destination status is always a selectable
						// list, with no read-only form driven by Cleared.
						using (Div(@class: "form-group", dataBindValue: "visible: DebitAccount() != null && DebitAccount().type == 'bank'"))
						{
							using (Div(style: "text-align: center")) using (Label()) Write(Strings.Status);

							using (Div(@class: "controls"))
								using (Select(dataBindValue: "select2value: DebitClearStatus"))
								{
									Option(value: BankClearStatus.Uncleared.ToString(), name: Strings.Uncleared);
									Option(value: BankClearStatus.Cleared.ToString(), name: Strings.Cleared);
								}
						}
					}

					using (Td())
					{
						// The destination clear date appears only for a bank destination whose
						// status is Cleared, matched by the enum name as on the source side.
						using (Div(@class: "form-group", dataBindValue: "visible: DebitAccount() != null && DebitAccount().type == 'bank' && DebitClearStatus() == '" + BankClearStatus.Cleared.ToString() + "'"))
						{
							using (Label()) Write("&nbsp;");

							using (Div(@class: "controls")) InputDate("DebitClearDate", placeholder: Strings.Date);
						}
					}
				}
			}
		}
	}
}
