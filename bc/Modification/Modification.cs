using ALBELOR.ES;
using ALBELOR.MUI.Sys;
using ALBELOR.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.Modification;

/// <summary>Aggregate marker of a modification (a discount or a fee).</summary>
public class Modification
{
}

public enum ModificationType
{
    Discount,
    Fee
}

/// <summary>An amount (absolute) or a fraction (relative: 0.2 for 20 %) taken off or added on.</summary>
public abstract record Alteration(decimal AlterationValue, ModificationType ModificationType);

public record AbsoluteAlteration(decimal AlterationValue, ModificationType ModificationType)
    : Alteration(AlterationValue, ModificationType);

public record RelativeAlteration(decimal AlterationValue, ModificationType ModificationType)
    : Alteration(AlterationValue, ModificationType);

/// <summary>What a modification applies to (see also the shared discount restrictions in BC).</summary>
public interface IModificationRestriction
{
}

/// <summary>A fee that applies to everything.</summary>
public record FeeWithoutRestriction : IModificationRestriction;

/// <summary>When a modification is applied by itself.</summary>
public interface IAutoApplicationRestriction
{
}

/// <summary>Applied by itself within the time window, in the frontend and/or the backend as allowed.</summary>
public record AutoApplicationTimeRestriction(TimeSpan TimeSpan, bool AllowedInFrontend, bool AllowedInBackend)
    : IAutoApplicationRestriction
{
    /// <summary>No window yet (a zero window counts as no restriction), allowed in both.</summary>
    public static AutoApplicationTimeRestriction Default() => new(TimeSpan.Zero, true, true);
}

public abstract record ModificationInfo(string? Group, LocalizableString? Title, IModificationRestriction Modifyable,
    IAutoApplicationRestriction[] AutoApplicationRestrictions, Alteration Alteration, DateOnly StartDate, DateOnly EndDate);

public record DiscountModificationInfo(string? Group, LocalizableString? Title, IModificationRestriction Modifyable,
    IAutoApplicationRestriction[] AutoApplicationRestrictions, Alteration Alteration, DateOnly StartDate, DateOnly EndDate,
    CouponInfo? CouponInfo)
    : ModificationInfo(Group, Title, Modifyable, AutoApplicationRestrictions, Alteration, StartDate, EndDate)
{
    /// <summary>A new discount: no title, valid today, nothing off, restricted to products still to be chosen.</summary>
    public static DiscountModificationInfo Default
        => new(null, null, new DiscountProductRestriction([]), [], new AbsoluteAlteration(0M, ModificationType.Discount),
            Time.Today, Time.Today, null);
}

public record FeeModificationInfo(string? Group, LocalizableString? Title, IModificationRestriction Modifyable,
    IAutoApplicationRestriction[] AutoApplicationRestrictions, Alteration Alteration, DateOnly StartDate, DateOnly EndDate)
    : ModificationInfo(Group, Title, Modifyable, AutoApplicationRestrictions, Alteration, StartDate, EndDate)
{
    /// <summary>A new fee: no title, valid today, nothing added, on everything.</summary>
    public static FeeModificationInfo Default
        => new(null, null, new FeeWithoutRestriction(), [], new AbsoluteAlteration(0M, ModificationType.Fee),
            Time.Today, Time.Today);
}

public class ModificationProjection : Projection<ModificationProjection>
{
    public record ModificationEntry(AggregateID<Modification> ModificationID, ModificationInfo Info);

    internal readonly Dictionary<AggregateID<Modification>, ModificationEntry> Entries = new();

    /// <summary>The modifications not closed.</summary>
    public IEnumerable<ModificationEntry> EnabledModifications => Entries.Values;

    /// <summary>An unknown, closed or default ID gives null.</summary>
    public ModificationEntry? this[AggregateID<Modification> id] => Entries.GetValueOrDefault(id);
}
