namespace ManagerServer.Extensions
{
    using System.Threading;

    public static class DecimalExtensions
    {
        public static string ToNumberString(this decimal value)
        {
            return value.ToString("#,##0.##########", Thread.CurrentThread.CurrentCulture);
        }
    }
}
