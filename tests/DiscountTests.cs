/*
 * Drives the discount, price-modification and expiration-rule screens by finding nodes in their
 * rendered trees by text and kind, clicking and typing into them, then checks what the projections
 * hold. Every step calls View() or Render() again, so each lookup sees the state the previous
 * action left. The shared base class adds a row finder and a helper that registers one catalog and
 * one product over the application bus. The expiration tests also compute dates straight from rule
 * definitions, where each step starts from the date the step before produced.
 */
using System.Globalization;
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.BC.Discount;
using ALBELOR.ContextComponents.Shop.BC.ExpirationDate;
using ALBELOR.ContextComponents.Shop.BC.Modification;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ES;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;

namespace Shop.Tests;

public abstract class DiscountTest : ShopTest
{
    /// <summary>
    /// Matches every clickable node that has some descendant with the text and takes the first;
    /// First() throws when nothing matches, so a missing row fails the test here.
    /// </summary>
    protected static VNode Row(VNode root, string text) => root.FindAll(n => n.OnClick != null && n.Find(text) != null).First();

    /// <summary>
    /// Registers a catalog named "Food" and a product named "Apple" under fresh IDs, and returns
    /// the product ID. The tests later pick these names from the "Apple" and "Food" options.
    /// </summary>
    protected static AggregateID<Product> AddApple()
    {
        var (c, p) = (AggregateID<ProductCatalog>.Create(), AggregateID<Product>.Create());
        Application.Bus.Send(new AddProductCatalog(c, new("Food", default, default)));
        Application.Bus.Send(new AddProduct(c, p, new() { ProductInfo = new("Apple", null, [], default, default, false) }));
        return p;
    }
}

public class DiscountTests : DiscountTest
{
    private readonly DiscountController Screen = new();
    /// <summary>
    /// Wraps the header and the list in one div so that a single search covers both. The formatter
    /// prefixes the currency and keeps two decimals, so 20 renders as "EUR 20.00".
    /// </summary>
    private VNode View() => new("div", null, null, [Screen.RenderHeader(), Screen.Render(a => $"EUR {a:0.00}")]);
    /// <summary>
    /// Assert.Single fails unless exactly one enabled discount exists, so every read through Stored
    /// also checks that an edit replaced the discount rather than adding a second one.
    /// </summary>
    private static DiscountInfo Stored => Assert.Single(DiscountProjection.Instance.EnabledDiscounts).Info;

    [Fact]
    public void ADiscountIsAddedListedEditedAndClosed()
    {
        var apple = AddApple();
        Get(View(), "Add discount").Click();
        Get(View(), "Group", "input").Type("Summer");
        Get(View(), "Title", "input").Type("Sale");
        Get(View(), "Activation code", "input").Type("SUN");
        Get(View(), "Relative reduction", "checkbox").Click();
        Get(View(), "Reduction", "input").Type("20");
        Get(View(), "End", "input").Type("2099-01-31");
        Get(View(), "Apple", "option").Click();
        Get(View(), "Apply", "button").Click();

        // The 20 typed with the relative checkbox set is expected to be stored as the fraction
        // 0.2m, and to be listed as "20.00%".
        Assert.Equal(("Summer", "Sale", "SUN", 0.2m, new DateOnly(2099, 1, 31)),
            (Stored.Group, (string?)Stored.Title, Stored.CouponInfo?.ActivationCode, Stored.Reduction.ReductionValue, Stored.EndDate));
        Assert.IsType<RelativeReduction>(Stored.Reduction);
        Assert.Equal(apple, Assert.Single(((DiscountProductRestriction)Stored.Discountable).Products).ProductID);
        Assert.NotNull(View().Find("20.00%", "text"));

        // Clicking the row reopens the editor, which turns the stored 0.2 back into "20.00" for
        // display.
        Row(View(), "Sale").Click();
        Assert.Equal("20.00", Get(View(), "Reduction", "input").Value);
        // After switching to absolute, the same field value of 20 is expected to be stored as
        // AbsoluteReduction(20), which the formatter lists as "EUR 20.00".
        Get(View(), "Absolute reduction", "checkbox").Click();
        Get(View(), "Product catalogs", "text").Click();
        Get(View(), "Food", "option").Click();
        Get(View(), "Apply", "button").Click();

        Assert.Equal(new AbsoluteReduction(20m), Stored.Reduction);
        Assert.IsType<DiscountProductCatalogRestriction>(Stored.Discountable);
        Assert.NotNull(View().Find("EUR 20.00", "text"));
        Get(View(), "Remove", "button").Click();
        Assert.Empty(DiscountProjection.Instance.EnabledDiscounts);
        // Once nothing is enabled, the list part of the screen renders null rather than an empty
        // node.
        Assert.Null(Screen.RenderDiscounts(a => ""));
    }

