// Stand-in for ALBELOR.MUI.Components: dropdown picker, modal, pager, table columns and deletion confirmation
// as plain VNode trees whose parts can be clicked. Hook-like state is kept in static dictionaries.
using ALBELOR.MQ;
using ALBELOR.UI.React;
using static ALBELOR.MUI.DOM;

namespace ALBELOR.MUI.Components;

public static class PopperComponent
{
    public enum Placement { BottomEnd, Top, right }
}

public static class DropdownPickerComponent<T>
{
    /// <summary>
    /// A "dropdown" node labelled with the trigger text, with one clickable "option" per entry that
    /// holds the rendered entry, carries its text and calls setEntry.
    /// </summary>
    public static VNode Use(string? trigger, IEnumerable<T> entries, Func<T, VNode> renderFunction, Action<T> setEntry, PopperComponent.Placement? placement = null)
        => new("dropdown", trigger, null, entries.Select(entry =>
        {
            var rendered = renderFunction(entry);
            return new VNode("option", string.Join(" ", rendered.Texts()), null, [rendered]) { OnClick = () => setEntry(entry) };
        }));
}

public enum ModalSize { Lg }

public static class ModalComponent
{
    private static readonly HashSet<string> OpenModals = new();

    /// <summary>
    /// The trigger gets an open action; once it ran, this and later renders add a "modal" node with
    /// the title, the body and the buttons, which get a close action. The open state is kept under
    /// the key, or the title when no key is given.
    /// </summary>
    public static VNode Use(Func<Action, VNode> trigger, string? title, Func<VNode> body, List<Func<Action, VNode>> buttons, ModalSize size, bool closeOnOutsideClick, string? key = null)
    {
        var k = key ?? title ?? "";
        return Fragment(trigger(() => OpenModals.Add(k)),
            !OpenModals.Contains(k) ? null : new VNode("modal", title, null, [body(), Row(buttons.Select(b => b(() => OpenModals.Remove(k))))]));
    }

    public static VNode Cancel(Action close) => Button(T.Cancel, ButtonType.Cancel, close);
}

public static class PagerComponent<T>
{
    private static readonly Dictionary<string, int> Pages = new();

    /// <summary>A "pager" node with one page of items; previous/next buttons only when there is more than one page.</summary>
    public static VNode Use(IEnumerable<T> items, int count, int pageSize, Func<T, VNode> render, string key)
    {
        int pages = Math.Max(1, (count + pageSize - 1) / pageSize);
        int page = Math.Clamp(Pages.GetValueOrDefault(key), 0, pages - 1);
        return new("pager", null, null, [
            .. items.Skip(page * pageSize).Take(pageSize).Select(render),
            pages == 1 ? null : Row(
                Button(MUI.T.Previous, ButtonType.Secondary, () => Pages[key] = page - 1, page > 0),
                Text($"{page + 1} / {pages}"),
                Button(MUI.T.Next, ButtonType.Secondary, () => Pages[key] = page + 1, page < pages - 1))
        ]);
    }
}

public static class TableComponent<T>
{
    public abstract record BaseColumn(string Title, int Width)
    {
        public abstract VNode RenderCell(T entry);
    }

    public record TextColumn(string Title, Func<T, string?> GetText, int Width) : BaseColumn(Title, Width)
    {
        public override VNode RenderCell(T entry) => Text(GetText(entry));
    }

    /// <summary>A column drawn by its render function; GetSortText gives its entries' text for sorting.</summary>
    public record RenderedColumn(string Title, Func<T, VNode?> Render, int Width, Func<T, string?>? GetSortText = null) : BaseColumn(Title, Width)
    {
        public override VNode RenderCell(T entry) => Render(entry) ?? Text(null);
    }
}

public static class DeletionConfirmationComponent
{
    /// <summary>A "Delete" button; its click sends the command from getCommand and then closes.</summary>
    public static VNode Use(Func<Action, ICommand?> getCommand, Action<Exception>? onError, Action close)
        => Button(T.Delete, ButtonType.Warning, () => new CommandAction(getCommand(close), onError, close));
}
