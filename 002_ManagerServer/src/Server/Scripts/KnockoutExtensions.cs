/*
 * Turns the public instance fields of a .NET object into a Knockout.js view model script and
 * writes that script to the HTTP response. WriteKnockoutViewModelWithData first builds lookup
 * tables from the file's objects: display text per key, currency code per key, and an account kind
 * for bank and cash accounts. It then emits the constructor from ToKnockoutViewModel, creates an
 * instance, and appends the value-setting statements from LoadObjectValues, which resolves every
 * Guid field through those tables. Both generators read fields from the shared GetFields cache,
 * and array fields recurse into their element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using Manager.Globalization;
using Manager.Model;
using Manager.Model.Attributes;
using Manager.Model.Enums;

namespace ManagerServer.Extensions
{
	public static class KnockoutJs
	{
		/// <summary>
		/// Holds one field array per type for the life of the process, shared by every request.
		/// </summary>
		static Dictionary<Type, FieldInfo[] > cache = new Dictionary<Type,FieldInfo[]>();

		private static FieldInfo[] GetFields(Type t)
		{
			lock (cache)
			{
				// The lock makes the check and the add one step for concurrent requests. Both
				// generators then walk the same cached array, so the setters line up with the
				// observables.
				if (!cache.ContainsKey(t)) cache.Add(t, t.GetFields(BindingFlags.Instance | BindingFlags.Public).ToArray());
				return cache[t];
			}
		}

		public static void WriteKnockoutViewModelWithData(this HttpHandler httpHandler, object o)
		{
			// Without a file ID, the object and base-currency lookups run against Guid.Empty.
			Guid file = httpHandler.FileID ?? Guid.Empty;

			Dictionary<Guid, string> currencies = new Dictionary<Guid, string>();
			
			// When this is null, accounts and invoices get no currency entry, and only master
			// currencies carry a code.
			Guid? baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(httpHandler.Objects, file);

			// Maps a master currency key to its code. Every account currency, and the base
			// currency, must be a key here, or the indexer throws KeyNotFoundException.
			Dictionary<Guid, string> mapping = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);
			Dictionary<Guid, string> dict = new Dictionary<Guid, string>();
			Dictionary<Guid, string> types = new Dictionary<Guid, string>();

			Manager.Model.Object[] objects = httpHandler.Objects.Get(file);

			foreach (GeneralLedgerAccount account in objects.OfType<GeneralLedgerAccount>())
			{
				dict.Add(account.Key, account.Name);
				// An account with no currency of its own takes the base currency's code. Keys must
				// be unique across all object kinds, because Dictionary.Add throws on a duplicate.
				if (baseCurrency != null) currencies.Add(account.Key, mapping[account.Currency ?? baseCurrency.Value]);
			}
			foreach (BankAccount account in objects.OfType<BankAccount>())
			{
				dict.Add(account.Key, account.Name);
				types.Add(account.Key, "bank");
				if (baseCurrency != null) currencies.Add(account.Key, mapping[account.Currency ?? baseCurrency.Value]);
			}
			foreach (CashAccount account in objects.OfType<CashAccount>())
			{
				dict.Add(account.Key, account.Name);
				types.Add(account.Key, "cash");
				if (baseCurrency != null) currencies.Add(account.Key, mapping[account.Currency ?? baseCurrency.Value]);
			}
			foreach (Customer account in objects.OfType<Customer>())
			{
				dict.Add(account.Key, account.Name);
				if (baseCurrency != null) currencies.Add(account.Key, mapping[account.Currency ?? baseCurrency.Value]);
			}
			foreach (Supplier account in objects.OfType<Supplier>())
			{
				dict.Add(account.Key, account.Name);
				if (baseCurrency != null) currencies.Add(account.Key, mapping[account.Currency ?? baseCurrency.Value]);
			}
			foreach (Employee account in objects.OfType<Employee>())
			{
				dict.Add(account.Key, account.Name);
				if (baseCurrency != null) currencies.Add(account.Key, mapping[account.Currency ?? baseCurrency.Value]);
			}
			foreach (SalesInvoice account in objects.OfType<SalesInvoice>())
			{
				// Invoices are added after customers and suppliers so the counterparty name is
				// already in dict. For example, Reference 42 to a customer named Customer A gives
				// the SalesInvoice text followed by " #42 (Customer A)".
				dict.Add(account.Key, Strings.SalesInvoice + " #" + account.Reference + (account.To != null && dict.ContainsKey(account.To.Value) ? (" (" + dict[account.To.Value] + ")") : ""));
				if (baseCurrency != null)
				{
					// An invoice inherits its counterparty's currency code and falls back to the
					// base currency's code when the counterparty has none.
					if (account.To != null && currencies.ContainsKey(account.To.Value)) currencies.Add(account.Key, currencies[account.To.Value]);
					else currencies.Add(account.Key, mapping[baseCurrency.Value]);
				}
			}
			foreach (PurchaseInvoice account in objects.OfType<PurchaseInvoice>())
			{
				dict.Add(account.Key, Strings.PurchaseInvoice + " #" + account.Reference + (account.From != null && dict.ContainsKey(account.From.Value) ? (" (" + dict[account.From.Value] + ")") : ""));
				if (baseCurrency != null)
				{
					if (account.From != null &&currencies.ContainsKey(account.From.Value)) currencies.Add(account.Key, currencies[account.From.Value]);
					else currencies.Add(account.Key, mapping[baseCurrency.Value]);
				}
			}
			foreach (var currency in Manager.Model.Master.Currencies.Values)
			{
				dict.Add(currency.Key, currency.Code + " - " + currency.Name);
				// Currency keys get "CODE - Name" as text and their code as currency, whether or
				// not a base currency exists.
				currencies.Add(currency.Key, currency.Code);
			}
			foreach (SalesInvoiceItem account in objects.OfType<SalesInvoiceItem>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (PurchaseInvoiceItem account in objects.OfType<PurchaseInvoiceItem>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (InventoryItem account in objects.OfType<InventoryItem>())
			{
				// Concatenating a null or empty Code leaves a leading space, which Trim removes.
				dict.Add(account.Key, (account.Code + " " + account.Name).Trim());
			}
			foreach (InventoryKit account in objects.OfType<InventoryKit>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (FixedAsset account in objects.OfType<FixedAsset>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (IntangibleAsset account in objects.OfType<IntangibleAsset>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (CapitalSubaccount account in objects.OfType<CapitalSubaccount>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (CapitalAccount account in objects.OfType<CapitalAccount>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (ExpenseClaimsPayer account in objects.OfType<ExpenseClaimsPayer>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (TrackingCode account in objects.OfType<TrackingCode>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (SalesInvoicePrintTemplate account in objects.OfType<SalesInvoicePrintTemplate>())
			{
				dict.Add(account.Key, account.Name);
			}
			foreach (ViewTemplate account in objects.OfType<ViewTemplate>())
			{
				dict.Add(account.Key, account.Name);
			}
			
			string js = o.GetType().ToKnockoutViewModel();

			// While this flag is true, the subscription handlers return early, so loading stored
			// values does not trigger them. Re-declaring it false afterwards lets later user edits
			// fire them.
			js += "var viewModelInit = true;";

			// The name matches the constructor that ToKnockoutViewModel emitted just above.
			js += "var viewModel = new " + o.GetType().Name + "ViewModel();";

			js += LoadObjectValues(o, "viewModel", dict, currencies, types);

			js += "var viewModelInit = false;";

			httpHandler.Response.Write(js);
		}

		/// <summary>
		/// Emits one setter call per supported field, with prefix as the JS path to the target view
		/// model. Field types not handled below emit nothing, so their observables stay undefined.
		/// </summary>
		static string LoadObjectValues(this object o, string prefix, Dictionary<Guid, string> dict, Dictionary<Guid, string> currencies, Dictionary<Guid, string> types)
		{
			Type t = o.GetType();
			string js = "";

			foreach (FieldInfo m in GetFields(t))
			{
				if (m.FieldType == typeof(string))
				{
					// A null string is written as "" rather than leaving the observable undefined.
					string s = m.GetValue(o) as string ?? "";
					js += prefix + "." + m.Name + "(" + s.EncodeJsString() + ");";
				}
				else if (m.FieldType == typeof(Guid) || m.FieldType == typeof(Guid?))
				{
					// A boxed non-nullable Guid unboxes to Guid? without loss. Only a null
					// nullable Guid is skipped, so Guid.Empty is still written.
					Guid? value = (Guid?)m.GetValue(o);
					if (value != null)
					{
						string code = value.Value.ToString();
						// Keys missing from dict are shown with the "#####" text.
						string text = dict.ContainsKey(value.Value) ? dict[value.Value] : "#####";
						string currency = currencies.ContainsKey(value.Value) ? currencies[value.Value] : null;
						string type = types.ContainsKey(value.Value) ? types[value.Value] : null;

						if (dict.ContainsKey(value.Value) && currencies.ContainsKey(value.Value))
						{
							js += prefix + "." + m.Name + "({ id: \"" + value.Value.ToString() + "\", text: " + dict[value.Value].EncodeJsString() + ", currency: " + currencies[value.Value].EncodeJsString() + " });";
						}
						else if (dict.ContainsKey(value.Value))
						{
							js += prefix + "." + m.Name + "({ id: \"" + value.Value.ToString() + "\", text: " + dict[value.Value].EncodeJsString() + "});";
						}
						else
						{
							js += prefix + "." + m.Name + "({ id: \"" + value.Value.ToString() + "\", text: \"#####\"});";
						}

						// This call runs last, so its object is the value the observable ends up
						// holding. Currency and type are added only when not blank, for example a
						// bank account gives { id: "...", text: "Main", currency: "USD", type:
						// "bank" }.
						js += prefix + "." + m.Name + "({ id: \"" + code + "\", text: " + text.EncodeJsString();
						if (!string.IsNullOrWhiteSpace(currency)) js += ", currency: " + currency.EncodeJsString();
						if (!string.IsNullOrWhiteSpace(type)) js += ", type: " + type.EncodeJsString();

						js += "});";
					}
				}
				else if (m.FieldType == typeof(DateTime) || m.FieldType == typeof(DateTime?))
				{
					// The date is split into the Year, Month and Day observables built by
					// ToKnockoutViewModel. The time of day is dropped.
					DateTime? value = m.GetValue(o) as DateTime?;
					if (value != null)
					{
						js += prefix + "." + m.Name + ".Year(" + value.Value.Year.ToString() + ");";
						js += prefix + "." + m.Name + ".Month(" + value.Value.Month.ToString() + ");";
						js += prefix + "." + m.Name + ".Day(" + value.Value.Day.ToString() + ");";
					}
				}
				else if (m.FieldType == typeof(Int32) || m.FieldType == typeof(Int32?))
				{
					Int32? value = m.GetValue(o) as Int32?;
					if (value != null)
					{
						// Numbers are passed as quoted strings, so 42 becomes viewModel.Qty("42").
						js += prefix + "." + m.Name + "(\"" + value.ToString() + "\");";
					}
				}
				else if (m.FieldType == typeof(Int64) || m.FieldType == typeof(Int64?))
				{
					Int64? value = m.GetValue(o) as Int64?;
					if (value != null)
					{
						js += prefix + "." + m.Name + "(\"" + value.ToString() + "\");";
					}
				}
				else if (m.FieldType == typeof(decimal) || m.FieldType == typeof(decimal?))
				{
					decimal? value = m.GetValue(o) as decimal?;
					if (value != null)
					{
						// The decimal is formatted by ToNumberString and then quoted like the
						// integers.
						string varableToSet = value.Value.ToNumberString();
						js += prefix + "." + m.Name + "(\"" + varableToSet + "\");";
					}
				}
				else if (m.FieldType == typeof(bool) || m.FieldType == typeof(bool?))
				{
					bool? value = m.GetValue(o) as bool?;
					if (value != null)
					{
						js += prefix + "." + m.Name + "(" + (value.Value ? "true" : "false") + ");";
					}
				}
				else if (m.FieldType.IsEnum || m.FieldType.IsNullableEnum())
				{
					// Writes the enum member's ToString text. A null nullable enum becomes "".
					string value = (m.GetValue(o) ?? "").ToString();
					js += prefix + "." + m.Name + "(\"" + value + "\");";
				}
				else if (m.FieldType.IsArray)
				{
					Array value = m.GetValue(o) as Array;

					if (value != null)
					{
						Type type = m.FieldType.GetElementType();

						for (int i = 0; i < value.Length; i++)
						{
							// Pushes a blank element view model first, so that index i exists
							// before its values are loaded. A null element keeps the blank one.
							js += prefix + ".Add" + m.Name + "();";

							object a = value.GetValue(i);
							
							if (a != null)
							{
								// Recurses with an indexed path. For example, prefix "viewModel",
								// field Lines and i = 0 give "viewModel.Lines()[0]".
								js += LoadObjectValues(a, prefix + "." + m.Name + "()[" + i + "]", dict, currencies, types);
							}
						}
					}
				}
			}
			return js;
		}

		/// <summary>
		/// Builds a JS constructor named after the type plus "ViewModel". Each field becomes an
		/// observable, and array fields also declare their element's constructor inside this one.
		/// </summary>
		public static string ToKnockoutViewModel(this Type t)
		{
			string js = "function " + t.Name + "ViewModel() {";
			js += " var self = this;";
			foreach (FieldInfo m in GetFields(t))
			{
				if (m.FieldType == typeof(DateTime) || m.FieldType == typeof(DateTime?))
				{
					// A date is a plain object of three observables rather than one observable,
					// and LoadObjectValues sets each part separately.
					js += " self." + m.Name + " = {};";
					js += " self." + m.Name + ".Day = ko.observable();";
					js += " self." + m.Name + ".Month = ko.observable();";
					js += " self." + m.Name + ".Year = ko.observable();";
				}
				else if (m.FieldType.IsArray)
				{
					js += " self." + m.Name + " = ko.observableArray();";

					Type subType = m.FieldType.GetElementType();
					// The element constructor is declared inside this constructor's body, so the
					// Add functions below reach it through scope.
					js += " " + subType.ToKnockoutViewModel();

					// The Add, Add5, Add10 and Add20 functions push 1, 5, 10 or 20 blank rows.
					// Remove deletes the row it is given.
					js += " self.Add" + m.Name + " = function() { self." + m.Name + ".push(new " + subType.Name + "ViewModel()); };";
					js += " self.Add5" + m.Name + " = function() { for (var i = 0; i < 5; i++) self." + m.Name + ".push(new " + subType.Name + "ViewModel()); };";
					js += " self.Add10" + m.Name + " = function() { for (var i = 0; i < 10; i++) self." + m.Name + ".push(new " + subType.Name + "ViewModel()); };";
					js += " self.Add20" + m.Name + " = function() { for (var i = 0; i < 20; i++) self." + m.Name + ".push(new " + subType.Name + "ViewModel()); };";
					js += " self.Remove" + m.Name + " = function(line) { self." + m.Name + ".remove(line); };";
				}
				else
				{
					js += " self." + m.Name + " = ko.observable();";
				}
			}

			// Subscribe to events
			foreach (var o in t.GetCustomAttributes(true).Where(x => x is SubscriptionAttribute).Select(x => (SubscriptionAttribute)x))
			{
				// Target names an observable declared above, and Function is raw JS inlined as the
				// handler body with data as its argument. It runs only after loading and only for
				// non-null values.
				js += " self." + o.Target + ".subscribe(function(data) ";
				js += "{ if (viewModelInit || data == null) return; ";
				js += o.Function;
				js += " });";
			}

			// Computed observables are defined after all fields, so they can read any field.
			// Ordering by Index lets a later computed read an earlier one, since Knockout
			// evaluates a computed as soon as it is created.
			foreach (var o in t.GetCustomAttributes(true).Where(x => x is ComputedObservableAttribute).Select(x => (ComputedObservableAttribute)x).OrderBy(x => x.Index))
			{
				js += " self." + o.Name + " = ko.computed(function() { " + o.Function + " });";
			}

			js += " }";
			return js;
		}
	}
}
