using ALBELOR.ContextComponents.Shop.BC.Discount.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Discount;

internal static class DiscountHandling
{
    internal static void Register(Bus bus)
    {
        Projection<DiscountProjection>.Reset();
        bus.Register<OpenDiscount>(c =>
        {
            var entries = DiscountProjection.Instance.Entries;
            if (c.DiscountID == default || entries.ContainsKey(c.DiscountID))
                throw new InvalidOperationException($"Discount {c.DiscountID} cannot be opened.");
            entries[c.DiscountID] = new(c.DiscountID, c.Info);
        });
        bus.Register<ChangeDiscount>(c =>
        {
            var entries = DiscountProjection.Instance.Entries;
            if (!entries.ContainsKey(c.DiscountID))
                throw new InvalidOperationException($"Unknown discount {c.DiscountID}.");
            entries[c.DiscountID] = new(c.DiscountID, c.Info);
        });
        bus.Register<CloseDiscount>(c =>
        {
            if (!DiscountProjection.Instance.Entries.Remove(c.DiscountID))
                throw new InvalidOperationException($"Unknown discount {c.DiscountID}.");
        });
    }
}
