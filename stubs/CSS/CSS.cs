// Stand-in for ALBELOR.CSS: style classes declare rules in C#; GetRulesOfType names their Style fields
// and hands back the rules, which print as CSS text with nested `&` selectors resolved.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using ALBELOR.UI.React;

namespace ALBELOR.CSS;

/// <summary>Marks a class whose static Style fields and Rules property make up a style sheet.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class CSSAttribute : Attribute { }

/// <summary>One CSS property, e.g. margin-left: 1rem.</summary>
public record Declaration(string Property, string Value)
{
    public override string ToString() => $"{Property}: {Value};";
}

/// <summary>A length with its unit: Unit.Rem(30) / 2 casts to "15rem"; Unit.rem is the bare suffix.</summary>
public record Unit(decimal Value, string Suffix)
{
    public const string rem = "rem";
    public static Unit Rem(decimal value) => new(value, rem);
    public static Unit operator /(Unit u, decimal d) => u with { Value = u.Value / d };
    public static explicit operator string(Unit u) => u.ToString();
    public override string ToString() => Value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + Suffix;
}

/// <summary>
/// A selector with its items: declarations, styles whose declarations are included, nested rules.
/// A nested selector's `&amp;` stands for the parent's selector.
/// </summary>
public class Rule
{
    /// <summary>Declarations of every rule made from a Style, by class name, so includes can be resolved.</summary>
    private static readonly Dictionary<string, Rule> ByStyle = new();

    public string Selector { get; }
    public IReadOnlyList<object> Items { get; }
    public Rule? Parent { get; private set; }

    public Rule(string selector, object[] items, Style? style = null)
    {
        Selector = selector;
        Items = items;
        foreach (var r in items.OfType<Rule>()) r.Parent = this;
        if (style != null) lock (ByStyle) ByStyle[style.Name] = this;
    }

    /// <summary>The selector with each `&amp;` replaced by each of the parent's selectors.</summary>
    public string FullSelector => Parent == null ? Selector : string.Join(", ",
        from p in Parent.FullSelector.Split(',', StringSplitOptions.TrimEntries)
        from c in Selector.Split(',', StringSplitOptions.TrimEntries)
        select c.Contains('&') ? c.Replace("&", p) : p + " " + c);

    /// <summary>The declarations in order, included styles expanded where their rules are known.</summary>
    public IEnumerable<string> DeclarationLines() => Items.SelectMany(i => i switch
    {
        Declaration d => [d.ToString()],
        Style s when Known(s) is { } r && r != this => r.DeclarationLines(),
        Style s => [$"/* .{s.Name} */"],
        _ => Array.Empty<string>()
    });

    private static Rule? Known(Style s) { lock (ByStyle) return ByStyle.GetValueOrDefault(s.Name); }

    public override string ToString()
    {
        var sb = new StringBuilder();
        var lines = DeclarationLines().ToList();
        if (lines.Count > 0) sb.Append(FullSelector).AppendLine(" {").AppendJoin("", lines.Select(l => $"  {l}\n")).AppendLine("}");
        foreach (var nested in Items.OfType<Rule>()) sb.Append(nested);
        return sb.ToString();
    }
}

public static class DOM
{
    public static Rule[] RuleSet(params Rule[] rules) => rules;

    /// <summary>The rule of a style class; a Style among the items includes that style's declarations.</summary>
    public static Rule Def(Style style, params object[] items) => new("." + style.Name, items, style);
    /// <summary>A nested rule; `&amp;` stands for the parent's selector.</summary>
    public static Rule Def(string selector, params object[] items) => new(selector, items);
    /// <summary>The parent when it also has the given class.</summary>
    public static Rule AndDef(Style style, params object[] items) => new("&." + style.Name, items);
    public static Rule DirectChildDef(string selector, params object[] items) => new("& > " + selector, items);

    /// <summary>
    /// Gives each static Style field of the [CSS] class the name "Class-Field" and returns its Rules.
    /// </summary>
    public static Rule[] GetRulesOfType(object styleClassInstance)
    {
        var type = styleClassInstance.GetType();
        foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Style)))
            f.SetValue(null, new Style($"{type.Name}-{f.Name}"));
        var rules = type.GetProperty("Rules", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new ArgumentException($"{type.Name} has no Rules property");
        return (Rule[])rules.GetValue(styleClassInstance)!;
    }

    private static Declaration P(string value, [CallerMemberName] string name = "")
        => new(string.Concat(name.Select((c, i) => char.IsUpper(c) && i > 0 ? "-" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString())), value);

    public static Declaration AlignItems(string v) => P(v);
    public static Declaration AlignSelf(string v) => P(v);
    public static Declaration BackgroundColor(string v) => P(v);
    public static Declaration Border(string v) => P(v);
    public static Declaration BorderBottom(string v) => P(v);
    public static Declaration BorderColor(string v) => P(v);
    public static Declaration BorderRadius(string v) => P(v);
    public static Declaration Color(string v) => P(v);
    public static Declaration Cursor(string v) => P(v);
    public static Declaration Display(string v) => P(v);
    public static Declaration FlexDirection(string v) => P(v);
    public static Declaration FlexFlow(string v) => P(v);
    public static Declaration FlexGrow(string v) => P(v);
    public static Declaration FlexWrap(string v) => P(v);
    public static Declaration FontSize(string v) => P(v);
    public static Declaration FontWeight(string v) => P(v);
    public static Declaration Height(string v) => P(v);
    public static Declaration JustifyContent(string v) => P(v);
    public static Declaration Margin(string v) => P(v);
    public static Declaration MarginBottom(string v) => P(v);
    public static Declaration MarginLeft(string v) => P(v);
    public static Declaration MarginRight(string v) => P(v);
    public static Declaration MarginTop(string v) => P(v);
    public static Declaration MaxHeight(string v) => P(v);
    public static Declaration MaxWidth(string v) => P(v);
    public static Declaration MinWidth(string v) => P(v);
    public static Declaration Opacity(string v) => P(v);
    public static Declaration Overflow(string v) => P(v);
    public static Declaration OverflowY(string v) => P(v);
    public static Declaration Padding(string v) => P(v);
    public static Declaration PaddingLeft(string v) => P(v);
    public static Declaration PaddingRight(string v) => P(v);
    public static Declaration PaddingTop(string v) => P(v);
    public static Declaration Position(string v) => P(v);
    public static Declaration Right(string v) => P(v);
    public static Declaration TextAlign(string v) => P(v);
    public static Declaration TextDecoration(string v) => P(v);
    public static Declaration TextOverflow(string v) => P(v);
    public static Declaration Top(string v) => P(v);
    public static Declaration WhiteSpace(string v) => P(v);
    public static Declaration Width(string v) => P(v);
}
