/*
 * Lays out the checkout screen as two halves side by side, a cart column and a picker area, and
 * adds the styles for order items, single prices, the total and error text.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using ALBELOR.ContextComponents.Shop.BC;
using static ALBELOR.CSS.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class CheckoutStyles
{
	public static Style CheckoutContainer;
	public static Style CartPartContainer;
	public static Style CartPart;
	public static Style PickerPart;
	public static Style OrderItem;
	public static Style DeleteBtnPriceRow;
	public static Style ErrorMessage;
	public static Style SinglePrice;
	public static Style AmountAndButtonRow;
	public static Style TotalAmount;

	/// <summary>
	/// The child selectors under CheckoutContainer give CartPartContainer and PickerPart half the
	/// width and full height each; the cart half is a flex column whose CartPart scrolls on its
	/// own, and PickerPart is relative so absolutely positioned content inside it is placed against
	/// it.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(CheckoutContainer,
			Height("100%"),
			Width("100%"),
			Def($"& > .{CartPartContainer}, & > .{PickerPart}",
				Width("50%"),
				Height("100%")),
			Def($"& > .{CartPartContainer}",
				Display("flex"),
				FlexFlow("column"),
				Def($"& > .{CartPart}",
					OverflowY("auto"))),
			Def($"& > .{PickerPart}",
				Position("relative"))
		),
		Def(TotalAmount,
			FontSize("1.2rem"),
			FontWeight("bold"),
			MarginLeft("1rem")
		),
		Def(AmountAndButtonRow,
			AlignItems("baseline")
		),
		Def(OrderItem,
			BasicStyles.CardChild,
			Margin($"0.25{Unit.rem} 1{Unit.rem}"),
			Position("relative"),
			Width("unset")
		),
		Def(DeleteBtnPriceRow,
			MarginLeft("auto"),
			MarginRight($"0.5{Unit.rem}"),
			MarginTop($"0.5{Unit.rem}")
		),
		Def(ErrorMessage,
			Color("red")
		),
		Def(SinglePrice,
			Width($"5{Unit.rem}"),
			TextAlign("right"),
			PaddingRight($"0.2{Unit.rem}"),
			PaddingTop($"0.2{Unit.rem}")
		)
	);
}
