// Stand-in for the ALBELOR.ES event-sourcing framework: aggregate IDs and shared projection instances.
// No events are stored; the shop's command handling changes the projections in memory.
namespace ALBELOR.ES;

/// <summary>The ID of an aggregate of type T; default means unset.</summary>
public readonly record struct AggregateID<T>(Guid ID)
{
    public static AggregateID<T> Create() => new(Guid.NewGuid());

    public override string ToString() => ID.ToString();
}

/// <summary>One shared instance per projection type.</summary>
public abstract class Projection<T> where T : Projection<T>, new()
{
    public static T Instance { get; private set; } = new();

    /// <summary>Starts the projection from empty, as at a host's start.</summary>
    public static void Reset() => Instance = new();
}
