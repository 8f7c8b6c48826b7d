// Stand-in for ALBELOR.MUI's view helpers: DOM builds plain VNode trees (no HTML); BasicStyles and
// MarkerStyles are the framework's fixed class names; T holds the framework's own texts.
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.MUI.Sys;
using ALBELOR.Sys;
using ALBELOR.UI.React;

namespace ALBELOR.MUI;

public static class DOM
{
    public enum ButtonType { Action, AddForm, Blue, Cancel, Create, Icon, Info, Outlined, Primary, Raised, Secondary, Separator, Text, Warning, ButtonSubmit, ButtonInfo, ButtonWarning }
    public enum IconButtonType { Add, Close, Copy, Delete, Edit, EditEdge, Remove }
    public enum Size { normal, small }

    /// <summary>
    /// Builds a node from mixed items: a Style styles it, a string (or localized text) becomes a
    /// text node, nodes and sequences of nodes become children, null is skipped.
    /// </summary>
    private static VNode Node(string kind, object?[]? items, Delegate? onClick = null, string? text = null)
    {
        var node = new VNode(kind, text) { OnClick = onClick };
        foreach (var item in items ?? []) Add(node, item);
        return node;
    }

    private static void Add(VNode node, object? item)
    {
        switch (item)
        {
            case null: break;
            case Style s: node.Style &= s; break;
            case VNode n: node.Children.Add(n); break;
            case string or LocalizableString or InternationalString: node.Children.Add(Text(item.ToString())); break;
            case IEnumerable<VNode?> nodes: foreach (var n in nodes) Add(node, n); break;
            default: throw new ArgumentException($"{item.GetType().Name} cannot be a child of {node.Kind}");
        }
    }

    public static VNode Div(params object?[] items) => Node("div", items);
    public static VNode Div(Style? style, Action onClick, params object?[] items) => Node("div", [style, .. items], onClick);
    public static VNode Div(Style? style, Func<CommandAction?> onClick, params object?[] items) => Node("div", [style, .. items], onClick);
    public static VNode Row(params object?[] items) => Node("row", items);
    public static VNode Row(Style? style, Action onClick, params object?[] items) => Node("row", [style, .. items], onClick);
    public static VNode Col(params object?[] items) => Node("col", items);
    public static VNode Col(Style? style, Action onClick, params object?[] items) => Node("col", [style, .. items], onClick);
    public static VNode Fragment(params object?[]? items) => Node("fragment", items);
    public static VNode ScrollContainer(VNode? header, params object?[] items) => Node("scroll", [header, .. items]);

    public static VNode Text(string? text, Style? style = null, Action? onClick = null)
        => new VNode("text", text, style) { OnClick = onClick };
    public static VNode DangerText(string? text) => Text(text, BasicStyles.DangerText);
    public static VNode H2(string? title, Style? style = null) => new("h2", title, style);
    public static VNode H3(string? title, Style? style = null) => new("h3", title, style);
    public static VNode H4(string? title, Style? style = null) => new("h4", title, style);
    /// <summary>An icon by its class, e.g. "fas fa-plus"; clicks are attached with WithOnClick.</summary>
    public static VNode Icon(string icon, string? title = null, Style? style = null, bool clickable = false) => new("icon", icon, style);

    public static VNode Button(string? text, ButtonType type, Action? onClick = null, bool isEnabled = true, Size Size = default)
        => MakeButton(text, onClick, isEnabled);
    public static VNode Button(string? text, ButtonType type, Func<CommandAction?> action, bool isEnabled = true, Size Size = default)
        => MakeButton(text, action, isEnabled);
    public static VNode Button(string? text, ButtonType type, Func<CommandAction?> action, Size Size) => Button(text, type, action, true, Size);
    public static VNode Button(string? text, Func<CommandAction?> action, bool isEnabled = true) => MakeButton(text, action, isEnabled);
    public static VNode Button(string? text, Action onClick) => MakeButton(text, onClick, true);
    private static VNode MakeButton(string? text, Delegate? onClick, bool isEnabled)
        => new("button", text) { OnClick = onClick, Disabled = !isEnabled };

    /// <summary>A button labelled with its icon's name, e.g. "Remove".</summary>
    public static VNode IconButton(IconButtonType type, Action onClick, Style? style = null) => MakeButton(type.ToString(), onClick, true).WithStyle(style);
    public static VNode IconButton(IconButtonType type, Func<CommandAction?> onClick, Style? style = null) => MakeButton(type.ToString(), onClick, true).WithStyle(style);
    public static VNode DeleteButton(Action onClick) => MakeButton(T.Delete, onClick, true);

