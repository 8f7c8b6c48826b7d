using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using static ALBELOR.CSS.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

/// <summary>
/// Account balance and payment list rules: amounts right-aligned, credits green and debits red.
/// </summary>
[CSS]
class AbStyles
{
	public static Style BalanceChangeValue;
	public static Style Credit;
	public static Style Debit;

	public Rule[] Rules => RuleSet(
		Def(BalanceChangeValue,
			Width($"8{Unit.rem}"),
			TextAlign("right")
		),
		Def(Credit,
			Color("green")
		),
		Def(Debit,
			Color("red")
		)
	);
}
