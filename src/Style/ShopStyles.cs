/*
 * Gathers the rules of the shop style sets into one array for a given theme.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using System.Linq;
using DOM = ALBELOR.CSS.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Style;

public static class ShopStyles
{
	/// <summary>
	/// Each set is instantiated and its rules appended in the listed order; GridStyles and
	/// DiscountStyles are the ones given the theme.
	/// </summary>
	public static Rule[] GetRules(Theme theme) => 
		DOM.GetRulesOfType(new CheckoutStyles())
		.Concat(DOM.GetRulesOfType(new GridStyles(theme)))
		.Concat(DOM.GetRulesOfType(new ProductStyles()))
		.Concat(DOM.GetRulesOfType(new TaxRateStyles()))
		.Concat(DOM.GetRulesOfType(new DiscountStyles(theme)))
		.Concat(DOM.GetRulesOfType(new PaymentFeeStyles()))
		.Concat(DOM.GetRulesOfType(new CashRegisterStyles()))
		.Concat(DOM.GetRulesOfType(new PaymentFormStyles()))
		.Concat(DOM.GetRulesOfType(new AbStyles()))
		.Concat(DOM.GetRulesOfType(new PaymentStyles()))
		.Concat(DOM.GetRulesOfType(new SpecialEventStyles()))
		.ToArray();
}
