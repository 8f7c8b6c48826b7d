// Stand-in for ALBELOR.Sys: today's date, search queries and a plain international string.
namespace ALBELOR.Sys;

public static class Time
{
    public static DateOnly Today => DateOnly.FromDateTime(DateTime.Today);
}

/// <summary>Something a search query can match: its texts are searched.</summary>
public interface ISearchable
{
    IEnumerable<string?> SearchTexts { get; }
}

/// <summary>A typed search text; it matches when every word occurs (ignoring case) in some of the texts.</summary>
public sealed class SearchQuery
{
    public static SearchQuery Empty { get; } = new("");

    public string Query { get; }
    public bool IsEmpty => string.IsNullOrWhiteSpace(Query);

    public SearchQuery(string? query) => Query = query ?? "";

    public static implicit operator SearchQuery(string? query) => new(query);

    public bool Matches(IEnumerable<string?> texts)
        => Query.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .All(word => texts.Any(t => t != null && t.Contains(word, StringComparison.OrdinalIgnoreCase)));

    public bool Matches(ISearchable? entry) => entry != null && Matches(entry.SearchTexts);

    public override string ToString() => Query;
}

/// <summary>A text meant for translation; here it is the plain text.</summary>
public sealed class InternationalString
{
    public string Text { get; }

    public InternationalString(string text) => Text = text;

    public static implicit operator InternationalString?(string? text) => text == null ? null : new(text);
    public static implicit operator string?(InternationalString? text) => text?.Text;

    public override string ToString() => Text;
}
