/*
 * The shop domain's display texts, one property per text. Each getter calls Texts.Of with no
 * argument on every read, so nothing is cached here and a text follows whatever Texts.Of gives at
 * that moment.
 */
using ALBELOR.MUI;

namespace ALBELOR.ContextComponents.Shop.BC;

/// <summary>
/// The shop domain's texts, in plain English.
/// </summary>
public static class Tr
{
    public static string AccountBalance => Texts.Of();
    public static string Cash => Texts.Of();
    public static string Fee => Texts.Of();
    public static string Tip => Texts.Of();
    public static string Group => Texts.Of();
    public static string ActivationCode => Texts.Of();
    public static string AbsoluteReduction => Texts.Of();
    public static string RelativeReduction => Texts.Of();
    public static string Reduction => Texts.Of();
    public static string Everything => Texts.Of();
    public static string ProductCatalogs => Texts.Of();
    public static string Products => Texts.Of();
    public static string AddDiscount => Texts.Of();
}
