using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Invoice;

using ALBELOR.ContextComponents.Shop.BC.Order;

/// <summary>Asks for an invoice of a recorded order.</summary>
public record RequestInvoice(AggregateID<Order> OrderID) : ICommand;

internal static class InvoiceRequestHandling
{
    /// <summary>Marks the order's entry in the OrderProjection (registered after OrderHandling, which resets it).</summary>
    internal static void Register(Bus bus)
        => bus.Register<RequestInvoice>(c =>
        {
            var orders = OrderProjection.Instance.Entries;
            orders[c.OrderID] = orders.Known(c.OrderID) with { InvoiceRequested = true };
        });
}
