using ALBELOR.ContextComponents.Shop.BC.Modification.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Modification;

internal static class ModificationHandling
{
    internal static void Register(Bus bus)
    {
        Projection<ModificationProjection>.Reset();
        bus.Register<OpenModification>(c =>
        {
            var entries = ModificationProjection.Instance.Entries;
            if (c.ModificationID == default || entries.ContainsKey(c.ModificationID))
                throw new InvalidOperationException($"Modification {c.ModificationID} cannot be opened.");
            entries[c.ModificationID] = new(c.ModificationID, c.Info);
        });
        bus.Register<ChangeModification>(c =>
        {
            var entries = ModificationProjection.Instance.Entries;
            if (!entries.ContainsKey(c.ModificationID))
                throw new InvalidOperationException($"Unknown modification {c.ModificationID}.");
            entries[c.ModificationID] = new(c.ModificationID, c.Info);
        });
        bus.Register<CloseModification>(c =>
        {
            if (!ModificationProjection.Instance.Entries.Remove(c.ModificationID))
                throw new InvalidOperationException($"Unknown modification {c.ModificationID}.");
        });
    }
}
