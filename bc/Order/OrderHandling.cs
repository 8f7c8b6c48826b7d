using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.Order.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Order;

internal static class OrderHandling
{
    internal static void Register(Bus bus)
    {
        Projection<OrderProjection>.Reset();
        bus.Register<SubmitOrder>(c =>
        {
            var orders = OrderProjection.Instance.Entries;
            if (c.ID == default || orders.ContainsKey(c.ID))
                throw new InvalidOperationException($"Order {c.ID} cannot be submitted.");
            var withdrawals = c.OrderItems.OfType<AccountWithdrawalOrderItem>().ToArray();
            if (withdrawals.FirstOrDefault(w => AccountProjection.Instance[w.AccountID] == null) is { } unknown)
                throw new InvalidOperationException($"Unknown account {unknown.AccountID}.");
            orders[c.ID] = new(c.ID, c.OrderInfo, c.OrderItems);
            foreach (var w in withdrawals)
                AccountProjection.Instance.Change(w.AccountID, w.Amount < 0
                    ? new DebitInfo(BalanceType.payOut, w.Comment, w.Amount)
                    : new CreditInfo(BalanceType.deposit, w.Comment, w.Amount));
        });
    }
}
