using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.SpecialEvent.Command;

public record OpenSpecialEvent(AggregateID<SpecialEvent> SpecialEventID, SpecialEventInfo Info) : ICommand;

/// <summary>Changes an event; an ID not known yet (a copy) adds it.</summary>
public record EditSpecialEvent(AggregateID<SpecialEvent> SpecialEventID, SpecialEventInfo Info) : ICommand;

public record DisableSpecialEvent(AggregateID<SpecialEvent> SpecialEventID) : ICommand;

public record EnableSpecialEvent(AggregateID<SpecialEvent> SpecialEventID) : ICommand;
