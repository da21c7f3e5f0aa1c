/*
 * Renders the edit form for a bank rule as one sentence-like row: if the bank account matches (any
 * account when blank) and the description contains some text, then allocate to a general ledger
 * account, with an optional tax code. For a new rule, PreGet copies the public Description and
 * BankAccount fields into the object before rendering, so a caller can open the form prefilled.
 * The account dropdown lists every general ledger account of the current file. The tax code
 * dropdown appears only when the file has tax codes.
 */
using HttpFramework.Html;
using Manager.Globalization;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Special;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.BankRules
{
	sealed class BankRuleForm : Form<BankRule>
	{
		/// <summary>
		/// These are prefill values for a new rule only. PreGet ignores them when Key is set, so
		/// they never overwrite a saved rule.
		/// </summary>
		public String Description;
		/// <summary>
		/// This field's name is also passed to the autocomplete input through nameof, so renaming
		/// it changes that input as well.
		/// </summary>
		public Guid? BankAccount;

		protected override void PreGet(BankRule o)
		{
			if (!Key.HasValue)
			{
				o.BankAccount = BankAccount;
				o.Description = Description;
			}
		}

		protected override String Text
		{
			get { return Strings.Bank_rule; }
		}

		protected override void InnerGet()
		{
			using (this.Div(null, "form-group"))
			{
				using (this.Label())
					this.Write(Strings.Definition);
				using (this.Div(null, "controls"))
				{
					using (this.Table(null, null, "font-size: 12px"))
					{
						using (this.Tr())
						{
							using (this.Td(null, null, "padding-right: 5px"))
								this.Write("If bank account is");
							using (this.Td(null, null, "padding-right: 5px"))
								this.InputItemAutocomplete(nameof(BankAccount), null, null, new BankAccountAutocomplete { FileID = this.FileID }.ToUrl(), "any bank account");
							using (this.Td(null, null, "padding-right: 5px"))
								this.Write("and description contains");
							using (this.Td(null, null, "padding-right: 5px"))
								this.InputText(null, "form-control input-sm", null, "width: 200px", null, null, false, null, "value: Description", null, false, null);
							using (this.Td(null, null, "padding-right: 5px"))
								this.Write("then allocate to");

							using (this.Td())
							{
								using (var select = this.Select(null, null, "width: 300px", "select2data: GeneralLedgerAccount", null, null, false, Tuple.Create<String, string>("placeholder", Strings.Suspense)))
								{
									// The empty first option lets the select show its Suspense
									// placeholder when no account is chosen. This matches the
									// Suspense fallback shown in the rules table.
									this.Option(null, null, null, null, null, null);
									// Groups are ordered by the Category value itself, not by its
									// display text. Accounts within a group are ordered by
									// NameWithCode, and each option's value is the account Key.
									foreach (var group in Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>().ToArray().GroupBy(x => x.Category).OrderBy(x => x.Key))
										using (this.OptGroup(label: group.Key.ToDisplayString()))
											foreach (var account in group.OrderBy(x => x.NameWithCode))
												this.Option(null, null, null, account.Key.ToString(), null, account.NameWithCode);
								}
							}
							var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(this.Objects, FileID.Value);
							// With no tax codes, the whole tax cell is left out of the row. The
							// blank option pairs with the NoTax placeholder in the same way as the
							// account select.
							if (taxCodes.Any())
								using (this.Td(null, null, "padding-left: 5px"))
								using (var select = this.Select(null, null, null, "select2data: TaxCode", null, null, false, Tuple.Create<String, string>("placeholder", Strings.NoTax)))
								{
									this.Option();
									foreach (var taxCode in taxCodes)
										this.Option(null, null, null, taxCode.Key.ToString(), null, taxCode.Name);
								}
						}
					}
				}
			}
		}
	}
}
