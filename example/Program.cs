// The host's part: start the shop, gather the style sheet, open the tax-rate screen and create a
// rate through its form.
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.MUI;

ShopContext.Start();
var styleSheet = string.Join("\n", ShopStyles.GetRules(new Theme("#1565c0", "#fafafa")).Select(r => r.ToString()));
Console.WriteLine($"Style sheet: {styleSheet.Length} characters");

var screen = new TaxRateController();
Console.WriteLine("Tax rates before:");
Console.WriteLine(screen.Render());

screen.Render().Find("Add", "button")!.Click();
var form = screen.Render();
form.Find("Name", "input")!.Type("VAT");
form.Find("Tax percent", "input")!.Type("19");
screen.Render().Find("Apply", "button")!.Click();

Console.WriteLine("Tax rates after:");
Console.WriteLine(screen.Render());
