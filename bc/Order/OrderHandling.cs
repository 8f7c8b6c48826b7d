/*
 * Resets the OrderProjection and handles SubmitOrder by storing the order, then posting each
 * account withdrawal item to its account's balance.
 */
using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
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
            var withdrawals = c.OrderItems.OfType<AccountWithdrawalOrderItem>().ToArray();
            foreach (var w in withdrawals) // an unknown account throws before anything changes
                AccountProjection.Instance.Entries.Known(w.AccountID);
            // AddNew throws on a default or duplicate order ID, still before any balance changes.
            OrderProjection.Instance.Entries.AddNew(c.ID, new(c.ID, c.OrderInfo, c.OrderItems));
            // The sign picks the record: -20 becomes a payOut debit, while 20 or 0 becomes a
            // deposit credit. Amount is added to the balance unchanged.
            foreach (var w in withdrawals)
                AccountProjection.Instance.Change(w.AccountID, w.Amount < 0
                    ? new DebitInfo(BalanceType.payOut, w.Comment, w.Amount)
                    : new CreditInfo(BalanceType.deposit, w.Comment, w.Amount));
        });
    }
}
