using System.Collections;
using ALBELOR.ES;
using ALBELOR.MUI;
using ALBELOR.MUI.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.Order;

using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;

/// <summary>Aggregate marker of an order.</summary>
public class Order
{
}

public abstract record OrderItem(AggregateID<OrderItem> OrderItemID);

/// <summary>An order item that has a price.</summary>
public interface IValueOrderItem
{
    IValueInfo ValueInfo { get; }
}

/// <summary>
/// Changes an account's balance by Amount when the order is submitted: positive puts money in,
/// negative (a pay-out) takes it out. Its value is the amount, without tax.
/// </summary>
public record AccountWithdrawalOrderItem(AggregateID<OrderItem> OrderItemID, LocalizableString? Title, string? Comment, AggregateID<Account> AccountID, decimal Amount)
    : OrderItem(OrderItemID), IValueOrderItem
{
    public IValueInfo ValueInfo => new ValueInfo(new PriceInfo(Amount, Amount));
}

public record ContactInfo(string? FirstName, string? LastName, string? Email, string? PhoneNumber, Languages Language)
{
    /// <summary>A contact known only by name, e-mail, phone and language.</summary>
    public static ContactInfo FromLimitedInfo(string? firstName, string? lastName, string? email, string? phoneNumber, Languages language)
        => new(firstName, lastName, email, phoneNumber, language);
}

/// <summary>What a host adds to an order beyond its contact.</summary>
public interface IExtraOrderInfo
{
}

public record OrderInfo(ContactInfo Contact, IExtraOrderInfo? ExtraInfo);

/// <summary>Makes the codes of vouchers sold with an order (no voucher items exist yet).</summary>
public class VoucherCodeProvider
{
}

public class OrderProjection : Projection<OrderProjection>, IEnumerable<OrderProjection.OrderEntry>
{
    public record OrderEntry(AggregateID<Order> OrderID, OrderInfo Order, OrderItem[] Items, bool InvoiceRequested = false);

    internal readonly Dictionary<AggregateID<Order>, OrderEntry> Entries = new();

    /// <summary>An unknown or default ID gives null.</summary>
    public OrderEntry? this[AggregateID<Order> id] => Entries.GetValueOrDefault(id);

    public IEnumerator<OrderEntry> GetEnumerator() => Entries.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
