/*
 * Commands that open, change and close a discount or fee modification; ModificationHandling
 * applies them to the ModificationProjection.
 */
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Modification.Command;

public record OpenModification(AggregateID<Modification> ModificationID, ModificationInfo Info) : ICommand;

public record ChangeModification(AggregateID<Modification> ModificationID, ModificationInfo Info) : ICommand;

public record CloseModification(AggregateID<Modification> ModificationID) : ICommand;
