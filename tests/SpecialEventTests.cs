/*
 * Drives the special-event admin screen and the public registration frontend through their
 * rendered node trees, then checks the results in the special-event projection. Products are set
 * up by sending catalog commands on the application bus, and events are opened directly with
 * OpenSpecialEvent wherever a test does not need the admin form. The admin tests subclass the
 * controller so the form offers only the host's products and English. The registration tests
 * subclass the frontend to format currency with two decimals, to price order items from the
 * product's own gross price, and to record whether checkout produced a command.
 */
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.BC.SpecialEvent;
using ALBELOR.ContextComponents.Shop.BC.SpecialEvent.Command;
using ALBELOR.ContextComponents.Shop.BC.TaxRate;
using ALBELOR.ContextComponents.Shop.BC.TaxRate.Command;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ES;
using ALBELOR.MUI;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;

namespace Shop.Tests;

/// <summary>
/// Product kind that keeps the price a product was added with, so the registration item form can
/// cast to it and read that price back.
/// </summary>
public record SpecialEventPriced(ProductPrice Price) : Product;

public abstract class SpecialEventTest : ShopTest
{
    /// <summary>
    /// A snapshot of the projection at call time, so it is read again after each command rather
    /// than held.
    /// </summary>
    protected static SpecialEventEntry[] Events => SpecialEventProjection.Instance.ToArray();
    /// <summary>
    /// The first node that reacts to clicks and has a direct child with exactly this text; First
    /// throws when nothing matches, which fails the test.
    /// </summary>
    protected static VNode Clickable(VNode root, string text) => root.FindAll(n => n.OnClick != null && n.Children.Any(c => c.Text == text)).First();
    /// <summary>
    /// A gross-defined price with the given tax rate, none by default, and a zero net field;
    /// Gross(10) is a 10.00 gross price without tax.
    /// </summary>
    protected static ProductPrice Gross(decimal g, AggregateID<TaxRate> t = default) => new(ProductPriceDefinition.HasGross, t, 0, g);

    /// <summary>
    /// Each product goes into its own new catalog, so repeated calls never share one.
    /// </summary>
    protected static AggregateID<Product> AddProduct(string title, decimal gross)
    {
        var (catalog, id) = (AggregateID<ProductCatalog>.Create(), AggregateID<Product>.Create());
        Application.Bus.Send(new AddProductCatalog(catalog, new("Events", default, default)));
        Application.Bus.Send(new AddProduct(catalog, id, new SpecialEventPriced(Gross(gross)) { ProductInfo = new(title, null, [], default, default, false) }));
        return id;
    }
    protected static SpecialEventInfo Info(string? title, string? site) => SpecialEventInfo.Default() with { Title = title, SiteIdentity = site };
    protected static void Open(SpecialEventInfo info) => Application.Bus.Send(new OpenSpecialEvent(AggregateID<SpecialEvent>.Create(), info));
}

public class SpecialEventAdminTests : SpecialEventTest
{
    /// <summary>
    /// Controller whose event form offers only the products in Products and a single language, so
    /// the option lists are predictable.
    /// </summary>
    private class Host : BaseSpecialEventController
    {
        public AggregateID<Product>[] Products = [];
        protected override BaseSpecialEventForm GetSpecialEventForm(SpecialEventEntry entry) => new EventForm(entry, this);

        private class EventForm(SpecialEventEntry e, Host h) : BaseSpecialEventForm(e)
        {
            protected override IEnumerable<Languages> Languages => [ALBELOR.MUI.Languages.en];
            public override IEnumerable<AggregateID<Product>> GetProducts(EventType eventType) => h.Products;
        }
    }

    private readonly Host Screen = new();
    /// <summary>
    /// Header and body are rendered fresh on every call, so each lookup sees the state left by the
    /// previous action.
    /// </summary>
    private VNode V() => DOM.Div(Screen.RenderHeader(), Screen.Render());
    private void Type(string label, string text) => Get(V(), label, "input").Type(text);
    private void Click(string text, string? kind = null) => Get(V(), text, kind).Click();
    /// <summary>
    /// Finds the first node with a direct child showing the heading, which is the section, and
    /// clicks its Add button; the null-forgiving operator turns a missing button into an exception.
    /// </summary>
    private void AddIn(string heading) => V().FindAll(n => n.Children.Any(c => c.Text == heading)).First().Find("Add", "button")!.Click();

    /// <summary>
    /// Fills in the minimum an event needs to pass validation: a title, one related product, and
    /// one manager with all four contact fields. The theory below checks that Apply is enabled
    /// right after this.
    /// </summary>
    private void NewEvent()
    {
        Screen.Products = [AddProduct("Lunch", 5)];
        Click("Add event");
        Type("Title", "Summer camp");
        AddIn("Related products");
        Click("Lunch", "option");
        AddIn("Event managers");
        foreach (var (field, text) in new[] { ("First name", "Ada"), ("Last name", "Lovelace"), ("Email", "ada@x.org"), ("Phone number", "1") }) Type(field, text);
    }

