/*
 * Wires the event commands to the bus after resetting the event projection. Entries are immutable
 * records, so editing, disabling and enabling each read the known entry, copy it with one property
 * changed and store the copy under the same ID.
 */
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
        bus.Register<EditSpecialEvent>(c =>
        {
            var entries = SpecialEventProjection.Instance.Entries;
            // The copy keeps IsDisabled, so editing a disabled event leaves it disabled.
            entries[c.SpecialEventID] = entries.Known(c.SpecialEventID) with { Info = c.Info };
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
