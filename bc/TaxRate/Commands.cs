/*
 * Commands to add a tax rate under a new ID and to replace a known rate's info.
 */
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.TaxRate.Command;

public record RegisterTaxRate(AggregateID<TaxRate> TaxRateID, TaxRateInfo TaxRateInfo) : ICommand;

public record ChangeTaxRate(AggregateID<TaxRate> TaxRateID, TaxRateInfo TaxRateInfo) : ICommand;
