// Stand-in for ALBELOR.MUI.Form.EditListComponent: a filterable table of entries with a create button;
// a clicked row (or the create button) opens a form with Apply and Cancel.
using ALBELOR.MQ;
using ALBELOR.MUI.Components;
using ALBELOR.UI.React;

namespace ALBELOR.MUI.Form;

public static class EditListComponent<TEntry, TForm, TId> where TForm : Form
{
    public class CreateParams
    {
        public Func<TForm> CreateForm { get; }

        public CreateParams(Func<TForm> createForm) => CreateForm = createForm;
    }

    /// <summary>What the list shows and does; also keeps the open form, so it lives as long as the screen.</summary>
    public class Args
    {
        public Func<int> GetCount { get; }
        public Func<IEnumerable<TEntry>> GetEntries { get; }
        /// <summary>Renders the open form, given these args.</summary>
        public Func<Args, VNode?> Render { get; }
        public Func<TEntry, TForm> FormFactory { get; }
        public TableComponent<TEntry>.BaseColumn[] Columns { get; }
        /// <summary>The texts the filter matches against, case-insensitively.</summary>
        public Func<TEntry, IEnumerable<string?>>? GetFilterMatchStrings { get; init; }
        public Func<TForm, ICommand?>? ApplyChanges { get; init; }
        public CreateParams? Create { get; init; }

        /// <summary>The open form, if any.</summary>
        public TForm? Form { get; internal set; }
        internal string Filter { get; set; } = "";
        internal string? ErrorText { get; set; }

        public Args(Func<int> getCount, Func<IEnumerable<TEntry>> getEntries, Func<Args, VNode?> render,
            Func<TEntry, TForm> formFactory, TableComponent<TEntry>.BaseColumn[] columns)
        {
            GetCount = getCount;
            GetEntries = getEntries;
            Render = render;
            FormFactory = formFactory;
            Columns = columns;
        }

        /// <summary>The positional form; the two unnamed options are left null by every caller and are not used.</summary>
        public Args(Func<int> GetCount, Func<IEnumerable<TEntry>> GetEntrys, Func<Args, VNode?> Render,
            Func<TEntry, IEnumerable<string?>> GetTitles, Func<TForm, ICommand?> Apply, object? option6, object? option7,
            CreateParams CreateParams, Func<TEntry, TForm> formFactory, TableComponent<TEntry>.BaseColumn[] columns)
            : this(GetCount, GetEntrys, Render, formFactory, columns)
        {
            GetFilterMatchStrings = GetTitles;
            ApplyChanges = Apply;
            Create = CreateParams;
        }

        internal void Open(TForm form)
        {
            Form = form;
            ErrorText = null;
        }
    }

    public static VNode Use(Args args)
    {
        var entries = args.GetEntries().Where(e => args.Filter == "" || args.GetFilterMatchStrings == null
            || args.GetFilterMatchStrings(e).Any(s => s?.Contains(args.Filter, StringComparison.OrdinalIgnoreCase) == true));
        var header = new VNode("row", null, null, args.Columns.Select(c => new VNode("text", c.Title)));
        // The row and each of its cells without a handler of its own open the entry's form.
        var rows = entries.Select(e =>
        {
            void Open() => args.Open(args.FormFactory(e));
            var cells = args.Columns.Select(c => c.RenderCell(e)).ToList();
            foreach (var cell in cells) cell.OnClick ??= Open;
            return new VNode("row", null, null, cells).WithOnClick(Open);
        });
        return new VNode("div", null, null, [
            new VNode("row", null, null, [
                new VNode("input", "Filter") { Value = args.Filter, OnInput = s => args.Filter = s },
                args.Create == null ? null : new VNode("button", "Add").WithOnClick(() => args.Open(args.Create.CreateForm()))]),
            new VNode("table", null, null, rows.Prepend(header)),
            args.Form is { } form ? RenderForm(args, form) : null]);
    }

    private static VNode RenderForm(Args args, TForm form)
    {
        void Close() { if (args.Form == form) args.Form = null; }
        return new VNode("div", null, null, [
            args.Render(args),
            new VNode("row", null, null, [
                new VNode("button", "Apply") { Disabled = form.HasErrors }
                    .WithOnClick(() => new CommandAction(args.ApplyChanges?.Invoke(form), e => args.ErrorText = e.Message, Close)),
                new VNode("button", "Cancel").WithOnClick(Close),
                args.ErrorText == null ? null : new VNode("error", args.ErrorText)])]);
    }
}
