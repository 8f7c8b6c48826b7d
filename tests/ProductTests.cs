/*
 * Tests the product catalog screen through minimal concrete subclasses: a product record with no
 * extra members, a form whose only type-specific part is the subproduct list, and a controller
 * that opens that form for new, edited and copied products. The ProductTest base seeds catalogs
 * and products over the bus and finds entries by ID or title. Each test assigns Screen after
 * seeding, so the controller starts from the seeded data. The price tests use the price and
 * characteristics forms directly, checking net and gross figures computed from registered tax
 * rates.
 */
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.BC.TaxRate;
using ALBELOR.ContextComponents.Shop.BC.TaxRate.Command;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;
using static ALBELOR.ContextComponents.Shop.UI.Controller.BaseProductController;

namespace Shop.Tests;

public record TestProduct : Product;

public class TestProductForm(AggregateID<Product> id, AggregateID<ProductCatalog> catalog, TestProduct entry)
    : BaseProductForm<TestProduct>(id, catalog, entry)
{
    protected override bool ShowSubproducts => true;
    protected override VNode RenderSpecificFields() => RenderSubProducts()!;
    /// <summary>
    /// Returns the entry the form was built with.
    /// </summary>
    protected override TestProduct GetCurrentProduct() => Entry;
}

public class TestScreen : BaseProductController
{
    /// <summary>
    /// Opens an empty form with a default ID for the catalog that is currently selected.
    /// </summary>
    protected override VNode RenderNewProductButtons(AggregateID<ProductCatalog> catalog, Action<IProductForm> set)
        => DOM.Button("New product", DOM.ButtonType.Create, () => set(new TestProductForm(default, catalog, new())));

    protected override IProductForm? MakeForm(ProductCatalogProjection.ProductEntry p, bool copy)
        => new TestProductForm(copy ? default : p.ProductID, p.ProductCatalogID, (TestProduct)p.Product);
}

public abstract class ProductTest : ShopTest
{
    protected static ProductCatalogProjection Catalogs => ProductCatalogProjection.Instance;

    /// <summary>
    /// Creates the new ID first, so the command built from it and the returned value refer to the
    /// same aggregate.
    /// </summary>
    protected static AggregateID<X> Send<X>(Func<AggregateID<X>, ICommand> make)
        { var id = AggregateID<X>.Create(); Application.Bus.Send(make(id)); return id; }

    protected static AggregateID<ProductCatalog> NewCatalog(string name) => Send<ProductCatalog>(id => new AddProductCatalog(id, new(name, default, default)));

    /// <summary>
    /// Subproducts are stored in the order given, and repeats are kept.
    /// </summary>
    protected static AggregateID<Product> NewProduct(AggregateID<ProductCatalog> catalog, string title, params AggregateID<Product>[] subs)
        => Send<Product>(id => new AddProduct(catalog, id, new TestProduct { ProductInfo = new(title, null, subs, default, default, false) }));

    protected static ProductInfo Info(AggregateID<Product> id) => Catalogs[id]!.Product.ProductInfo!;
    protected static ProductCatalogProjection.ProductEntry ByTitle(string title)
        => Catalogs.SelectMany(c => c.Products.Values).Single(p => (string?)Info(p.ProductID).Title == title);

    protected TestScreen Screen = null!;
    protected VNode View => Screen.Render();
    protected VNode G(string text, string kind) => Get(View, text, kind);
    /// <summary>
    /// Returns the first descendant that has a direct child carrying the title, which is the
    /// product's row.
    /// </summary>
    protected VNode RowOf(string title) => View.Descendants().First(n => n.Children.Any(c => c.Text == title));
}

