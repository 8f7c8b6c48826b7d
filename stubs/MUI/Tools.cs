// Stand-in for ALBELOR.MUI.Tools: small sequence helpers, used as extensions or called on Tools.
namespace ALBELOR.MUI;

public static class Tools
{
    public static IEnumerable<T> Yield<T>(this T item) { yield return item; }
    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T>? items) => items ?? [];
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : class => items.Where(i => i != null)!;
}
