/*
 * Wires the tax-rate commands to the bus after resetting the rate projection. A change stores a
 * copy of the entry with the new info; prices look the rate up on each call, so they follow it at
 * once.
 */
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ContextComponents.Shop.BC.TaxRate.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.TaxRate;

internal static class TaxRateHandling
{
    internal static void Register(Bus bus)
    {
        Projection<TaxRateProjection>.Reset();
        bus.Register<RegisterTaxRate>(c => TaxRateProjection.Instance.Entries.AddNew(c.TaxRateID, new(c.TaxRateID, c.TaxRateInfo)));
        bus.Register<ChangeTaxRate>(c =>
        {
            var entries = TaxRateProjection.Instance.Entries;
            entries[c.TaxRateID] = entries.Known(c.TaxRateID) with { TaxRateInfo = c.TaxRateInfo };
        });
    }
}