    /// <summary>
    /// Each row breaks a single rule. Row one has an empty title. Row two ends one day before the
    /// 2024-05-10 start. Row three opens the Products tab but selects no product. Rows one and
    /// three reuse the start date as the end date, so their date pairs differ from row two's by
    /// exactly one day.
    /// </summary>
    [Theory]
    [InlineData("", "2024-05-10", "Everything")]
    [InlineData("Sale", "2024-05-09", "Everything")]
    [InlineData("Sale", "2024-05-10", "Products")]
    public void AnEmptyTitleAnEndBeforeTheStartOrNoProductsBlockSaving(string title, string end, string tab)
    {
        AddApple();
        Get(View(), "Add discount").Click();
        Get(View(), "Title", "input").Type(title);
        Get(View(), "Start", "input").Type("2024-05-10");
        Get(View(), "End", "input").Type(end);
        Get(View(), tab, "text").Click();

        Assert.True(Get(View(), "Apply", "button").Disabled);
    }
}

public class ModificationTests : DiscountTest
{
    private readonly ModificationController Screen = new();
    private VNode View() => new("div", null, null, [Screen.RenderHeader(), Screen.Render(a => $"EUR {a:0.00}")]);
    /// <summary>
    /// As with discounts, Assert.Single makes each read also check that exactly one enabled
    /// modification exists.
    /// </summary>
    private static ModificationInfo Stored => Assert.Single(ModificationProjection.Instance.EnabledModifications).Info;

    [Fact]
    public void ADiscountModificationWithATimeWindowIsAddedListedEditedAndClosed()
    {
        Get(View(), "Add discount").Click();
        Get(View(), "Title", "input").Type("Happy hour");
        Get(View(), "Activation code", "input").Type("HH");
        Get(View(), "Relative reduction", "checkbox").Click();
        Get(View(), "Reduction", "input").Type("15");
        // "Add" creates an auto-application restriction row. Its time window is typed as hours and
        // minutes, so "01:30" is expected to become 90 minutes.
        Get(View(), "Add", "button").Click();
        Get(View(), "Time window", "input").Type("01:30");
        Get(View(), "Allow in frontend", "checkbox").Click();
        Get(View(), "Everything", "text").Click();
        Get(View(), "Apply", "button").Click();

        var info = Assert.IsType<DiscountModificationInfo>(Stored);
        Assert.Equal(("Happy hour", "HH"), ((string?)info.Title, info.CouponInfo?.ActivationCode));
        Assert.Equal(new RelativeAlteration(0.15m, ModificationType.Discount), info.Alteration);
        // Assert.Single also proves that exactly one restriction was stored from the single row
        // added.
        Assert.Equal(new AutoApplicationTimeRestriction(TimeSpan.FromMinutes(90), false, true), Assert.Single(info.AutoApplicationRestrictions));
        Assert.IsType<DiscountEverything>(info.Modifyable);
        Assert.NotNull(View().Find("15.00%", "text"));

        Row(View(), "Happy hour").Click();
        // Reopening the entry shows the 0.15 alteration as "15.00" and the 90-minute span as
        // "01:30" again.
        Assert.Equal(("15.00", "01:30"), (Get(View(), "Reduction", "input").Value, Get(View(), "Time window", "input").Value));
        Get(View(), "Title", "input").Type("Late hour");
        Get(View(), "Apply", "button").Click();
        Assert.Equal("Late hour", (string?)Stored.Title);
        Row(View(), "Late hour").Click();
        // An unparseable window disables Apply. Typing a valid value afterwards makes saving
        // possible again.
        Get(View(), "Time window", "input").Type("abc");
        Assert.True(Get(View(), "Apply", "button").Disabled);
        Get(View(), "Time window", "input").Type("03:00");
        Get(View(), "Apply", "button").Click();
        // The edited window replaces the old restriction instead of adding a second one, which is
        // why Assert.Single still holds.
        Assert.Equal(TimeSpan.FromHours(3), ((AutoApplicationTimeRestriction)Assert.Single(Stored.AutoApplicationRestrictions)).TimeSpan);

        Get(View(), "Remove", "button").Click();
        Assert.Empty(ModificationProjection.Instance.EnabledModifications);
    }

