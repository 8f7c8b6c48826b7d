/*
 * Exercises the product quick-select screen in three modes: a view that picks products and moves
 * between grids, a header that creates, edits, promotes and deletes grids, and an editor that
 * places, moves, edits and deletes tiles. The constructor seeds a "Drinks" catalog holding Coffee
 * and a disabled Tea, plus two 2 x 3 grids, with Main set as the main grid. The controller is
 * built last, after all the seed commands. Helpers send commands over the application bus and read
 * results back from the grid projection's singleton.
 */
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid.Command;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ES;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;
using static ALBELOR.ContextComponents.Shop.BC.ProductGrid.ProductGridProjection;

namespace Shop.Tests;

public class GridTests : ShopTest
{
    /// <summary>
    /// Field initializers run before the constructor body, so Catalog already exists when Product()
    /// uses it.
    /// </summary>
    private readonly AggregateID<ProductCatalog> Catalog = AggregateID<ProductCatalog>.Create();
    private readonly ProductQuickSelectController Screen;
    private readonly AggregateID<Product> Coffee, Tea;
    private readonly AggregateID<ProductGrid> Main, Sub;

    /// <summary>Coffee and disabled Tea; grid Main (2 x 3, main) and Sub (2 x 3).</summary>
    public GridTests()
    {
        Send(new AddProductCatalog(Catalog, new("Drinks", default, default)));
        Coffee = Product("Coffee");
        // Tea is assigned inside the argument, so it is both registered and disabled in one line.
        Send(new DisableProduct(Catalog, Tea = Product("Tea")));
        Main = Grid("Main");
        Sub = Grid("Sub");
        Send(new SetMainGrid(Main));
        Screen = new();
    }

    private static ProductGridProjection Grids => ProductGridProjection.Instance;

    private static void Send(ALBELOR.MQ.ICommand c) => Application.Bus.Send(c);

    private AggregateID<Product> Product(string title)
    {
        var id = AggregateID<Product>.Create();
        Send(new AddProduct(Catalog, id, new Product { ProductInfo = new(title, null, [], default, default, false) }));
        return id;
    }

    private static AggregateID<ProductGrid> Grid(string name)
    {
        var id = AggregateID<ProductGrid>.Create();
        Send(new OpenProductGrid(id, new(2, 3, name)));
        return id;
    }

    /// <summary>
    /// Places a 1 x 1 tile in row 1 at column x. The edit test shows TileInfo's first four values
    /// as column, row, width and the remaining size value.
    /// </summary>
    private static void Tile(AggregateID<ProductGrid> grid, AggregateID<Product> product, string title, int x)
        => Send(new AddTileProduct(grid, AggregateID<Tile>.Create(), new(x, 1, 1, 1, title, null), product));

    /// <summary>The clickable or styled box that shows this text.</summary>
    private static VNode Box(VNode root, string text)
        => root.FindAll(n => n.CustomStyle != null && n.Children.Any(c => c.Text == text)).First();

    private static VNode[] Buttons(VNode root, string text) => root.FindAll(n => n.Kind == "button" && n.Text == text).ToArray();

    private void Click(Func<VNode> render, string text, string kind = "button") => Get(render(), text, kind).Click();

    private static TileEntry[] Tiles(AggregateID<ProductGrid> grid) => Grids[grid]!.Tiles.Values.ToArray();

