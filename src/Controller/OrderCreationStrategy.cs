using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.Order.Command;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

/// <summary>
/// IMPORTANT:
/// -   The current shopping cart has been defined by the Customer.
/// -   When this customer is of type "Anonymous", a placeholder customer has already been created
/// -   At this stage, no order yet exists for this shopping cart. This means that this order/shopping cart
///     might also be invalid. Checks within the order creation process "SubmitOrder" are required.
/// -   The goal is to make the shopping cart a valid order;
///        initially, the status of the order is "Submitted". Later it will be one of "Payable", "Backordered", etc
/// - SUMMARY
///   -   Current shopping cart: the Care Manager
///   -   New Order: SubmitOrder
///   
/// </summary>
internal abstract class OrderCreationStrategy
{
    protected AggregateID<Order>? _OrderID;

    public abstract AggregateID<OrderItem>[] PayableOrderItems { get; }

    /// <summary>
    /// Throws until an ID is set: the constructor sets it for an existing order, and
    /// GetOrderCommand sets it when creating one.
    /// </summary>
    public AggregateID<Order> OrderID => _OrderID ?? throw new Exception("OrderID is not yet set. Did you forget to create the order first?");

    /// <summary>
    /// Returns null when the order already exists and no command needs sending.
    /// </summary>
    public virtual SubmitOrder? GetOrderCommand() => null;
}

/// <summary>
/// The basket already has an assigned <see cref="Order"/>. There is no need to recreate "Order"
/// </summary>
internal class OrderAlreadyCreatedStrategy : OrderCreationStrategy
{
    private readonly Func<IEnumerable<AggregateID<OrderItem>>>? GetPayableOrderItems;

    public OrderAlreadyCreatedStrategy(AggregateID<Order> orderID, Func<IEnumerable<AggregateID<OrderItem>>>? getPayableOrderItems = null)
    {
        _OrderID = orderID;
        GetPayableOrderItems = getPayableOrderItems;
    }

    /// <summary>
    /// The delegate runs on every read, so each read builds a new array; it is null when no
    /// delegate was given.
    /// </summary>
    public override AggregateID<OrderItem>[] PayableOrderItems => GetPayableOrderItems?.Invoke().ToArray();
}

internal class CreatingOrderStrategy : OrderCreationStrategy
{
    private readonly Func<SubmitOrder> _GetOrderCommand;
    private AggregateID<OrderItem>[]? _PayableOrderItems;

    public CreatingOrderStrategy(Func<SubmitOrder> getOrderCommand) => _GetOrderCommand = getOrderCommand;

    public override SubmitOrder GetOrderCommand()
    {
        var order = _GetOrderCommand();
        _OrderID = order.ID;
        // Each call runs the factory again and replaces both the order ID and the payable items
        // with those of the new command, so callers should call this once per checkout.
        _PayableOrderItems = order.OrderItems.Select(i => i.OrderItemID).ToArray();
        return order;
    }

    /// <summary>
    /// Stays null until GetOrderCommand has run.
    /// </summary>
    public override AggregateID<OrderItem>[] PayableOrderItems => _PayableOrderItems;
}
