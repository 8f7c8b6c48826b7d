using System.Collections;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC.CashRegister;

/// <summary>Aggregate marker of a till.</summary>
public class CashRegister
{
}

/// <summary>A till's name and the card readers attached to it.</summary>
public record CashRegisterInfo(string? Name, Guid[] CardReaderIDs);

public class CashRegisterProjection : Projection<CashRegisterProjection>, IEnumerable<CashRegisterProjection.CashRegisterEntry>
{
    public record CashRegisterEntry(AggregateID<CashRegister> CashRegisterID, CashRegisterInfo Info);

    /// <summary>Tills in the order they were registered.</summary>
    internal readonly List<CashRegisterEntry> Entries = new();

    /// <summary>The till each machine chose, by machine ID.</summary>
    internal readonly Dictionary<string, AggregateID<CashRegister>> Selections = new();

    public int Count => Entries.Count;

    /// <summary>An unknown or default ID gives null.</summary>
    public CashRegisterEntry? this[AggregateID<CashRegister> id] => Entries.FirstOrDefault(e => e.CashRegisterID == id);

    /// <summary>The till chosen for a machine; default if it chose none.</summary>
    public AggregateID<CashRegister> this[string machineId] => Selections.GetValueOrDefault(machineId);

    public IEnumerator<CashRegisterEntry> GetEnumerator() => Entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
