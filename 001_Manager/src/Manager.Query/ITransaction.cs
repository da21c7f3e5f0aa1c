/*
 * Anything that yields its general ledger transactions from a shared context.
 */
namespace Manager.Query
{
    public interface ITransaction
    {
        Transaction[] GetTransactions(GeneralLedgerContext.Context context);
    }
}
