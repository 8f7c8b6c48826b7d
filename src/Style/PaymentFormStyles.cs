/*
 * Styles the payment form: a 20-rem container, rows that reuse BasicStyles.W17C with baseline
 * alignment, dashed divider rows and a bold price column pushed to the right.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using static ALBELOR.CSS.DOM;


namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
public class PaymentFormStyles
{
    public static Style PaymentFormContainer;
    public static Style Amount;
    public static Style RowStyle;
    public static Style PaymentFormRow;
    public static Style PaymentFormDivider;
    public static Style PaymentFormPriceText;
    public static Style PaymentFormPrice;

	/// <summary>
	/// The price rule reaches an input nested two div levels below PaymentFormPrice so the amount
	/// in it lines up at the end; PaymentFormDivider reuses PaymentFormRow.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(PaymentFormContainer,
			Width($"20{Unit.rem}")
		),
		Def(RowStyle,
			MarginLeft($"0.5{Unit.rem}")
		),
		Def(Amount,
			MarginLeft("auto")
		),
		Def(PaymentFormPriceText,
			Width($"8{Unit.rem}")
		),
		Def(PaymentFormPrice,
			FontWeight("bolder"),
			MarginLeft("auto"),
			DirectChildDef("div",
				DirectChildDef("div",
					DirectChildDef("input",
						TextAlign("end")
					)
				)
			)
		),
		Def(PaymentFormDivider,
			PaymentFormRow,
			BorderBottom("1px dashed black"),
			Margin($"0.5{Unit.rem} 0")
		),
		Def(PaymentFormRow,
			BasicStyles.W17C,
			BasicStyles.AlignItemsBaseline
		)
	);
}
