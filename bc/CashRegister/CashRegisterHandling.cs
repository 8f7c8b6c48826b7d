/*
 * Handles the till commands by editing the shared CashRegisterProjection: tills are registered,
 * replaced, removed or chosen per machine. Any command naming an unknown till throws
 * InvalidOperationException through IndexOf.
 */
using ALBELOR.ContextComponents.Shop.BC.CashRegister.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.CashRegister;

internal static class CashRegisterHandling
{
    internal static void Register(Bus bus)
    {
        Projection<CashRegisterProjection>.Reset();
        bus.Register<RegisterCashRegister>(c =>
        {
            // A default ID or one already in the list is refused, so till IDs stay unique.
            if (c.CashRegisterID == default || Tills[c.CashRegisterID] != null)
                throw new InvalidOperationException($"Till {c.CashRegisterID} cannot be registered.");
            Tills.Entries.Add(new(c.CashRegisterID, c.Info));
        });
        // Replacing at the found index keeps the till's place in registration order.
        bus.Register<ChangeCashRegister>(c => Tills.Entries[IndexOf(c.CashRegisterID)] = new(c.CashRegisterID, c.Info));
        bus.Register<RemoveCashRegister>(c =>
        {
            Tills.Entries.RemoveAt(IndexOf(c.CashRegisterID));
            // ToList copies the matching machine IDs first, because removing from the dictionary
            // while enumerating it would throw; those machines then have no till chosen.
            foreach (var machine in Tills.Selections.Where(s => s.Value == c.CashRegisterID).Select(s => s.Key).ToList())
                Tills.Selections.Remove(machine);
        });
        bus.Register<SelectCashRegister>(c =>
        {
            // Called only for its check, so selecting an unknown till throws even when no machine
            // ID is given.
            IndexOf(c.CashRegisterID);
            if (c.MachineId != null) Tills.Selections[c.MachineId] = c.CashRegisterID;
        });
    }

    private static CashRegisterProjection Tills => CashRegisterProjection.Instance;

    private static int IndexOf(AggregateID<CashRegister> id)
    {
        int i = Tills.Entries.FindIndex(e => e.CashRegisterID == id);
        return i >= 0 ? i : throw new InvalidOperationException($"Unknown till {id}.");
    }
}
