/*
 * Resets the account projection, then registers the handler that opens an account as an entry
 * keyed by its ID with its owner and no changes yet.
 */
using ALBELOR.ContextComponents.Shop.BC.Account.Command;
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Account;

internal static class AccountHandling
{
    internal static void Register(Bus bus)
    {
        Projection<AccountProjection>.Reset();
        // AddNew throws on a default or already used ID, so each account ID opens once.
        bus.Register<OpenAccount>(c => AccountProjection.Instance.Entries.AddNew(c.AccountID, new(c.AccountID, c.Owner)));
    }
}
