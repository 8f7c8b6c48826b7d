// Stand-in for ALBELOR.UI.React: a plain node tree, no HTML renderer. A caller finds nodes by text,
// clicks them and types into inputs; a click that returns a CommandAction sends its command on the bus.
using System.Text;
using ALBELOR.MQ;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.React;

/// <summary>A CSS class name; combined with &amp;, where null is left out.</summary>
public class Style
{
    public string Name { get; }

    public Style(string name) => Name = name;

    public static Style? operator &(Style? a, Style? b)
        => a is null ? b : b is null ? a : new Style(a.Name + " " + b.Name);

    public override string ToString() => Name;
}

/// <summary>
/// What a click hands back: the command to send, then the success and close callbacks; when the
/// command throws, only the error callback runs. Without a command (a form that refused, as
/// PaymentForm and the pay-out form build it) nothing runs: the button does nothing.
/// </summary>
public class CommandAction
{
    public ICommand? Command { get; }
    public Action<Exception>? OnError { get; }
    public Action? CloseForm { get; }
    public Action? OnSucceed { get; }

    public CommandAction(ICommand? command = null, Action<Exception>? onError = null, Action? closeForm = null, Action? onSucceed = null)
    {
        Command = command;
        OnError = onError;
        CloseForm = closeForm;
        OnSucceed = onSucceed;
    }

    public void Run()
    {
        if (Command == null) return;
        try
        {
            Application.Bus.Send(Command);
        }
        catch (Exception e) when (OnError != null)
        {
            OnError(e);
            return;
        }
        OnSucceed?.Invoke();
        CloseForm?.Invoke();
    }
}

public class VNode
{
    /// <summary>div, row, col, text, button, input, checkbox, ...</summary>
    public string Kind { get; }
    /// <summary>The node's text or label.</summary>
    public string? Text { get; set; }
    public Style? Style { get; set; }
    public string? CustomStyle { get; set; }
    /// <summary>An input's current value.</summary>
    public string? Value { get; set; }
    public bool Disabled { get; set; }
    public List<VNode> Children { get; } = new();
    /// <summary>An Action, or a Func returning a CommandAction.</summary>
    public Delegate? OnClick { get; set; }
    public Action<string>? OnInput { get; set; }

    public VNode(string kind, string? text = null, Style? style = null, IEnumerable<VNode?>? children = null)
    {
        Kind = kind;
        Text = text;
        Style = style;
        if (children != null) Children.AddRange(children.Where(c => c != null)!);
    }

    public VNode WithOnClick(Action onClick) { OnClick = onClick; return this; }
    public VNode WithOnClick(Func<CommandAction?> onClick) { OnClick = onClick; return this; }
    public VNode WithStyle(Style? style) { Style = Style & style; return this; }
    public VNode WithCustomStyle(string? style) { CustomStyle = style; return this; }

    /// <summary>Runs the click handler; a returned CommandAction is run.</summary>
    public void Click()
    {
        if (Disabled) throw new InvalidOperationException($"{Kind} '{Text}' is disabled");
        if (OnClick == null) throw new InvalidOperationException($"{Kind} '{Text}' has no click handler");
        if (OnClick.DynamicInvoke() is CommandAction action) action.Run();
    }

    /// <summary>Types text into an input.</summary>
    public void Type(string text)
    {
        if (OnInput == null) throw new InvalidOperationException($"{Kind} '{Text}' takes no input");
        Value = text;
        OnInput(text);
    }

    public IEnumerable<VNode> Descendants()
        => Children.SelectMany(c => c.Descendants().Prepend(c));

    public IEnumerable<VNode> FindAll(Func<VNode, bool> predicate) => Descendants().Prepend(this).Where(predicate);

    /// <summary>The first node whose text or label equals the given text, optionally of one kind.</summary>
    public VNode? Find(string text, string? kind = null)
        => FindAll(n => n.Text == text && (kind == null || n.Kind == kind)).FirstOrDefault();

    /// <summary>All texts of this tree, in order.</summary>
    public IEnumerable<string> Texts() => FindAll(n => n.Text != null).Select(n => n.Text!);

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb, 0);
        return sb.ToString();
    }

    private void Write(StringBuilder sb, int depth)
    {
        sb.Append(' ', depth * 2).Append(Kind);
        if (Text != null) sb.Append(" \"").Append(Text).Append('"');
        if (Value != null) sb.Append(" = ").Append(Value);
        if (Style != null) sb.Append(" .").Append(Style.Name.Replace(" ", " ."));
        if (Disabled) sb.Append(" (disabled)");
        sb.AppendLine();
        foreach (var c in Children) c.Write(sb, depth + 1);
    }
}
