using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.CashRegister.Command;

public record RegisterCashRegister(AggregateID<CashRegister> CashRegisterID, CashRegisterInfo Info) : ICommand;

public record ChangeCashRegister(AggregateID<CashRegister> CashRegisterID, CashRegisterInfo Info) : ICommand;

public record RemoveCashRegister(AggregateID<CashRegister> CashRegisterID) : ICommand;

/// <summary>Remembers the till chosen on a machine; without a machine ID nothing is remembered.</summary>
public record SelectCashRegister(AggregateID<CashRegister> CashRegisterID, string? MachineId) : ICommand;
