using ALBELOR.ContextComponents.Shop.BC.Account.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Account;

internal static class AccountHandling
{
    internal static void Register(Bus bus)
    {
        Projection<AccountProjection>.Reset();
        bus.Register<OpenAccount>(c =>
        {
            var accounts = AccountProjection.Instance.Entries;
            if (c.AccountID == default || accounts.ContainsKey(c.AccountID))
                throw new InvalidOperationException($"Account {c.AccountID} cannot be opened.");
            accounts[c.AccountID] = new(c.AccountID, c.Owner);
        });
    }
}
