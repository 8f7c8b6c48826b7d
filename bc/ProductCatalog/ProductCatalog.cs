using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.TaxRate;
using ALBELOR.ES;
using ALBELOR.MUI.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.ProductCatalog;

/// <summary>Aggregate marker of a product catalog.</summary>
public class ProductCatalog
{
}

/// <summary>A default Begin or End date means unset (open).</summary>
public record ProductCatalogInfo(string? Name, DateOnly Begin, DateOnly End);

/// <summary>
/// A product; the host subclasses it with its own product types. ProductInfo is settable so a form
/// can copy a product (<c>with { }</c>) and give the copy new info.
/// </summary>
public record Product
{
    public ProductInfo? ProductInfo { get; set; }
}

/// <summary>SubProducts repeats an ID once per unit. A default Begin or End date means unset (open).</summary>
public record ProductInfo(LocalizableString? Title, LocalizableString? Description, AggregateID<Product>[] SubProducts, DateOnly Begin, DateOnly End, bool UnDiscountable);

/// <summary>Which of the two amounts was entered and stays fixed; the other follows the tax rate.</summary>
public enum ProductPriceDefinition
{
    HasNet,
    HasGross
}

/// <summary>How a price is read: None keeps its own definition, NetOnly takes the stored net as the fixed amount.</summary>
public enum PriceDefinitionOverride
{
    None,
    NetOnly
}

public record ProductPrice(ProductPriceDefinition ProductPriceDefinition, AggregateID<TaxRate.TaxRate> TaxRateID, decimal NetAmount, decimal GrossAmount)
{
    public decimal Net => GetCurrentPrice(PriceDefinitionOverride.None).NetAmount;

    public decimal Gross => GetCurrentPrice(PriceDefinitionOverride.None).GrossAmount;

    /// <summary>
    /// The fixed amount as stored, the other one computed with the tax rate as it is now (an unknown
    /// or default tax rate counts as 0): net 100 at 0.19 gives gross 119.00; gross 119 gives net 100.00.
    /// </summary>
    public PriceInfo GetCurrentPrice(PriceDefinitionOverride mode)
    {
        var rate = TaxRateProjection.Instance[TaxRateID]?.TaxRateInfo.TaxRate ?? 0M;
        var definition = mode == PriceDefinitionOverride.NetOnly ? ProductPriceDefinition.HasNet : ProductPriceDefinition;
        return definition == ProductPriceDefinition.HasNet
            ? new(NetAmount, PriceInfo.MoneyRounding(NetAmount * (1 + rate)))
            : new(PriceInfo.MoneyRounding(GrossAmount / (1 + rate)), GrossAmount);
    }
}

public record CharacteristicsInfo(Characteristic[] Characteristics);

/// <summary>A characteristic of a product (e.g. size) with its manifestations and their surcharges.</summary>
public record Characteristic(LocalizableString? Title, CharacteristicSurcharge[] Surcharges);

public record CharacteristicSurcharge(LocalizableString? Title, ProductPrice Surcharge);

public enum ProductInvalidReason
{
    None,
    Disabled,
    CatalogDisabled,
    NotYetValid,
    Expired
}

public static class ProductInvalidReasonTranslation
{
    public static string T(ProductInvalidReason reason) => Infrastructure.EnumTexts.Of(reason);
}
