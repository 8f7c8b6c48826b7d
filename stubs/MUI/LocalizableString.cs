// Stand-in for ALBELOR.MUI.Sys: a text held in several languages.
namespace ALBELOR.MUI.Sys;

/// <summary>
/// A text per language. It converts from a string (as text of the default language) and to a
/// string (the default language's text, else any), so it can stand where a string is expected.
/// </summary>
public sealed class LocalizableString
{
    public static Languages DefaultLanguage { get; set; } = Languages.en;

    public Dictionary<Languages, string> Texts { get; } = new();

    public LocalizableString() { }
    public LocalizableString(Languages language, string text) => Texts[language] = text;

    public string? this[Languages language]
    {
        get => Texts.GetValueOrDefault(language);
        set { if (value == null) Texts.Remove(language); else Texts[language] = value; }
    }

    public string Text => this[DefaultLanguage] ?? Texts.Values.FirstOrDefault() ?? "";

    public static implicit operator LocalizableString?(string? text) => text == null ? null : new(DefaultLanguage, text);
    public static implicit operator string?(LocalizableString? text) => text?.Text;

    public override string ToString() => Text;
}
