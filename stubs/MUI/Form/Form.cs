// Stand-in for ALBELOR.MUI.Form: forms, their error and change tracking, validation states and form lists.
using System.Collections.Concurrent;
using System.Numerics;
using System.Reflection;
using ALBELOR.Sys;
using ALBELOR.UI.React;

namespace ALBELOR.MUI.Form;

/// <summary>A part of a form: an edit field, a state checker, a sub-form or a list of them.</summary>
public interface IFormElement
{
    IEnumerable<string> Errors { get; }
    int NumberOfChanges { get; }
    void Reset();
}

/// <summary>
/// A form covers every edit field and state checker held in its instance fields (found by
/// reflection, so field initialisers and fields set in the constructor body both count) and every
/// form or list given to RegisterForms. Sub-forms and lists held in fields count only when registered.
/// </summary>
public class Form : IFormElement
{
    private static readonly ConcurrentDictionary<Type, FieldInfo[]> PartFields = new();
    private readonly List<IFormElement> Registered = new();

    public Form(bool readOnly) { }

    protected void RegisterForms(params IFormElement[] forms) => Registered.AddRange(forms);

    private IEnumerable<IFormElement> Parts
        => GetPartFields(GetType()).Select(f => f.GetValue(this)).OfType<IFormElement>().Concat(Registered);

    /// <summary>The instance fields of the form's class hierarchy that hold edit fields or state checkers.</summary>
    private static FieldInfo[] GetPartFields(Type type) => PartFields.GetOrAdd(type, _ =>
    {
        var found = new List<FieldInfo>();
        for (var t = type; t != null && t != typeof(Form); t = t.BaseType)
            found.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => typeof(EditFieldBase).IsAssignableFrom(f.FieldType) || typeof(FormStateChecker).IsAssignableFrom(f.FieldType)));
        return found.ToArray();
    });

    public IEnumerable<string> Errors => Parts.SelectMany(p => p.Errors).ToArray();
    public int NumberOfErrors => Errors.Count();
    public bool HasErrors => NumberOfErrors > 0;
    public int NumberOfChanges => Parts.Sum(p => p.NumberOfChanges);
    public bool HasChanged => NumberOfChanges > 0;

    /// <summary>Resets every part to its stored value, then runs OnReset.</summary>
    public void Reset()
    {
        foreach (var part in Parts) part.Reset();
        OnReset();
    }

    protected virtual void OnReset() { }

    /// <summary>Typed text is applied to the fields as it is entered, so nothing is left to commit.</summary>
    protected void ApplyForm() { }
}

/// <summary>A form that edits an entry; the entry is what the fields' getters read.</summary>
public class Form<T> : Form
{
    public T Entry { get; }

    public Form(T entry, bool readOnly = false, bool isDeleted = false, object? options = null) : base(readOnly) => Entry = entry;

    /// <summary>The entry as edited; forms that build it from their fields override this.</summary>
    protected virtual T GetCurrentEntry() => Entry;
}

/// <summary>Counts as an error of its form while its check reports one.</summary>
public class FormStateChecker : IFormElement
{
    private readonly Func<ErroneousState> Check;

    public FormStateChecker(Func<ErroneousState> check) => Check = check;

    public IEnumerable<string> Errors => Check() is { IsErroneous: true } state ? [state.Text] : [];
    public int NumberOfChanges => 0;
    public void Reset() { }
}

/// <summary>The result of a validation: erroneous or not, with the text to show.</summary>
public class ErroneousState
{
    public bool IsErroneous { get; }
    public string Text { get; }

    public ErroneousState(bool isErroneous, string text)
    {
        IsErroneous = isErroneous;
        Text = text;
    }

    public static ErroneousState False { get; } = new(false, "");

    public static ErroneousState NoWhiteSpaceString(string? s)
        => string.IsNullOrWhiteSpace(s) ? new(true, "Must not be empty") : False;

    public static ErroneousState NoNegativeNumber<N>(N n) where N : INumber<N>
        => n < N.Zero ? new(true, "Must not be negative") : False;

    public static ErroneousState NoLowerOrEqual0Number<N>(N n) where N : INumber<N>
        => n <= N.Zero ? new(true, "Must be greater than 0") : False;

    public static ErroneousState NoLower1Number(int n)
        => n < 1 ? new(true, "Must be at least 1") : False;

    public static ErroneousState DateInFuture(DateOnly date)
        => date > Time.Today ? False : new(true, "Must be in the future");
}

/// <summary>
/// An editable list of forms or fields built by its init function. It has changed when items were
/// added, removed or moved, or when an item changed; Reset rebuilds it from init.
/// </summary>
public class FormElementList<TItem> : IFormElement, IEnumerable<TItem> where TItem : IFormElement
{
    private readonly Func<IEnumerable<TItem>?> Init;
    private readonly List<TItem> List = new();
    private TItem[] Initial = [];

    public FormElementList(Func<IEnumerable<TItem>?> init)
    {
        Init = init;
        Reset();
    }

    public IReadOnlyList<TItem> Items => List;
    public int Count => List.Count;
    public void Add(TItem item) => List.Add(item);
    public void Remove(TItem item) => List.Remove(item);

    public IEnumerable<string> Errors => List.SelectMany(i => i.Errors).ToArray();
    public int NumberOfChanges => (List.SequenceEqual(Initial) ? 0 : 1) + List.Sum(i => i.NumberOfChanges);

    public void Reset()
    {
        List.Clear();
        List.AddRange(Init() ?? []);
        Initial = List.ToArray();
    }

    /// <summary>Up and down buttons that move the item one place in the list.</summary>
    public VNode RenderUpDownHorizontal(TItem item)
    {
        int index = List.IndexOf(item);
        VNode Move(string text, int to) => new VNode("button", text)
        {
            Disabled = to < 0 || to >= List.Count,
            OnClick = () => { List.RemoveAt(index); List.Insert(to, item); }
        };
        return new VNode("row", null, null, [Move("Up", index - 1), Move("Down", index + 1)]);
    }

    public IEnumerator<TItem> GetEnumerator() => List.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class FormList<TForm> : FormElementList<TForm> where TForm : Form
{
    public FormList(Func<IEnumerable<TForm>?> init) : base(init) { }
}

public class EditFieldList<TField> : FormElementList<TField> where TField : EditFieldBase
{
    public EditFieldList(Func<IEnumerable<TField>?> init) : base(init) { }
}
