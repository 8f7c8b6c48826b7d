/*
 * Resets the expiry-rule projection and registers the single handler, which stores a rule under
 * its ID and keeps the ticket and voucher default IDs up to date.
 */
using ALBELOR.ContextComponents.Shop.BC.ExpirationDate.Command;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.ExpirationDate;

internal static class ExpirationDateHandling
{
    internal static void Register(Bus bus)
    {
        Projection<ExpirationDateProjection>.Reset();
        bus.Register<SetExpirationDate>(c =>
        {
            if (c.ExpirationDateID == default)
                throw new InvalidOperationException("An expiry rule needs an ID.");
            var projection = ExpirationDateProjection.Instance;
            // Indexer assignment adds a new rule or overwrites the one with the same ID.
            projection.Entries[c.ExpirationDateID] = new(c.ExpirationDateID, c.Info);
            if (c.DefaultSetting is not { } setting)
                return;
            // A false flag clears a default only if this rule held it: (false, true) for rule B
            // leaves ticket default A in place and makes B the voucher default.
            if (setting.IsTicketDefault)
                projection.TicketDefaultID = c.ExpirationDateID;
            else if (projection.TicketDefaultID == c.ExpirationDateID)
                projection.TicketDefaultID = default;
            if (setting.IsVoucherDefault)
                projection.VoucherDefaultID = c.ExpirationDateID;
            else if (projection.VoucherDefaultID == c.ExpirationDateID)
                projection.VoucherDefaultID = default;
        });
    }
}
