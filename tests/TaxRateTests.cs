/*
 * Checks the shop style sheet output and the tax-rate screens. The style test renders every rule
 * for a fixed two-colour theme and searches the joined CSS text. The tax-rate tests click and type
 * through the controller's rendered nodes and read the saved rates back from the tax-rate
 * projection, which starts empty in each test because ShopTest restarts the shop.
 */
using ALBELOR.ContextComponents.Shop.BC.TaxRate;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MUI;

namespace Shop.Tests;

public class StyleSheetTests
{
    [Fact]
    public void EveryShopStyleClassPrintsItsCssWithTheThemeColours()
    {
        // Rules are printed one per line and joined, so each assertion is a substring search over
        // the whole sheet.
        var css = string.Join("\n", ShopStyles.GetRules(new Theme("#123456", "#abcdef")).Select(r => r.ToString()));

        Assert.Contains(".CashRegisterStyles-RenderCashRegisterCard {", css);
        Assert.Contains(".SpecialEventStyles-TosLink {", css);
        Assert.Contains("width: 15rem;", css);
        // Themed: the tile border takes the background colour, a selected package the primary colour.
        Assert.Contains("border: 1px solid #abcdef;", css);
        Assert.Contains(".DiscountStyles-TsdPackage.Selected {", css);
        Assert.Contains("background-color: #123456;", css);
        // Nested selectors are resolved against their parent.
        Assert.Contains(".CheckoutStyles-CheckoutContainer > .CheckoutStyles-CartPartContainer > .CheckoutStyles-CartPart {", css);
    }
}

public class TaxRateTests : ShopTest
{
    /// <summary>
    /// Read again on each access, so each assertion sees the latest commands.
    /// </summary>
    private static TaxRateInfo[] Rates => Projection<TaxRateProjection>.Instance.Select(e => e.TaxRateInfo).ToArray();

    [Fact]
    public void ASingleTaxIsCreatedThroughTheListAndShownWithItsRate()
    {
        var screen = new TaxRateController();
        // Add opens the form within the same controller, so the screen is rendered again before
        // each lookup.
        Get(screen.Render(), "Add", "button").Click();
        var form = screen.Render();
        Get(form, "Name", "input").Type("VAT");
        // The percent is typed as shown and stored as a fraction: 19 becomes 0.19.
        Get(form, "Tax percent", "input").Type("19");
        Get(screen.Render(), "Apply", "button").Click();

        var rate = Assert.Single(Rates);
        Assert.Equal(("VAT", 0.19m), (rate.Name, rate.TaxRate));
        var list = screen.Render();
        Assert.NotNull(list.Find("VAT", "text"));
        Assert.Contains(list.Texts(), t => t.StartsWith("19.00"));
        // After saving, the controller is back on the list, which has no Apply button.
        Assert.Null(list.Find("Apply"));
    }

    [Fact]
    public void PartialTaxesAreSummedUnderTheGroupName()
    {
        var form = new TaxRateController.TaxRateForm();
        // Ticking partial tax adds part rows, here two, each with its own name and percent inputs
        // under the group's name.
        Get(form.Render(), "Is partial tax", "checkbox").Click();
        var view = form.Render();
        Get(view, "Name", "input").Type("Tourist tax");
        // Skip(1) drops the group's own Name input, so the names line up with the part rates.
        var names = view.FindAll(n => n.Kind == "input" && n.Text == "Name").Skip(1).ToArray();
        var rates = view.FindAll(n => n.Kind == "input" && n.Text == "Tax percent").ToArray();
        Assert.Equal(2, rates.Length);
        names[0].Type("City"); rates[0].Type("5");
        names[1].Type("State"); rates[1].Type("2.5");
        Assert.False(form.HasErrors);

        // Apply is run directly through a CommandAction instead of a button. The parts'
        // percentages are summed, 5 + 2.5 = 7.5 %, stored as 0.075 with both parts kept.
        new ALBELOR.UI.React.CommandAction(form.Apply()).Run();

        var rate = Assert.Single(Rates);
        Assert.Equal(("Tourist tax", 0.075m, 2), (rate.Name, rate.TaxRate, rate.Taxes.Length));
    }

    [Fact]
    public void EditingAnExistingRateChangesIt()
    {
        var screen = new TaxRateController();
        Get(screen.Render(), "Add", "button").Click();
        Get(screen.Render(), "Name", "input").Type("Reduced");
        Get(screen.Render(), "Tax percent", "input").Type("7");
        Get(screen.Render(), "Apply", "button").Click();

        Get(screen.Render(), "Reduced", "text").Click();
        var field = Get(screen.Render(), "Tax percent", "input");
        // The stored fraction 0.07 is shown back as a percent; the 0.## format hides trailing
        // zeros whatever scale the field uses.
        Assert.Equal("7", decimal.Parse(field.Value!).ToString("0.##"));
        field.Type("5");
        Get(screen.Render(), "Apply", "button").Click();

        // Editing replaces the rate rather than adding one, so a single entry of 0.05 remains.
        Assert.Equal(0.05m, Assert.Single(Rates).TaxRate);
    }

    [Theory]
    [InlineData("", "19")]
    [InlineData("VAT", "0")]
    public void AnEmptyNameOrARateOfZeroBlocksSaving(string name, string percent)
    {
        var screen = new TaxRateController();
        Get(screen.Render(), "Add", "button").Click();
        Get(screen.Render(), "Name", "input").Type(name);
        Get(screen.Render(), "Tax percent", "input").Type(percent);

        // Apply stays disabled and nothing reaches the projection.
        Assert.True(Get(screen.Render(), "Apply", "button").Disabled);
        Assert.Empty(Rates);
    }
}
