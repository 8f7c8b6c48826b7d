using ALBELOR.MUI;

namespace ALBELOR.ContextComponents.Shop.UI;

/// <summary>
/// The shop screens' error texts, in plain English.
/// </summary>
public static class TError
{
    public static string ColumnCountCannotBeMadeSmaller => Texts.Of();
    public static string RowCountCannotBeMadeSmaller => Texts.Of();
}