    /// <summary>A checkbox whose Value is "True" or "False"; a click toggles it through the setter.</summary>
    public static VNode CheckBox(string? label, Func<bool> get, Action<bool> set, Style? labelStyle = null, Style? inputStyle = null)
        => new VNode("checkbox", label, labelStyle) { Value = get().ToString(), OnClick = () => set(!get()) };

    public static VNode SearchInput(string? label, string? query, Action<SearchQuery> setQuery, Style? style = null)
        => new VNode("input", label, style) { Value = query, OnInput = s => setQuery(s) };

    /// <summary>A date input; typed text that is no date is ignored.</summary>
    public static VNode DateInput(string? label, DateOnly value, Action<DateOnly> setDate)
        => new VNode("input", label) { Value = value.ToString("yyyy-MM-dd"), OnInput = s => { if (DateOnly.TryParse(s, out var d)) setDate(d); } };

    /// <summary>A dropdown with one option per value of the enum; choosing one sets the field.</summary>
    public static VNode EnumPicker<TEnum>(EditField<TEnum> field, Func<TEnum, string>? getLabel = null, PopperComponent.Placement? placement = null)
        where TEnum : struct, Enum
    {
        getLabel ??= e => e.ToString();
        return DropdownPickerComponent<TEnum>.Use(getLabel(field.Value), Enum.GetValues<TEnum>(), e => Text(getLabel(e)), e => field.Value = e, placement);
    }

    /// <summary>A modal whose open state is kept by its caller; null while closed.</summary>
    public static VNode? Modal(bool isOpen, string? title, Func<VNode?> body, VNode[] buttons, string? error)
        => !isOpen ? null : new VNode("modal", title, null, [body(), Row(buttons), string.IsNullOrEmpty(error) ? null : DangerText(error)]);
}

/// <summary>The framework's utility classes.</summary>
public static class BasicStyles
{
    public static readonly Style AlignItemsBaseline = new("AlignItemsBaseline");
    public static readonly Style AlignItemsCenter = new("AlignItemsCenter");
    public static readonly Style CardChild = new("CardChild");
    public static readonly Style CardSubChild = new("CardSubChild");
    public static readonly Style DangerText = new("DangerText");
    public static readonly Style FlexWrap = new("FlexWrap");
    public static readonly Style FloatRight = new("FloatRight");
    public static readonly Style GoldenRodAlternating = new("GoldenRodAlternating");
    public static readonly Style Section = new("Section");
    public static readonly Style SelectableCardChild = new("SelectableCardChild");
    public static readonly Style TextOverflowMultiLine = new("TextOverflowMultiLine");
    public static readonly Style W100 = new("W100");
    public static readonly Style W3C = new("W3C");
    public static readonly Style W5C = new("W5C");
    public static readonly Style W6C = new("W6C");
    public static readonly Style W7C = new("W7C");
    public static readonly Style W10C = new("W10C");
    public static readonly Style W12C = new("W12C");
    public static readonly Style W15C = new("W15C");
    public static readonly Style W17C = new("W17C");
    public static readonly Style W20C = new("W20C");
    public static readonly Style W30C = new("W30C");
    public static readonly Style WidthFitContent = new("WidthFitContent");
}

/// <summary>Classes that mark a state, e.g. the selected entry.</summary>
public static class MarkerStyles
{
    public static readonly Style Selected = new("Selected");
}

/// <summary>The framework's own texts.</summary>
public static class T
{
    public static string Apply => Texts.Of();
    public static string Cancel => Texts.Of();
    public static string Change_Money => Texts.Of();
    public static string Delete => Texts.Of();
    public static string End => Texts.Of();
    public static string MissingTranslation => Texts.Of();
    public static string Name => Texts.Of();
    public static string Next => Texts.Of();
    public static string Previous => Texts.Of();
    public static string Start => Texts.Of();
    public static string SubTotal => Texts.Of();
    public static string Title => Texts.Of();
    public static string Total => Texts.Of();
}

/// <summary>The colours the themed style rules take.</summary>
public record Theme(string PrimaryColor, string BackgroundColor);

public enum Languages { en, de, fr, it }
