namespace ManagerServer.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    // The number of a new document: one more than the greatest number among the references (their digits), 1 for
    // the first; the sales quote, sales order and delivery note forms take it.
    public static class References
    {
        public static string GetNextReference(IEnumerable<string> references)
        {
            long next = 1;
            foreach (var reference in references.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                long number;
                var digits = new string(reference.Where(char.IsDigit).ToArray());
                if (digits.Length > 0 && long.TryParse(digits, out number) && number >= next)
                    next = number + 1;
            }
            return next.ToString();
        }
    }
}