    [Fact]
    public void ViewShowsValidProductTilesOfTheMainGridOpensSubGridsAndGoesBack()
    {
        Tile(Main, Coffee, "Coffee", 0);
        // "Ghost" points at a product ID that was never registered, and Tea is disabled. The view
        // is expected to show neither of them.
        Tile(Main, AggregateID<Product>.Create(), "Ghost", 1);
        Tile(Main, Tea, "Tea", 2);
        Send(new AddTileGrid(Main, Sub, AggregateID<Tile>.Create(), new(0, 0, 1, 1, "To sub", null)));
        Tile(Sub, Coffee, "Coffee here", 0);
        var picked = new List<AggregateID<Product>>();
        // Passing picked.Add as the callback records each product ID that a tile click selects.
        VNode View() => Screen.Render(picked.Add);

        // Order() sorts the texts, so tile placement does not affect the comparison.
        Assert.Equal(["Coffee", "To sub"], View().Texts().Order());
        Box(View(), "Coffee").Click();
        Assert.Equal([Coffee], picked);
        Box(View(), "To sub").Click();
        Assert.Contains("Coffee here", View().Texts());
        // "Back to start" only appears inside the sub grid and returns to the main grid.
        Box(View(), "Back to start").Click();
        Assert.Contains("To sub", View().Texts());
    }

    [Fact]
    public void HeaderMakesEditsSetsAsMainAndDeletesAGrid()
    {
        VNode H() => Screen.RenderHeader();
        Click(H, "Add New grid");
        Get(H(), "Name", "input").Type("Food");
        Click(H, "Save changes");
        var food = Grids.Single(g => g.Name == "Food");
        // A grid created from the header without typed counts is expected to get 5 rows and 5
        // columns.
        Assert.Equal((5, 5), (food.RowCount, food.ColumnCount));
        Assert.NotNull(H().Find("Food", "dropdown"));

        Click(H, "Edit grid");
        Get(H(), "Name", "input").Type("Snacks");
        Get(H(), "Col count", "input").Type("6");
        Click(H, "Save changes");
        // The food entry fetched before the edit shows the new values, so the projection is
        // expected to update its entries in place.
        Assert.Equal(("Snacks", 5, 6), (food.Name, food.RowCount, food.ColumnCount));

        Click(H, "Edit grid");
        Click(H, "Set as main grid");
        Assert.Equal(food.ProductGridID, Grids.MainGridID);
        Click(H, "Edit grid");
        Click(H, "Delete");
        // After deletion the indexer returns null for the ID, and the "Edit grid" button
        // disappears.
        Assert.Null(Grids[food.ProductGridID]);
        Assert.Null(H().Find("Edit grid"));
    }

    [Fact]
    public void EditorInsertsMovesEditsAndDeletesTiles()
    {
        VNode E() => Screen.RenderEdit();
        Click(E, "Coffee", "text");
        // Choosing a product or grid name in the list arms the next "Insert here" click. The index
        // picks the free cell it lands in.
        Buttons(E(), "Insert here")[0].Click();
        Click(E, "Sub", "text");
        Buttons(E(), "Insert here")[1].Click();
        // New product tiles are expected to get #1E90FF as their colour and grid tiles #006d0d, at
        // columns 0 and 1.
        Assert.Equal([("Coffee", "#1E90FF", 0), ("Sub", "#006d0d", 1)], Tiles(Main).Select(t => (t.Info.Title, t.Info.BackgroundColor, t.Info.XPos)));
        Assert.IsType<TileProduct>(Tiles(Main)[0]);
        Assert.Equal(Sub, Assert.IsType<TileGrid>(Tiles(Main)[1]).GridID);

        Get(Box(E(), "Coffee"), "Move").Click();
        // While a move is pending, the "Insert here" buttons are replaced by "Move here" targets.
        Assert.Empty(Buttons(E(), "Insert here"));
        Buttons(E(), "Move here")[2].Click();
        Assert.Equal((0, 1), (Tiles(Main)[0].Info.XPos, Tiles(Main)[0].Info.YPos));

        // The pencil icon inside a tile's box opens that tile's edit form, which holds the name,
        // width and colour fields.
        Get(Box(E(), "Coffee"), "fas fa-pencil-alt", "icon").Click();
        Get(E(), "Name", "input").Type("Espresso");
        Get(E(), "Width", "input").Type("2");
        Get(E(), "Backgroundcolor", "input").Type("#ff0000");
        Click(E, "Save");
        Assert.Equal(new TileInfo(0, 1, 2, 1, "Espresso", "#ff0000"), Tiles(Main)[0].Info);

        Get(Box(E(), "Sub"), "fas fa-pencil-alt", "icon").Click();
        Get(Box(E(), "Sub"), "Delete", "button").Click();
        Assert.Equal(["Espresso"], Tiles(Main).Select(t => t.Info.Title));
        // Deleting from inside the edit form also closes it, so no "Save" button is left.
        Assert.Null(E().Find("Save"));
    }

