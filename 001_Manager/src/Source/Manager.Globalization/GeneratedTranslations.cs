/*
 * Holds a fixed table that pairs each key, such as Balance_sheet, with its display text, exposed
 * through one static property of a partial class.
 */
namespace Manager.Globalization {
	public static partial class Translations {
		/// <summary>
		/// Each read builds a new array, so a caller that changes the returned array does not
		/// affect later reads; Item1 is the key and Item2 the text.
		/// </summary>
		public static System.Tuple<string, string>[] mt {
			get {
				// The keys are in alphabetical order, and some values keep HTML character
				// references such as &#x27; for an apostrophe, so escaping them again would show
				// the reference literally.
				return new System.Tuple<string, string>[] {
					new System.Tuple<string, string>("Assets", "Assi"),
					new System.Tuple<string, string>("Balance_sheet", "Karta tal-Bilanċ"),
					new System.Tuple<string, string>("Billing_address", "Indirizz ta &#x27;kontijiet"),
					new System.Tuple<string, string>("Create", "Oħloq"),
					new System.Tuple<string, string>("Date", "Data"),
					new System.Tuple<string, string>("Delete", "Ħassar"),
					new System.Tuple<string, string>("Description", "Deskrizzjoni"),
					new System.Tuple<string, string>("Draft", "Abbozz ta &#x27;"),
					new System.Tuple<string, string>("Edit", "Edit"),
					new System.Tuple<string, string>("Expenses", "Spejjeż"),
					new System.Tuple<string, string>("Income", "Dħul"),
					new System.Tuple<string, string>("Liabilities", "Passiv"),
					new System.Tuple<string, string>("Login", "Login"),
					new System.Tuple<string, string>("Notes", "Noti"),
					new System.Tuple<string, string>("Password", "Password"),
					new System.Tuple<string, string>("Profit_and_loss_statement", "Dikjarazzjoni tad-dħul"),
					new System.Tuple<string, string>("SalesInvoice", "Fattura"),
					new System.Tuple<string, string>("Settings", "Settings"),
					new System.Tuple<string, string>("Signature", "Firma"),
					new System.Tuple<string, string>("Website", "Website")
				};
			}
		}
	}
}
