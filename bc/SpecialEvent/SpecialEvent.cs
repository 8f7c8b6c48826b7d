using System.Collections;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ES;
using ALBELOR.MUI.Sys;
using ALBELOR.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.SpecialEvent;

/// <summary>Aggregate marker of a special event.</summary>
public class SpecialEvent
{
}

public enum EventType
{
    Default
}

/// <summary>How an event product is offered: included, to be chosen, optional, or optional and preselected.</summary>
public enum IncludeOption
{
    MandatoryIncluded,
    MandatorySelection,
    Optional,
    Recommended
}

public enum EventNotificationType
{
    None,
    Email,
    Sms,
    Both
}

/// <summary>A product offered with the event; the alternative texts replace the product's own.</summary>
public record EventProduct(AggregateID<Product> ProductID, IncludeOption IncludeOption, int Quantity,
    LocalizableString? AlternativeTitle, LocalizableString? AlternativeDesription, bool UsesFixedQuantity);

public record EventTime(TimeOnly Start, TimeSpan Duration);

public record EventDay(DateOnly Date, EventTime[] EventTimes);

/// <summary>A person told about an event's registrations; found by a search on names and e-mail.</summary>
public interface IEventManager : ISearchable
{
    string? FirstName { get; }
    string? LastName { get; }
    string? EmailAddress { get; }
    string? PhoneNumber { get; }
    EventNotificationType EventNotificationType { get; }
}

public record EventManager(string? FirstName, string? LastName, string? EmailAddress, string? PhoneNumber,
    EventNotificationType EventNotificationType) : IEventManager
{
    public IEnumerable<string?> SearchTexts => [FirstName, LastName, EmailAddress];

    public static EventManager FromIEventManager(IEventManager manager)
        => new(manager.FirstName, manager.LastName, manager.EmailAddress, manager.PhoneNumber, manager.EventNotificationType);
}

public record SpecialEventInfo(LocalizableString? Title, LocalizableString? EventDescription, ProductPrice RegistrationFee,
    EventProduct[] Products, EventDay[] EventDays, int AllowedQuantity, string? SiteIdentity, EventType EventType,
    EventManager[] EventManagers)
{
    /// <summary>A new event: no texts, a free registration, no products, days or managers, one place.</summary>
    public static SpecialEventInfo Default()
        => new(null, null, new ProductPrice(ProductPriceDefinition.HasGross, default, 0M, 0M), [], [], 1, null,
            EventType.Default, []);
}

/// <summary>An event as stored; search finds it by its title and description (any language).</summary>
public record SpecialEventEntry(AggregateID<SpecialEvent> SpecialEventID, SpecialEventInfo Info) : ISearchable
{
    public bool IsDisabled { get; init; }

    public IEnumerable<string?> SearchTexts
        => new[] { Info.Title, Info.EventDescription }.SelectMany(text => text?.Texts.Values ?? Enumerable.Empty<string>());
}

public class SpecialEventProjection : Projection<SpecialEventProjection>, IEnumerable<SpecialEventEntry>
{
    internal readonly Dictionary<AggregateID<SpecialEvent>, SpecialEventEntry> Entries = new();

    /// <summary>Every event, disabled ones included.</summary>
    public IEnumerable<SpecialEventEntry> GetAllEventEntries() => Entries.Values;

    /// <summary>The managers named in the events, one per e-mail address (ignoring case).</summary>
    public IEnumerable<IEventManager> GetEventManagers()
        => Entries.Values.SelectMany(e => e.Info.EventManagers)
            .DistinctBy(m => m.EmailAddress, StringComparer.OrdinalIgnoreCase);

    public IEnumerator<SpecialEventEntry> GetEnumerator() => Entries.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