    [Fact]
    public void AFeeIsStoredAsAFeeAndAZeroTimeWindowIsDropped()
    {
        // The fee form labels its amount "Fee". A restriction row is added but its window is never
        // typed, so it stays at zero; the test expects it to be left out of the stored
        // restrictions.
        Get(View(), "Add fee").Click();
        Get(View(), "Title", "input").Type("Service");
        Get(View(), "Fee", "input").Type("2.5");
        Get(View(), "Add", "button").Click();
        Get(View(), "Apply", "button").Click();

        var info = Assert.IsType<FeeModificationInfo>(Stored);
        // The 2.5 typed is stored as an absolute fee alteration and listed through the formatter
        // as "EUR 2.50".
        Assert.Equal(new AbsoluteAlteration(2.5m, ModificationType.Fee), info.Alteration);
        Assert.IsType<FeeWithoutRestriction>(info.Modifyable);
        Assert.Empty(info.AutoApplicationRestrictions);
        Assert.NotNull(View().Find("EUR 2.50", "text"));
    }
}

public class ExpirationDateTests : DiscountTest
{
    /// <summary>
    /// Formats with the current culture's short date pattern, so expected values match the screen's
    /// output whatever culture the tests run under.
    /// </summary>
    private static string D(int y, int m, int d) => new DateOnly(y, m, d).ToString("d");

    [Fact]
    public void ARuleWithEveryKindOfStepIsCreatedTestedReorderedAndMadeDefault()
    {
        var screen = new ExpirationDateController();
        Get(screen.Render(), "Add", "button").Click();
        Get(screen.Render(), "Title", "input").Type("Voucher");
        Get(screen.Render(), "Years", "button").Click();
        Get(screen.Render(), "Months", "button").Click();
        // Clicks the last button labelled "Add" in the tree, which is a different one from the
        // first "Add" clicked above.
        screen.Render().FindAll(n => n.Text == "Add" && n.Kind == "button").Last().Click();
        Get(screen.Render(), "Issuance date", "input").Type("2024-01-15");
        // Traced with the flags false: 2024-01-15 plus one year gives 2025-01-31, then plus one
        // month gives 2025-02-28.
        Assert.NotNull(screen.Render().Find($"Expiration date: {new DateOnly(2025, 2, 28)}", "text"));

        Get(screen.Render(), "Abs month", "button").Click();
        // MonthNames is zero-based, so index 11 is the twelfth month, named in the current
        // culture.
        Get(screen.Render(), DateTimeFormatInfo.CurrentInfo.MonthNames[11], "option").Click();
        Get(screen.Render(), "Abs date", "button").Click();
        Get(screen.Render(), "Date", "input").Type("2099-06-15");
        Get(screen.Render(), "Use as ticket default", "checkbox").Click();
        Get(screen.Render(), "Apply", "button").Click();

        var rule = ExpirationDateProjection.Instance.TicketDefault!.Info;
        Assert.Equal<IExpirationDefinition>([new RelativeYearExpiration(1, false), new RelativeMonthExpiration(1, false),
            new AbsoluteMonthExpiration(12, 0), new AbsoluteDateExpiration(new(2099, 6, 15))], rule.ExpirationDefinitions);
        Assert.NotNull(Row(screen.Render(), "Voucher").Find(D(2099, 6, 15)));

        Row(screen.Render(), "Voucher").Click();
        // Each step has its own Up and Down node, selected by index. Order starts as years,
        // months, abs month, date. Up on step 3 gives years, months, date, abs month. Down on step
        // 0 gives months, years, date, abs month. Down on step 1 gives months, date, years, abs
        // month.
        Move(screen, "Up", 3);
        Move(screen, "Down", 0);
        Move(screen, "Down", 1);
        Get(screen.Render(), "Use as voucher default", "checkbox").Click();
        Get(screen.Render(), "Apply", "button").Click();

        // Months, date, years, month: 15 Jun 2099, 30 Jun 2100, 31 Dec 2100.
        Assert.NotNull(Row(screen.Render(), "Voucher").Find(D(2100, 12, 31)));
        // Both defaults are expected to point at the same projection entry, not at two copies of
        // it.
        Assert.Same(ExpirationDateProjection.Instance.TicketDefault, ExpirationDateProjection.Instance.VoucherDefault);
    }