public class ProductCatalogTests : ProductTest
{
    [Fact]
    public void NewCatalogIsSelectedThenEditedDisabledAndEnabled()
    {
        Screen = new();
        G("fas fa-plus", "icon").Click();
        G("Name", "input").Type("New");
        G("Start", "input").Type("2030-01-01");
        G("Apply", "button").Click();
        // Lookups that throw when missing double as assertions. The new catalog is expected to be
        // selected and to offer "New product".
        G("New", "dropdown");
        G("New product", "button");
        var c = Catalogs.Single();
        G("fas fa-pencil-alt", "icon").Click();
        G("Name", "input").Type("Renamed");
        G("End", "input").Type("2031-06-30");
        G("Apply", "button").Click();
        // The c entry read before the edit shows the new values, so edits are expected to update
        // it in place.
        Assert.Equal(new ProductCatalogInfo("Renamed", new(2030, 1, 1), new(2031, 6, 30)), c.Info);
        G("fas fa-pencil-alt", "icon").Click();
        G("Disable", "button").Click();
        Assert.True(c.IsDisabled);
        G("fas fa-pencil-alt", "icon").Click();
        G("Enable", "button").Click();
        Assert.False(c.IsDisabled);
    }

    [Fact]
    public void FirstEnabledIsPreselectedShowDisabledListsTheRest()
    {
        // With "Old" disabled and "Main" enabled, the screen is expected to preselect Main and
        // leave Old out of the dropdown.
        Application.Bus.Send(new DisableProductCatalog(NewCatalog("Old")));
        NewCatalog("Main");
        Screen = new();
        Assert.Null(G("Main", "dropdown").Find("Old"));
        G("Show disabled", "checkbox").Click();
        G("Old", "option");
    }

    [Fact]
    public void AnEmptyNameBlocksSaving()
    {
        Screen = new();
        G("fas fa-plus", "icon").Click();
        // A name of only whitespace counts as empty. Apply can be clicked but creates no catalog.
        G("Name", "input").Type(" ");
        G("Apply", "button").Click();
        Assert.Empty(Catalogs);
    }
}

public class ProductFormTests : ProductTest
{
    [Fact]
    public void ProductIsAddedWithAllFieldsAndCopiedUnderNewID()
    {
        var cat = NewCatalog("Main");
        var cup = NewProduct(cat, "Cup");
        Screen = new();
        G("New product", "button").Click();
        G("Title", "input").Type("Tea");
        G("Description", "input").Type("Green");
        G("Start", "input").Type("2030-01-01");
        G("End", "input").Type("2030-12-31");
        G("Do not allow discounts", "checkbox").Click();
        // "Add" creates a subproduct row, and Apply stays disabled until that row has a product
        // selected.
        G("Add", "button").Click();
        Assert.True(G("Apply", "button").Disabled);
        G("Cup", "option").Click();
        G("Quantity", "input").Type("2");
        G("Apply", "button").Click();
        var tea = ByTitle("Tea").ProductID;
        var i = Info(tea);
        Assert.Equal(("Green", new DateOnly(2030, 1, 1), new DateOnly(2030, 12, 31), true), ((string?)i.Description, i.Begin, i.End, i.UnDiscountable));
        // A quantity of 2 is saved as the subproduct ID repeated twice.
        Assert.Equal([cup, cup], i.SubProducts);
        Get(RowOf("Tea"), "far fa-copy", "icon").Click();
        G("Title", "input").Type("Tea 2");
        G("Apply", "button").Click();
        Assert.Equal("Tea", (string?)Info(tea).Title);
        Assert.Equal([cup, cup], ByTitle("Tea 2").Product.ProductInfo!.SubProducts);
    }

    [Fact]
    public void RepeatedSubProductsShowAsOneRowAndSaveExpanded()
    {
        var cat = NewCatalog("Main");
        var cup = NewProduct(cat, "Cup");
        var lid = NewProduct(cat, "Lid");
        var set = NewProduct(cat, "Set", cup, lid, cup);
        Screen = new();
        Get(RowOf("Set"), "fas fa-pencil-alt", "icon").Click();
        // The stored Cup, Lid, Cup is grouped into one row per product, in order of first
        // appearance, with quantities 2 and 1.
        Assert.Equal(["2", "1"], View.FindAll(n => n.Text == "Quantity").Select(n => n.Value));
        G("Title", "input").Type("Box");
        G("Apply", "button").Click();
        Assert.Equal(("Box", 3), ((string?)Info(set).Title, Catalogs[cat]!.Products.Count));
        // Saving expands the rows by group, so the order becomes Cup, Cup, Lid rather than the
        // original order. The count of 3 shows that no product was added.
        Assert.Equal([cup, cup, lid], Info(set).SubProducts);
    }

