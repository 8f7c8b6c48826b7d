using ALBELOR.ContextComponents.Shop.BC.TaxRate.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.TaxRate;

internal static class TaxRateHandling
{
    internal static void Register(Bus bus)
    {
        Projection<TaxRateProjection>.Reset();
        bus.Register<RegisterTaxRate>(c =>
        {
            var entries = TaxRateProjection.Instance.Entries;
            if (c.TaxRateID == default || entries.ContainsKey(c.TaxRateID))
                throw new InvalidOperationException($"Tax rate {c.TaxRateID} cannot be registered.");
            entries[c.TaxRateID] = new(c.TaxRateID, c.TaxRateInfo);
        });
        bus.Register<ChangeTaxRate>(c =>
        {
            var entries = TaxRateProjection.Instance.Entries;
            if (!entries.ContainsKey(c.TaxRateID))
                throw new InvalidOperationException($"Unknown tax rate {c.TaxRateID}.");
            entries[c.TaxRateID] = new(c.TaxRateID, c.TaxRateInfo);
        });
    }
}
