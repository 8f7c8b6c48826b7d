// Stand-in for ALBELOR.MUI.Form edit fields: a value read from a getter, typed text parsed and validated.
using ALBELOR.MUI.Sys;
using ALBELOR.UI.React;

namespace ALBELOR.MUI.Form;

/// <summary>The untyped side of an edit field, so a form can find its fields.</summary>
public abstract class EditFieldBase : IFormElement
{
    public abstract string? ErrorText { get; }
    public bool HasErrors => ErrorText != null;
    public abstract bool HasChanged { get; }
    public IEnumerable<string> Errors => ErrorText is { } text ? [text] : [];
    public int NumberOfChanges => HasChanged ? 1 : 0;
    public abstract void Reset();
}

public class ValueChangedEventArgs<T> : EventArgs
{
    public T NewValue { get; }

    public ValueChangedEventArgs(T newValue) => NewValue = newValue;
}

/// <summary>
/// Holds a value read from its getter until it is set. Typed text goes through the parse function;
/// text it rejects leaves the field erroneous (showing that text) instead of throwing.
/// </summary>
public class EditField<T> : EditFieldBase
{
    private readonly Func<T> Get;
    private readonly Func<string, T>? ParseText;
    private readonly Func<T, ErroneousState>? Validation;
    private bool IsSet;
    private T SetValue = default!;
    /// <summary>Text that could not be parsed, and why.</summary>
    private (string Text, string Error)? Rejected;

    public event EventHandler<ValueChangedEventArgs<T>>? ValueChanged;

    public EditField(Func<T> get, Func<string, T>? parse = null, Func<T, ErroneousState>? validation = null)
    {
        Get = get;
        ParseText = parse;
        Validation = validation;
    }

    public T Value
    {
        get => IsSet ? SetValue : Get();
        set
        {
            var old = Value;
            IsSet = true;
            SetValue = value;
            Rejected = null;
            if (!EqualityComparer<T>.Default.Equals(old, value))
                ValueChanged?.Invoke(this, new ValueChangedEventArgs<T>(value));
        }
    }

    public override bool HasChanged => Rejected != null || IsSet && !EqualityComparer<T>.Default.Equals(SetValue, Get());

    public override string? ErrorText
        => Rejected?.Error ?? (Validation?.Invoke(Value) is { IsErroneous: true } state ? state.Text : null);

    public override void Reset()
    {
        IsSet = false;
        SetValue = default!;
        Rejected = null;
    }

    /// <summary>Turns typed text into a value; without a parse function only string fields take text.</summary>
    protected virtual T Parse(string text) => ParseText != null ? ParseText(text) : (T)(object)text;

    protected virtual string? Format(T value, string? format)
        => format != null && value is IFormattable formattable ? formattable.ToString(format, null) : value?.ToString();

    /// <summary>Parses typed text and sets the value; rejected text marks the field erroneous.</summary>
    private void Input(string text)
    {
        try
        {
            Value = Parse(text);
        }
        catch (Exception e)
        {
            Rejected = (text, $"'{text}' is not valid: {e.Message}");
        }
    }

    /// <summary>An input labelled with the label, showing the current (or rejected) text and the error.</summary>
    public VNode Render(string label, Style? style = null, string? format = null) => RenderInput("input", label, style, format);

    protected VNode RenderInput(string kind, string? label, Style? style, string? format)
    {
        var node = new VNode(kind, label, style) { Value = Rejected?.Text ?? Format(Value, format), OnInput = Input };
        if (ErrorText is { } error) node.Children.Add(new VNode("error", error));
        return node;
    }
}

/// <summary>A checkbox; clicking it toggles the value.</summary>
public class BoolEditField : EditField<bool>
{
    public BoolEditField(Func<bool> get) : base(get) { }

    public VNode Render() => Render(null);

    public VNode Render(string? label)
        => new VNode("checkbox", label) { Value = Value ? "true" : "false", OnClick = () => { Value = !Value; } };
}

/// <summary>A date field; text is read and shown as yyyy-MM-dd.</summary>
public class DateEditField : EditField<DateOnly>
{
    public DateEditField(Func<DateOnly> get, Func<DateOnly, ErroneousState>? validation = null) : base(get, s => DateOnly.Parse(s), validation) { }

    protected override string? Format(DateOnly value, string? format) => value.ToString(format ?? "yyyy-MM-dd");
}

/// <summary>A money amount.</summary>
public class PriceEditField : EditField<decimal>
{
    public PriceEditField(Func<decimal> get, Func<string, decimal>? parse = null, Func<decimal, ErroneousState>? validation = null)
        : base(get, parse ?? decimal.Parse, validation) { }
}

/// <summary>A colour, as text such as #1E90FF.</summary>
public class ColorEditField : EditField<string>
{
    public ColorEditField(Func<string> get) : base(get, s => s) { }
}

/// <summary>A time of day; text is read and shown as HH:mm.</summary>
public class TimeEditField : EditField<TimeOnly>
{
    public TimeEditField(Func<TimeOnly> get) : base(get, s => TimeOnly.Parse(s)) { }

    protected override string? Format(TimeOnly value, string? format) => value.ToString(format ?? "HH:mm");
}

/// <summary>A duration; Render shows it in full, RenderFormattedTimeSpan as hours and minutes.</summary>
public class TimeSpanEditField : EditField<TimeSpan>
{
    public TimeSpanEditField(Func<TimeSpan> get) : base(get, s => TimeSpan.Parse(s)) { }

    public VNode RenderFormattedTimeSpan(string label, Style? style = null) => Render(label, style, @"hh\:mm");
}

/// <summary>Chooses which language the localizable fields sharing it show and edit.</summary>
public class LanguagePicker
{
    public Languages[] Languages { get; }
    public Languages Language { get; private set; }

    public LanguagePicker(IEnumerable<Languages>? languages)
    {
        Languages = languages?.ToArray() is { Length: > 0 } given ? given : Enum.GetValues<Languages>();
        Language = Languages.Contains(LocalizableString.DefaultLanguage) ? LocalizableString.DefaultLanguage : Languages[0];
    }

    /// <summary>One button per language; the chosen one is marked selected.</summary>
    public VNode Render() => new VNode("row", null, null, Languages.Select(l =>
        new VNode("button", l.ToString(), l == Language ? MarkerStyles.Selected : null).WithOnClick(() => Language = l)));
}

/// <summary>A text in several languages; shows and edits the text of the picker's language.</summary>
public class LocalizableStringEditField : EditField<LocalizableString?>
{
    private readonly LanguagePicker Picker;

    /// <summary>The validation sees the text as a string (the default language's text, else any).</summary>
    public LocalizableStringEditField(Func<LocalizableString?> get, LanguagePicker language, Func<string?, ErroneousState>? validation = null)
        : base(get, null, validation == null ? null : value => validation(value)) => Picker = language;

    /// <summary>A new value with the typed text in the picker's language; the other languages are kept.</summary>
    protected override LocalizableString? Parse(string text)
    {
        var result = new LocalizableString();
        foreach (var (language, languageText) in Value?.Texts ?? []) result[language] = languageText;
        result[Picker.Language] = text;
        return result;
    }

    protected override string? Format(LocalizableString? value, string? format) => value?[Picker.Language];

    public VNode RenderTextArea(string label) => RenderInput("textarea", label, null, null);
}
