using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ContextComponents.Shop.BC.SpecialEvent.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.SpecialEvent;

internal static class SpecialEventHandling
{
    internal static void Register(Bus bus)
    {
        Projection<SpecialEventProjection>.Reset();
        bus.Register<OpenSpecialEvent>(c => SpecialEventProjection.Instance.Entries.AddNew(c.SpecialEventID, new(c.SpecialEventID, c.Info)));
        // The screen sends a copy (a fresh ID) as an edit, so an unknown ID is added.
        bus.Register<EditSpecialEvent>(c =>
        {
            if (c.SpecialEventID == default)
                throw new InvalidOperationException("A special event needs an ID.");
            var entries = SpecialEventProjection.Instance.Entries;
            entries[c.SpecialEventID] = entries.TryGetValue(c.SpecialEventID, out var entry)
                ? entry with { Info = c.Info }
                : new(c.SpecialEventID, c.Info);
        });
        bus.Register<DisableSpecialEvent>(c => SetDisabled(c.SpecialEventID, true));
        bus.Register<EnableSpecialEvent>(c => SetDisabled(c.SpecialEventID, false));
    }

    private static void SetDisabled(AggregateID<SpecialEvent> id, bool isDisabled)
    {
        var entries = SpecialEventProjection.Instance.Entries;
        entries[id] = entries.Known(id) with { IsDisabled = isDisabled };
    }
}
