/*
 * Resets the DiscountProjection and registers handlers that add, replace or remove discount
 * entries by ID. They throw InvalidOperationException on a default, duplicate or unknown ID.
 */
using ALBELOR.ContextComponents.Shop.BC.Discount.Command;
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Discount;

internal static class DiscountHandling
{
    internal static void Register(Bus bus)
    {
        Projection<DiscountProjection>.Reset();
        bus.Register<OpenDiscount>(c => DiscountProjection.Instance.Entries.AddNew(c.DiscountID, new(c.DiscountID, c.Info)));
        bus.Register<ChangeDiscount>(c =>
        {
            var entries = DiscountProjection.Instance.Entries;
            // Known throws for an unknown ID; with keeps the stored ID and swaps only Info.
            entries[c.DiscountID] = entries.Known(c.DiscountID) with { Info = c.Info };
        });
        bus.Register<CloseDiscount>(c => DiscountProjection.Instance.Entries.RemoveKnown(c.DiscountID));
    }
}
