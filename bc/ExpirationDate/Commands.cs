using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.ExpirationDate.Command;

/// <summary>Creates or replaces a rule; a DefaultSetting makes it (or stops it being) the ticket/voucher default, null leaves the defaults.</summary>
public record SetExpirationDate(AggregateID<ExpirationDate> ExpirationDateID, ExpirationDateInfo Info, DefaultSetting? DefaultSetting) : ICommand;
