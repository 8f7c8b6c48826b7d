using ALBELOR.MUI;

namespace ALBELOR.ContextComponents.Shop.BC.Infrastructure;

/// <summary>Plain English text of an enum value for the translation helpers, e.g. NotYetValid reads "Not yet valid".</summary>
public static class EnumTexts
{
    public static string Of(Enum value) => Texts.Of(value.ToString());
}
