/*
 * Wires the payment registration command to the bus. A new payment under an unused, non-default ID
 * is stored as committed, and an account payment is first charged to its account.
 */
using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.Payment.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Payment;

internal static class PaymentHandling
{
    internal static void Register(Bus bus)
    {
        Projection<PaymentProjection>.Reset();
        bus.Register<RegisterPayment>(c =>
        {
            var payments = PaymentProjection.Instance.Entries;
            // A default ID and an ID already stored are both refused, so a payment is never
            // overwritten.
            if (c.PaymentID == default || payments.ContainsKey(c.PaymentID))
                throw new InvalidOperationException($"Payment {c.PaymentID} cannot be registered.");
            // An account payment takes its amount from the account (this throws for an unknown account).
            if (c.PaymentInfo is AccountBalancePaymentInfo a)
                AccountProjection.Instance.Change(a.AccountID, new DebitInfo(BalanceType.payment, null, -a.Amount));
            // Reached only after the account change returned, so a throwing debit leaves no
            // payment stored; the time stamp is the local now.
            payments[c.PaymentID] = new(c.PaymentID, c.PaymentInfo, PaymentState.Committed, DateTimeOffset.Now);
        });
    }
}