    [Fact]
    public void DisabledProductShowsUnderShowDisabledAndIsEnabled()
    {
        var tea = NewProduct(NewCatalog("Main"), "Tea");
        Screen = new();
        Get(RowOf("Tea"), "Disable", "button").Click();
        Assert.True(Catalogs[tea]!.IsDisabled);
        // A disabled product disappears from the list until "Show disabled" is on.
        Assert.Null(View.Find("Tea"));
        G("Show disabled", "checkbox").Click();
        Get(RowOf("Tea"), "Enable", "button").Click();
        Assert.False(Catalogs[tea]!.IsDisabled);
    }

    [Fact]
    public void AnEmptyTitleBlocksSaving()
    {
        NewCatalog("Main");
        Screen = new();
        G("New product", "button").Click();
        G("Title", "input").Type(" ");
        Assert.True(G("Apply", "button").Disabled);
    }
}

public class ProductPriceTests : ProductTest
{
    /// <summary>
    /// Registers a tax rate whose single entry shares its name and rate.
    /// </summary>
    static AggregateID<TaxRate> Rate(string name, decimal rate) => Send<TaxRate>(id => new RegisterTaxRate(id, new(name, [new(name, rate)], rate)));

    /// <summary>
    /// Builds a price form for a net-based price under the given rate, with no override.
    /// </summary>
    static PriceForm Price(AggregateID<TaxRate> rate) => new(new(ProductPriceDefinition.HasNet, rate, 0, 0), PriceDefinitionOverride.None);

    [Theory]
    [InlineData("Net", 100, 119, 107)]
    [InlineData("Gross", 119, 100, 111.21)]
    public void TheUntypedSideFollowsTheChosenRate(string typed, double amount, double other, double otherAt7)
    {
        var form = Price(Rate("VAT", 0.19m));
        Rate("Reduced", 0.07m);
        (decimal, decimal) Sides() => form.GetNewPrice() is var p && typed == "Net" ? (p.NetAmount, p.GrossAmount) : (p.GrossAmount, p.NetAmount);
        Get(form.Render(), typed, "input").Type($"{amount}");
        Assert.Equal(((decimal)amount, (decimal)other), Sides());
        Get(form.Render(), "Reduced (7.00 %)", "option").Click();
        // Gross 119 at 7 % gives net 119 / 1.07 = 111.214..., which is expected as 111.21, so
        // results keep two decimals.
        Assert.Equal(((decimal)amount, (decimal)otherAt7), Sides());
    }

    [Fact]
    public void ANegativePriceIsRefused()
    {
        // A default rate ID is enough here, because only the sign of the amount is checked.
        var form = Price(default);
        Get(form.Render(), "Net", "input").Type("-5");
        Assert.True(form.HasErrors);
    }

    [Fact]
    public void CharacteristicsCarryTheirPricedSurcharges()
    {
        Rate("VAT", 0.19m);
        var form = new CharacteristicsInfoForm(new([]), new(null));
        Get(form.Render(), "Add Characteristic", "button").Click();
        // v is rendered once and its nodes are typed into several times. The option list is
        // rendered again after the net surcharge is set.
        var v = form.Render();
        Get(v, "Characteristic", "input").Type("Size");
        var names = v.FindAll(n => n.Text == "Manifestation").ToArray();
        names[0].Type("S"); names[1].Type("L");
        v.FindAll(n => n.Text == "Net").Last().Type("2");
        form.Render().FindAll(n => n.Kind == "option").Last().Click();
        var c = Assert.Single(form.GetInfo().Characteristics);
        Assert.Equal(["Size", "S", "L"], c.Surcharges.Select(s => (string?)s.Title).Prepend((string?)c.Title));
        // S has no surcharge. L's net 2 under the only registered rate, 19 %, gives gross 2 × 1.19
        // = 2.38.
        Assert.Equal([0m, 2.38m], c.Surcharges.Select(s => s.Surcharge.GrossAmount));
    }
}
