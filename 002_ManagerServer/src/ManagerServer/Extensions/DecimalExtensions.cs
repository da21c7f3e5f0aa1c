namespace ManagerServer.Extensions
{
    using System;
    using System.Linq;
    using System.Threading;
    using Manager.Model.Master;

    public static class DecimalExtensions
    {
        public static string ToNumberString(this decimal value)
        {
            return value.ToString("#,##0.##########", Thread.CurrentThread.CurrentCulture);
        }

        // an amount with the decimal places and the code of its currency (none for the base currency)
        public static string ToCurrencyString(this decimal value, Guid? currency, bool bold = false)
        {
            var inBuilt = Currencies.Values.SingleOrDefault(x => x.Key == currency);
            var text = value.ToString("N" + Currencies.GetDecimalDigits(currency), Thread.CurrentThread.CurrentCulture);
            if (inBuilt != null)
                text = inBuilt.Code + " " + text;
            return bold ? "<b>" + text + "</b>" : text;
        }

        // a running balance as a positive amount marked Dr (debit) or Cr (credit)
        public static string ToCurrencyStringAsDrCr(this decimal value, Guid? currency)
        {
            return Math.Abs(value).ToCurrencyString(currency) + (value < 0 ? " Cr" : " Dr");
        }

        public static string ToCurrencyString(this decimal? value, Guid? currency)
        {
            return value == null ? string.Empty : value.Value.ToCurrencyString(currency);
        }
    }
}
