/*
 * Defines a single TaxPercent style, a 4.5-rem right-aligned cell so percentage values line up.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using static ALBELOR.CSS.DOM;


namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class TaxRateStyles
{
	public static Style TaxPercent;

	public Rule[] Rules => RuleSet(
		Def(TaxPercent,
			Width($"4.5{Unit.rem}"),
			TextAlign("right")
		)
	);
}