    /// <summary>
    /// ElementAt throws when fewer nodes carry the text, so a wrong step index fails the test
    /// immediately.
    /// </summary>
    private static void Move(ExpirationDateController s, string way, int step) => s.Render().FindAll(n => n.Text == way).ElementAt(step).Click();

    /// <summary>
    /// Read from the rows: a capital letter keeps the day and clamps it to the month's end, as in
    /// 2024-01-31 M1 giving 2024-02-29. A lower-case letter lands on the last day of the month, as
    /// in 2024-01-15 y1 giving 2025-01-31. A "d" step replaces the date outright. In "d2030-06-15
    /// Y1 m1", the steps run 2030-06-15, then 2031-06-15, then 2031-07-31.
    /// </summary>
    [Theory]
    [InlineData("2024-02-29", "Y1", "2025-02-28")]
    [InlineData("2024-01-15", "y1", "2025-01-31")]
    [InlineData("2024-01-31", "M1", "2024-02-29")]
    [InlineData("2024-01-15", "m13", "2025-02-28")]
    [InlineData("2024-10-15", "a12+0", "2024-12-31")]
    [InlineData("2024-10-15", "a12+3", "2025-12-31")]
    [InlineData("2024-10-15", "a10+0", "2024-10-31")]
    [InlineData("2024-10-15", "d2030-01-01", "2030-01-01")]
    [InlineData("2024-10-15", "d2030-06-15 Y1 m1", "2031-07-31")]
    [InlineData("2024-10-15", "m1 Y1 d2030-06-15", "2030-06-15")]
    public void EachStepStartsFromTheDateTheStepBeforeGave(string issued, string steps, string expected)
    {
        // The first character picks the step type, and its case sets the flag. An "a" step holds
        // two numbers separated by "+". Anything else is parsed as a date after the first
        // character. int.Parse and DateOnly.Parse throw on malformed input.
        IExpirationDefinition Step(string s) => s[0] switch
        {
            'y' or 'Y' => new RelativeYearExpiration(int.Parse(s[1..]), s[0] == 'Y'),
            'm' or 'M' => new RelativeMonthExpiration(int.Parse(s[1..]), s[0] == 'M'),
            'a' => new AbsoluteMonthExpiration(int.Parse(s[1..s.IndexOf('+')]), int.Parse(s[(s.IndexOf('+') + 1)..])),
            _ => new AbsoluteDateExpiration(DateOnly.Parse(s[1..]))
        };
        // Steps are separated by single spaces and keep their order, which matters because each
        // step starts from the previous result.
        var rule = new ExpirationDateInfo("R", steps.Split(' ').Select(Step).ToArray());
        Assert.Equal(DateOnly.Parse(expected), rule.GetExpirationDate(DateOnly.Parse(issued)));
    }
}
