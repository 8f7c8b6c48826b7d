/*
 * Resets the ModificationProjection and registers handlers that add, replace or remove
 * modification entries by ID. They throw InvalidOperationException on a default, duplicate or
 * unknown ID.
 */
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ContextComponents.Shop.BC.Modification.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Modification;

internal static class ModificationHandling
{
    internal static void Register(Bus bus)
    {
        Projection<ModificationProjection>.Reset();
        bus.Register<OpenModification>(c => ModificationProjection.Instance.Entries.AddNew(c.ModificationID, new(c.ModificationID, c.Info)));
        bus.Register<ChangeModification>(c =>
        {
            var entries = ModificationProjection.Instance.Entries;
            // with keeps the stored ID; the new Info may be a discount or a fee, since both derive
            // from ModificationInfo.
            entries[c.ModificationID] = entries.Known(c.ModificationID) with { Info = c.Info };
        });
        bus.Register<CloseModification>(c => ModificationProjection.Instance.Entries.RemoveKnown(c.ModificationID));
    }
}
