using System.Collections;
using ALBELOR.ES;
using ALBELOR.MUI.Sys;
using ALBELOR.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.Discount;

/// <summary>Aggregate marker of a discount.</summary>
public class Discount
{
}

/// <summary>What a discount applies to.</summary>
public interface IDiscountRestriction
{
}

/// <summary>An amount off (absolute) or a fraction off (relative: 0.2 for 20 %).</summary>
public abstract record Reduction(decimal ReductionValue);

public record AbsoluteReduction(decimal ReductionValue) : Reduction(ReductionValue);

public record RelativeReduction(decimal ReductionValue) : Reduction(ReductionValue);

public record DiscountInfo(string? Group, LocalizableString? Title, IDiscountRestriction Discountable,
    DateOnly StartDate, DateOnly EndDate, Reduction Reduction, CouponInfo? CouponInfo)
{
    /// <summary>A new discount: no title, valid today, nothing off, restricted to products still to be chosen.</summary>
    public static DiscountInfo Default
        => new(null, null, new DiscountProductRestriction([]), Time.Today, Time.Today, new AbsoluteReduction(0M), null);
}

public class DiscountProjection : Projection<DiscountProjection>
{
    public record DiscountEntry(AggregateID<Discount> DiscountID, DiscountInfo Info);

    internal readonly Dictionary<AggregateID<Discount>, DiscountEntry> Entries = new();

    /// <summary>The discounts not closed.</summary>
    public IEnumerable<DiscountEntry> EnabledDiscounts => Entries.Values;

    /// <summary>An unknown, closed or default ID gives null.</summary>
    public DiscountEntry? this[AggregateID<Discount> id] => Entries.GetValueOrDefault(id);
}