    [Fact]
    public void AnEventIsAddedDisabledAndEnabled()
    {
        NewEvent();
        Type("Gross", "25");
        Type("Site identity", "summer");
        Click("Optional", "option");
        Type("Quantity", "2");
        AddIn("Event days");
        Type("Date", "2030-07-01");
        Type("Start", "10:00");
        Type("Duration", "01:30");
        // Applying the form sends the command that puts the event into the projection read by
        // Events.
        Click("Apply");

        var e = Assert.Single(Events).Info;
        Assert.Equal(("Summer camp", "summer", 25M, "ada@x.org"), (e.Title!.Text, e.SiteIdentity, e.RegistrationFee.Gross, e.EventManagers.Single().EmailAddress));
        Assert.Equal(new EventProduct(Screen.Products[0], IncludeOption.Optional, 2, null, null, false), e.Products.Single());
        Assert.Equal((new DateOnly(2030, 7, 1), new EventTime(new(10, 0), new(1, 30, 0))), (e.EventDays.Single().Date, e.EventDays[0].EventTimes.Single()));

        // Disabling removes the event from the list; it reappears only once Show disabled is
        // ticked, where Enable restores it.
        Get(Clickable(V(), "Summer camp"), "Disable").Click();
        Assert.True(Events[0].IsDisabled);
        Assert.Null(V().Find("Summer camp"));
        Click("Show disabled", "checkbox");
        Get(Clickable(V(), "Summer camp"), "Enable").Click();
        Assert.False(Events[0].IsDisabled);
    }

    [Fact]
    public void AnEventIsFoundEditedWithAKnownManagerAndCopied()
    {
        var ada = new EventManager("Ada", "Lovelace", "ada@x.org", "1", EventNotificationType.Email);
        Open(Info("Camp", "camp") with { EventManagers = [ada] });
        Open(Info("Fair", "fair"));
        // Copying keeps the managers but leaves the site identity empty, so the copy's
        // SiteIdentity is null and the count rises to three.
        Get(Clickable(V(), "Camp"), "Copy").Click();
        Type("Title", "Camp copy");
        Click("Apply");
        var copy = Events.Single(e => e.Info.Title!.Text == "Camp copy").Info;
        Assert.Equal((3, null, ada), (Events.Length, copy.SiteIdentity, copy.EventManagers.Single()));

        // The search filters the list by title, so with fai only Fair remains.
        Type("Search", "fai");
        Assert.Null(V().Find("Camp"));
        Clickable(V(), "Fair").Click();
        Type("Title", "Fair 2");
        // The editor has a second Search field for picking an existing manager; typing part of the
        // last name and clicking the match reuses that manager record unchanged.
        V().FindAll(n => n.Text == "Search").Last().Type("love");
        Clickable(V(), "Ada").Click();
        Click("Apply");
        Assert.Equal(ada, Events.Single(e => e.Info.Title!.Text == "Fair 2").Info.EventManagers.Single());
    }

    [Theory]
    [InlineData("First name", "")]
    [InlineData("Quantity", "0")]
    public void AnEmptyManagerNameOrAQuantityBelowOneBlocksApply(string field, string text)
    {
        NewEvent();
        Assert.False(Get(V(), "Apply").Disabled);
        Type(field, text);
        Assert.True(Get(V(), "Apply").Disabled);
    }
}

public class SpecialEventRegistrationTests : SpecialEventTest
{
    /// <summary>
    /// Frontend for the given site identity in English; Passed is true when the base Apply returned
    /// a command, that is when checkout got through validation.
    /// </summary>
    private class Registration(string site, bool net = false) : BaseSpecialEventFrontend(site, Languages.en, () => { })
    {
        public bool Passed;
        protected override bool UseNetPrices => net;
        protected override string ToCurrencyString(decimal value) => value.ToString("0.00");
        protected override EventProductForm GetProductForm(EventProduct p) => new Item(p);
        protected override CommandAction Apply() { var a = base.Apply(); Passed = a != null; return a; }

        private class Item(EventProduct p) : EventProductForm(p)
        {
            /// <summary>
            /// One order item per product line, valued at the product's price summed Quantity
            /// times, so Lunch at 6 with quantity 2 gives 12.
            /// </summary>
            public override IEnumerable<OrderItem> GetResultingOrderItems() => [new ProductOrderItem(AggregateID<OrderItem>.Create(), Entry.ProductID, Quantity.Value,
                new ValueInfo(Enumerable.Repeat(PriceInfo.FromProductPrice(((SpecialEventPriced)ProductEntry.Product).Price), Quantity.Value).Sum()))];
        }
    }

    private const string Tos = "I have read and accept the terms of service";

