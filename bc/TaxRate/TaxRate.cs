using System.Collections;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC.TaxRate;

/// <summary>Aggregate marker of a tax rate.</summary>
public class TaxRate
{
}

/// <summary>One tax; TaxRate is a fraction (0.19 for 19 %).</summary>
public record Tax(string? Name, decimal TaxRate)
{
    public Tax() : this(null, 0M)
    {
    }
}

/// <summary>A named rate: one tax, or the sum of several partial taxes. default has no name, no taxes and rate 0.</summary>
public readonly record struct TaxRateInfo(string? Name, Tax[] Taxes, decimal TaxRate);

public class TaxRateProjection : Projection<TaxRateProjection>, IEnumerable<TaxRateProjection.TaxRateEntry>
{
    public record TaxRateEntry(AggregateID<TaxRate> TaxRateID, TaxRateInfo TaxRateInfo);

    internal readonly Dictionary<AggregateID<TaxRate>, TaxRateEntry> Entries = new();

    public int Count => Entries.Count;

    /// <summary>An unknown or default ID gives null.</summary>
    public TaxRateEntry? this[AggregateID<TaxRate> id] => Entries.GetValueOrDefault(id);

    public IEnumerator<TaxRateEntry> GetEnumerator() => Entries.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
