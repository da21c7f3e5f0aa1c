/*
 * Supplies one table for the partial Translations class: twenty pairs, each mapping an
 * identifier-style key such as "Balance_sheet" to display text in Armenian script.
 */
using System;

namespace Manager.Globalization {
	public static partial class Translations {
		/// <summary>
		/// Keys sit in Item1 and texts in Item2; the keys appear in alphabetical order and none
		/// repeats.
		/// </summary>
		public static System.Tuple<string, string>[] hy {
			get {
				// Each read of the property builds a fresh array, so a caller that sorts or
				// overwrites entries changes only its own copy, and later reads still see the full
				// table.
				return new System.Tuple<string, string>[]{new System.Tuple<string, string>("Assets", "Ակտիվներ"), new System.Tuple<string, string>("Balance_sheet", "Հաշվեկշիռ"), new System.Tuple<string, string>("Billing_address", "Վճարման հասցե"), new System.Tuple<string, string>("Create", "Ստեղծել"), new System.Tuple<string, string>("Date", "Ամսաթիվ"), new System.Tuple<string, string>("Delete", "Ջնջել"), new System.Tuple<string, string>("Description", "Նկարագրություն"), new System.Tuple<string, string>("Draft", "Նախագիծ"), new System.Tuple<string, string>("Edit", "Խմբագրել"), new System.Tuple<string, string>("Expenses", "Ծախսեր"), new System.Tuple<string, string>("Income", "Եկամուտ"), new System.Tuple<string, string>("Liabilities", "Պարտավորություններ"), new System.Tuple<string, string>("Login", "Մուտք"), new System.Tuple<string, string>("Notes", "Նշումներ"), new System.Tuple<string, string>("Password", "Գաղտնաբառ"), new System.Tuple<string, string>("Profit_and_loss_statement", "Եկամուտների հայտարարությունը"), new System.Tuple<string, string>("SalesInvoice", "Ապրանքագիր"), new System.Tuple<string, string>("Settings", "Կառավարում"), new System.Tuple<string, string>("Signature", "Ստորագրություն"), new System.Tuple<string, string>("Website", "Կայք")};
			}
		}
	}
}
