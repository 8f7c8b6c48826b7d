using System.Collections;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC.Payment;

using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;

/// <summary>Aggregate marker of a payment.</summary>
public class Payment
{
}

public enum PaymentMethod { cash, manual, accountBalance }

public enum PaymentState { Committed, Cancelled }

/// <summary>Payment types handled by hand at the till; zero is no type.</summary>
public enum ManualPaymentHandlingType { zero, card, bankTransfer, voucher }

/// <summary>Payment types handled by a payment engine; zero is no type.</summary>
public enum EnginePaymentHandlingType { zero, card, online }

/// <summary>
/// A payment of an order: Amount is what it counts for (with its fee; negative pays out), Rounding a
/// rounding difference, TipInfo and FeeInfo the tip and fee it includes (null if none),
/// OrderItemIDs the items it pays (may be null).
/// </summary>
public abstract record PaymentInfo(AggregateID<Order> OrderID, decimal Amount, decimal Rounding, PriceInfo? TipInfo, PriceInfo? FeeInfo,
                                   AggregateID<OrderItem>[]? OrderItemIDs, AggregateID<CashRegister> CashRegisterID)
{
    public abstract PaymentMethod PaymentMethod { get; }
}

/// <summary>Cash: CashGiven is the money handed over, Change what was handed back.</summary>
public record CashPaymentInfo(AggregateID<Order> OrderID, decimal Amount, decimal CashGiven, decimal Change, decimal Rounding, PriceInfo? TipInfo, PriceInfo? FeeInfo,
                              AggregateID<OrderItem>[]? OrderItemIDs, AggregateID<CashRegister> CashRegisterID)
    : PaymentInfo(OrderID, Amount, Rounding, TipInfo, FeeInfo, OrderItemIDs, CashRegisterID)
{
    public override PaymentMethod PaymentMethod => PaymentMethod.cash;
}

/// <summary>A payment handled by hand; Reference is e.g. a receipt number (may be null).</summary>
public record ManualPaymentInfo(AggregateID<Order> OrderID, decimal Amount, ManualPaymentHandlingType Type, string? Reference, decimal Rounding, PriceInfo? TipInfo, PriceInfo? FeeInfo,
                                AggregateID<OrderItem>[]? OrderItemIDs, AggregateID<CashRegister> CashRegisterID)
    : PaymentInfo(OrderID, Amount, Rounding, TipInfo, FeeInfo, OrderItemIDs, CashRegisterID)
{
    public override PaymentMethod PaymentMethod => PaymentMethod.manual;
}

/// <summary>A payment from an account; its Amount is taken from the account.</summary>
public record AccountBalancePaymentInfo(AggregateID<Order> OrderID, decimal Amount, AggregateID<Account> AccountID, decimal Rounding, PriceInfo? TipInfo, PriceInfo? FeeInfo,
                                        AggregateID<OrderItem>[]? OrderItemIDs, AggregateID<CashRegister> CashRegisterID)
    : PaymentInfo(OrderID, Amount, Rounding, TipInfo, FeeInfo, OrderItemIDs, CashRegisterID)
{
    public override PaymentMethod PaymentMethod => PaymentMethod.accountBalance;
}

/// <summary>What a payment fee applies to.</summary>
public interface IPaymentType
{
}

public record CashPayment : IPaymentType;

public record ManualPaymentType(ManualPaymentHandlingType Type) : IPaymentType;

public record EnginePaymentType(EnginePaymentHandlingType Type) : IPaymentType;

/// <summary>The fee of a payment type: Flat plus Percent (a fraction, 0.025 for 2.5 %) of the amount.</summary>
public record PaymentFee(IPaymentType PaymentType, decimal Flat, decimal Percent, decimal StartsAt, decimal EndsAt)
{
    /// <summary>
    /// The fee on an amount from StartsAt to EndsAt (both included; EndsAt 0 means no upper bound),
    /// rounded to money precision; 0 outside that range.
    /// </summary>
    public decimal GetFeeAmount(decimal amount)
        => amount >= StartsAt && (EndsAt == 0 || amount <= EndsAt) ? PriceInfo.MoneyRounding(Flat + Percent * amount) : 0;
}

/// <summary>The host's payment settings: fees, manual types not offered, and the tax rates (fractions) of tips and fees.</summary>
public interface IPaymentSettingsProvider
{
    IEnumerable<PaymentFee> PaymentFees { get; }
    IEnumerable<ManualPaymentHandlingType>? DisabledManualTypes { get; }
    decimal TipTax { get; }
    decimal PaymentFeeTax { get; }
}

public static class PaymentHandlingTypeTranslations
{
    public static string T(this PaymentMethod method) => Infrastructure.EnumTexts.Of(method);
    public static string T(ManualPaymentHandlingType type) => Infrastructure.EnumTexts.Of(type);
    public static string T(EnginePaymentHandlingType type) => Infrastructure.EnumTexts.Of(type);
}

public class PaymentProjection : Projection<PaymentProjection>, IEnumerable<PaymentProjection.PaymentEntry>
{
    public record PaymentEntry(AggregateID<Payment> PaymentID, PaymentInfo PaymentInfo, PaymentState State, DateTimeOffset DateTimeOffset);

    internal readonly Dictionary<AggregateID<Payment>, PaymentEntry> Entries = new();

    public IEnumerator<PaymentEntry> GetEnumerator() => Entries.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
