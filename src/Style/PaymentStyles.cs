/*
 * Defines one bold, end-aligned TotalAmount style with a fixed 58.3-rem width for the payment
 * total.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using static ALBELOR.CSS.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class PaymentStyles
{
	public static Style TotalAmount;

	Rule[] Rules => RuleSet(
		Def(TotalAmount,
			Width("58.3rem"),
			FontWeight("bold"),
			TextAlign("end")
		)
	);
}