    // The amount beside each title in the price rows, "-" where there is none.
    private static string Amounts(VNode view, params string[] titles) => string.Join(" ", titles.Select(title => view.FindAll(n => n.Kind == "row"
        && n.Children.Count == 2 && n.Children[0].Text == title && n.Children[1].Kind == "text").FirstOrDefault()?.Children[1].Text ?? "-"));

    [Fact]
    public void TheEventIsFoundByItsSiteIdentityAndChecksOut()
    {
        // Events are looked up by site identity regardless of case: summer-camp finds the event
        // stored as Summer-Camp, not the one without a site identity.
        Open(Info("Copy", null));
        Open(Info("Camp", "Summer-Camp") with
        {
            EventDays = [new(new(2030, 7, 1), [new(new(10, 0), TimeSpan.FromMinutes(90))])], EventDescription = "By the lake", RegistrationFee = Gross(10),
            Products = [new(AddProduct("Lunch", 6), IncludeOption.MandatoryIncluded, 2, null, null, true), new(AddProduct("Boat", 9), IncludeOption.Optional, 1, "Boat trip", null, false)]
        });

        // Without a site identity there is nothing to render.
        Assert.Null(new Registration(null!).Render());
        var r = new Registration("summer-camp");
        var view = r.Render();
        Get(view, "Camp", "h2");
        Assert.Empty(new[] { "07/01/2030", "10:00 - 11:30", "By the lake", "Included products:", "Optional products:", "Boat trip", "terms of service" }.Except(view.Texts()));
        // Only included products count: the fee of 10 plus Lunch at 2 × 6 = 12 gives 22. The
        // optional boat is left out, and without a tax rate there is no VAT row.
        Assert.Equal("10.00 12.00 22.00 -", Amounts(view, "Registration fee", "Lunch", "Total:", "Vat amount:"));

        foreach (var field in new[] { "First name", "Last name", "Email" }) Get(r.Render(), field, "input").Type("x");
        view = r.Render();
        // Checkout stays hidden while any required field is empty, and the error is shown under
        // the empty field.
        Assert.Equal(("Must not be empty", null), (Get(view, "Phone number", "input").Children.Single().Text, view.Find("Checkout")));
        Get(view, "Phone number", "input").Type("x");
        Clickable(r.Render(), "Checkout").Click();
        view = r.Render();
        // Checking out without accepting the terms produces no command, marks the terms checkbox
        // with DangerText and hides Checkout again.
        Assert.Equal((false, "DangerText", null), (r.Passed, Get(view, Tos, "checkbox").Style?.Name, view.Find("Checkout")));
        Get(view, Tos, "checkbox").Click();
        Clickable(r.Render(), "Checkout").Click();
        Assert.True(r.Passed);
    }

    [Theory]
    [InlineData(false, true, "11.90 - 1.90 22.90")]
    [InlineData(true, true, "10.00 21.00 1.90 22.90")]
    [InlineData(true, false, "10.00 - - 21.00")]
    public void OptionalProductsStartUnselectedAndTotalsAddTheFee(bool net, bool taxed, string amounts)
    {
        // A 19 % rate used only for the fee in the taxed cases; the products stay untaxed.
        var tax = AggregateID<TaxRate>.Create();
        Application.Bus.Send(new RegisterTaxRate(tax, new("VAT", [], 0.19M)));
        // One product per IncludeOption value in enum order, priced 1, 2, 4 and 8 by position. A
        // gross fee of 11.90 at 19 % is 10.00 net plus 1.90 VAT, giving a total of 11.90 + 1 + 2 +
        // 8 = 22.90, or 21.00 without tax. The net view shows the fee as 10.00 and a net sum of
        // 21.00.
        Open(Info(null, "camp") with { RegistrationFee = taxed ? Gross(11.90M, tax) : Gross(10),
            Products = [.. Enum.GetValues<IncludeOption>().Select((o, i) => new EventProduct(AddProduct(o.ToString(), 1 << i), o, 1, null, null, true))] });
        var r = new Registration("camp", net);
        var view = r.Render();
        Assert.Equal(amounts, Amounts(view, "Registration fee", "Net amount:", "Vat amount:", "Total:"));
        // The third option's product, priced 4, shows no amount and is left out of the totals
        // above.
        Assert.Equal("1.00 2.00 - 8.00", Amounts(view, Enum.GetNames<IncludeOption>()));
        // Ticking the first unlabelled checkbox selects that product and raises the total by 4,
        // for example from 22.90 to 26.90; amounts[^5..] takes the expected total from the end of
        // the inline data.
        view.FindAll(n => n.Kind == "checkbox" && n.Text == null).First().Click();
        Assert.Equal((decimal.Parse(amounts[^5..]) + 4).ToString("0.00"), Amounts(r.Render(), "Total:"));
    }
}
