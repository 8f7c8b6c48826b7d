namespace ALBELOR.ContextComponents.Shop.BC.Infrastructure;

/// <summary>The checks the command handling makes on a projection's entries (a broken one throws InvalidOperationException).</summary>
internal static class EntryChecks
{
    /// <summary>Adds the entry of a new ID; a default or already known ID throws.</summary>
    internal static void AddNew<TId, TEntry>(this Dictionary<TId, TEntry> entries, TId id, TEntry entry) where TId : struct
    {
        if (id.Equals(default(TId)) || !entries.TryAdd(id, entry))
            throw new InvalidOperationException($"{Name<TEntry>()} {id} cannot be added.");
    }

    /// <summary>The entry of a known ID; an unknown ID throws.</summary>
    internal static TEntry Known<TId, TEntry>(this Dictionary<TId, TEntry> entries, TId id) where TId : struct
        => entries.TryGetValue(id, out var entry) ? entry : throw new InvalidOperationException($"Unknown {Name<TEntry>()} {id}.");

    /// <summary>Removes the entry of a known ID; an unknown ID throws.</summary>
    internal static void RemoveKnown<TId, TEntry>(this Dictionary<TId, TEntry> entries, TId id) where TId : struct
    {
        entries.Known(id);
        entries.Remove(id);
    }

    private static string Name<TEntry>() => typeof(TEntry).Name.Replace("Entry", "");
}
