using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Account.Command;

/// <summary>Opens an empty account for an owner; until then the owner has no account.</summary>
public record OpenAccount(AggregateID<Account> AccountID, IAccountOwner Owner) : ICommand;
