/*
 * Formatting helpers for whole numbers that follow the current thread's culture: plain, negative
 * in parentheses, Dr/Cr suffixed, and spelled out in English words. GuidShortString turns a Guid
 * into a 22-character URL-friendly Base64 text and back, which the session cookie uses for the
 * user key.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Manager.Globalization;

namespace ManagerServer.Extensions
{
	internal static class IntExtensions
	{
		internal static string ToLocalString(this int value)
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			// "N0" adds group separators and no decimals, so 1234567 becomes "1,234,567" under
			// en-US.
			return value.ToString("N0", culture);
		}

		internal static string ToLocalString(this int? value)
		{
			if (!value.HasValue)
				return null;

			return value.Value.ToLocalString();
		}

		internal static string ToNumberStringWithParentheses(this int value)
		{
			if (value < 0)
				return "(" + (value * -1).ToLocalString() + ")";

			return value.ToLocalString();
		}

		internal static string ToNumberStringAsDrCr(this int value)
		{
			if (value > 0)
				return string.Format(Strings.XXX_Dr, value.ToLocalString());

			else if (value < 0)
				return string.Format(Strings.XXX_Cr, (value * -1).ToLocalString());				

			return value.ToLocalString();
		}

		/// <summary>
		/// Each group is spelled out recursively and "and" goes before the last two digits, so 1234
		/// gives "One Thousand Two Hundred and Thirty-Four".
		/// </summary>
		public static string NumberToWords(this int value)
		{
			if (value == 0)
				return "Zero";

			if (value < 0)
				return "Minus " + NumberToWords(Math.Abs(value));

			string words = "";

			if ((value / 1000000) > 0)
			{
				words += NumberToWords(value / 1000000) + " Million ";
				value %= 1000000;
			}

			if ((value / 1000) > 0)
			{
				words += NumberToWords(value / 1000) + " Thousand ";
				value %= 1000;
			}

			if ((value / 100) > 0)
			{
				words += NumberToWords(value / 100) + " Hundred ";
				value %= 100;
			}

			if (value > 0)
			{
				if (words != "")
					words += "and ";

				var unitsMap = new[] { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
				var tensMap = new[] { "Zero", "Ten", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

				if (value < 20)
					words += unitsMap[value];
				else
				{
					words += tensMap[value / 10];
					if ((value % 10) > 0)
						words += "-" + unitsMap[value % 10];
				}
			}

			return words;
		}
	}

	public static class GuidShortString
	{
		public static string ToShortString(this Guid guid)
		{
			// 16 Guid bytes encode to 24 Base64 characters whose last two are "==" padding, so 22
			// characters are kept and '/' and '+' are swapped for URL-friendly characters.
			return Convert.ToBase64String(guid.ToByteArray()).Substring(0, 22).Replace("/", "_").Replace("+", "-");
		}

		public static Guid FromShortString(this string s)
		{
			// Reverses ToShortString by restoring '/' and '+' and adding back the "==" padding, so
			// it expects exactly the 22-character form.
			return new Guid(Convert.FromBase64String(s.Replace("_", "/").Replace("-", "+") + "=="));
		}
	}
}
