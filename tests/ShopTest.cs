using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ES;
using ALBELOR.UI.React;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shop.Tests;

/// <summary>
/// Each test starts the shop anew, as a host does at its start, so the projections start empty.
/// </summary>
public abstract class ShopTest
{
    protected ShopTest() => ShopContext.Start();

    /// <summary>The first node with this text (and kind), failing the test when there is none.</summary>
    protected static VNode Get(VNode root, string text, string? kind = null)
        => root.Find(text, kind) ?? throw new Xunit.Sdk.XunitException($"no {kind ?? "node"} '{text}' in:\n{root}");
}

/// <summary>The host's order item: a quantity of a product at the price the host worked out.</summary>
public record ProductOrderItem(AggregateID<OrderItem> OrderItemID, AggregateID<Product> ProductID, decimal Quantity, IValueInfo ValueInfo)
    : OrderItem(OrderItemID), IValueOrderItem;
