using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.MUI.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.Invoice;

/// <summary>An amount of money as net and gross; the VAT is their difference.</summary>
public record PriceInfo(decimal NetAmount, decimal GrossAmount)
{
    public decimal VatAmount => GrossAmount - NetAmount;

    public static PriceInfo Zero { get; } = new(0M, 0M);

    /// <summary>Money precision: 2 decimals, midpoints away from zero (0.125 gives 0.13).</summary>
    public static decimal MoneyRounding(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>Parses with the current culture (throws on text it cannot read), then rounds to money precision.</summary>
    public static decimal MoneyRoundingFromString(string s) => MoneyRounding(decimal.Parse(s));

    /// <summary>A gross amount with the tax rate (a fraction) it includes: 119 at 0.19 gives net 100.00.</summary>
    public static PriceInfo FromGross(decimal gross, decimal taxRate)
        => new(MoneyRounding(gross / (1 + taxRate)), MoneyRounding(gross));

    /// <summary>The product price as it currently resolves; no price is zero.</summary>
    public static PriceInfo FromProductPrice(ProductPrice? price)
        => price?.GetCurrentPrice(PriceDefinitionOverride.None) ?? Zero;

    public static PriceInfo operator +(PriceInfo a, PriceInfo b)
        => new(a.NetAmount + b.NetAmount, a.GrossAmount + b.GrossAmount);
}

public static class PriceInfoExtensions
{
    /// <summary>The sum of the prices; no prices give zero.</summary>
    public static PriceInfo Sum(this IEnumerable<PriceInfo> prices) => prices.Aggregate(PriceInfo.Zero, (a, b) => a + b);
}

public interface IValueInfo
{
    PriceInfo Amount { get; }

    /// <summary>The parts the amount is made of, if it is split; may be null.</summary>
    PriceItem[]? SubAmounts { get; }
}

public record ValueInfo(PriceInfo Amount, PriceItem[]? SubAmounts = null) : IValueInfo
{
    /// <summary>A zero value without parts.</summary>
    public static ValueInfo Default { get; } = new(PriceInfo.Zero);
}

/// <summary>A titled line of a price.</summary>
public record PriceItem(LocalizableString? Title, PriceInfo PriceInfo);

public static class BaseInvoiceProcessManager
{
    /// <summary>The text of an invoice line made from a plain string.</summary>
    public static LocalizableString TransformString(string text) => text;
}