    [Fact]
    public void RowZeroLeavesItsLastCellFreeForBackToStart()
    {
        // In the Sub grid, 2 x 3 gives six cells. One cell in row zero is taken by "Back to
        // start", leaving five insert targets, two of them in row zero.
        Click(Screen.RenderHeader, "Sub", "option");
        var edit = Screen.RenderEdit();
        Assert.Equal(5, Buttons(edit, "Insert here").Length);
        Assert.Equal(2, edit.FindAll(n => n.CustomStyle?.StartsWith("top: 0%;") == true && n.Children.Any(c => c.Text == "Insert here")).Count());
        // The third column of three starts at two thirds of the width, so its left offset begins
        // "66.6".
        Assert.StartsWith("top: 0%; left: 66.6", Box(edit, "Back to start").CustomStyle);
    }

    [Fact]
    public void ProductSearchFiltersByTextCatalogAndShowDisabled()
    {
        var food = AggregateID<ProductCatalog>.Create();
        Send(new AddProductCatalog(food, new("Food", default, default)));
        Send(new AddProduct(food, AggregateID<Product>.Create(), new Product { ProductInfo = new("Cake", null, [], default, default, false) }));
        VNode E() => Screen.RenderEdit();
        // Lists the clickable text entries in the editor. These hold the products followed by the
        // grids that can be inserted, which is why "Sub" stays listed whatever the search text.
        string[] Listed() => E().FindAll(n => n.Kind == "text" && n.OnClick != null).Select(n => n.Text!).ToArray();
        Assert.Equal(["Coffee", "Cake", "Sub"], Listed());
        Click(E, "Drinks", "option");
        Assert.Equal(["Coffee", "Sub"], Listed());
        Click(Screen.RenderHeader, "Show disabled", "checkbox");
        Get(E(), "Search", "input").Type("te");
        // Tea only appears once "Show disabled" is on. "te" matches Tea but not Coffee, and the
        // Drinks filter hides Cake.
        Assert.Equal(["Tea", "Sub"], Listed());
        // "Remove" clears the catalog filter, and the empty search restores the full list.
        Click(E, "Remove");
        Get(E(), "Search", "input").Type("");
        Assert.Equal(["Coffee", "Tea", "Cake", "Sub"], Listed());
    }

    /// <summary>
    /// A new grid needs counts of at least one. An edited grid may not shrink below its current 2 x
    /// 3.
    /// </summary>
    [Theory]
    [InlineData("Add New grid", "Row count", "0")]
    [InlineData("Add New grid", "Col count", "0")]
    [InlineData("Edit grid", "Row count", "1")]
    [InlineData("Edit grid", "Col count", "2")]
    public void CountsBelowOneOrBelowTheOldOneBlockSaving(string open, string field, string count)
    {
        VNode H() => Screen.RenderHeader();
        Click(H, open);
        Get(H(), field, "input").Type(count);
        // The invalid count is expected to put an error node under the input. Finding or clicking
        // "Save changes" then throws.
        Assert.NotEmpty(Get(H(), field, "input").Children);
        Assert.ThrowsAny<Exception>(() => Click(H, "Save changes"));
        Click(H, "Cancel");
        // After Cancel, both seeded grids are still 2 x 3 and no third grid exists.
        Assert.Equal([(2, 3), (2, 3)], Grids.Select(g => (g.RowCount, g.ColumnCount)));
    }
}
