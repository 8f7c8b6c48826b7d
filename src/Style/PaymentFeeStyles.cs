/*
 * Defines two styles for the payment-fee rows: TestFeeRow reuses the card sub-child and baseline
 * alignment, and DeleteIconWrapper centers its icon on the cross axis.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using ALBELOR.ContextComponents.Shop.BC;
using static ALBELOR.CSS.DOM;


namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class PaymentFeeStyles
{
	public static Style TestFeeRow;
	public static Style DeleteIconWrapper;

	public Rule[] Rules => RuleSet(
		Def(TestFeeRow,
			BasicStyles.CardSubChild,
			BasicStyles.AlignItemsBaseline
		),
		Def(DeleteIconWrapper,
			AlignSelf("center")
		)
	);
}
