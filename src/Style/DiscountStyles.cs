/*
 * Defines the styles for the discount screens: coupon entry cards with their text, date and amount
 * cells, the coupon form, discountable product rows and TsdPackage. The constructor stores the
 * theme, which the selected TsdPackage reads for its colors, so the class is created with a theme,
 * as ShopStyles.GetRules does.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using ALBELOR.ContextComponents.Shop.BC;
using static ALBELOR.CSS.DOM;


namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
public class DiscountStyles
{
	/// <summary>
	/// Set once by the constructor and read when Rules is built.
	/// </summary>
	readonly Theme CurrentTheme;

	public static Style CouponFormContainer;
	public static Style CouponListContainer;
	public static Style CouponEntry;
	public static Style ModificationText;
	public static Style CouponEntryText;
	public static Style BigCouponEntryText;
	public static Style CouponEntryDate;
	public static Style CouponEntryAmount;
	public static Style CheckboxRow;
	public static Style TsdPackage;
	public static Style DiscountableFormContainer;
	public static Style DiscountableProductRow;
	public static Style RemoveIconWrapper;
	public static Style AutomaticDiscountHeadlineRow;
	/// <summary>
	/// Shared width of a coupon entry card, 30 rem; BigCouponEntryText takes half of it.
	/// </summary>
	static Unit EntryWidth = Unit.Rem(30);

	internal DiscountStyles(Theme currentTheme) => CurrentTheme = currentTheme;

	/// <summary>
	/// ModificationText is reused by CouponEntryText and BigCouponEntryText, so changes to its
	/// padding or ellipsis overflow reach both; TsdPackage stays light gray until it also carries
	/// MarkerStyles.Selected, when background and border switch to the theme's primary color.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(CouponEntry,
			BasicStyles.SelectableCardChild,
			Width((string)EntryWidth)
		),
		Def(AutomaticDiscountHeadlineRow,
			MarginTop($"1{Unit.rem}"),
			BasicStyles.AlignItemsBaseline,
			PaddingLeft($"0.5{Unit.rem}")
		),
		Def(CouponFormContainer,
			BasicStyles.CardChild,
			Width("fit-content"),
			Padding($"1{Unit.rem}"),
			MarginLeft($"2{Unit.rem}")
		),
		Def(RemoveIconWrapper,
			MarginLeft("auto"),
			BasicStyles.WidthFitContent,
			Height("fit-content")
		),
		Def(CouponListContainer,
			Width($"20{Unit.rem}"),
			Padding($"1{Unit.rem}"),
			Width("fit-content")
		),
		Def(CheckboxRow,
			Margin($"0.5{Unit.rem} 0")
		),
		Def(DiscountableFormContainer,
			BasicStyles.CardChild,
			Padding($"0.5{Unit.rem}"),
			MarginTop($"1{Unit.rem}"),
			MarginBottom($"2{Unit.rem}")
		),
		Def(DiscountableProductRow,
			BasicStyles.CardSubChild,
			MarginTop($"0.5{Unit.rem}")
		),
		Def(TsdPackage,
			BackgroundColor("lightgray"),
			BorderColor("lightgray"),
			Color("white"),
			BorderRadius($"0.25{Unit.rem}"),
			Padding($"0.5{Unit.rem}"),
			AndDef(MarkerStyles.Selected,
				BackgroundColor(CurrentTheme.PrimaryColor),
				BorderColor(CurrentTheme.PrimaryColor)
			)
		),
		Def(ModificationText,
			Padding($"0.5{Unit.rem}"),
			Overflow("hidden"),
			TextOverflow("ellipsis")
		),
		Def(CouponEntryText,
			ModificationText
		),
		Def(BigCouponEntryText,
			ModificationText,
			Width((string)(EntryWidth / 2)),
			BasicStyles.TextOverflowMultiLine
		),
		Def(CouponEntryDate,
			Padding($"0.5{Unit.rem}"),
			Width($"7{Unit.rem}")
		),
		Def(CouponEntryAmount,
			MarginLeft("auto"),
			Padding($"0.5{Unit.rem}"),
			Width($"5{Unit.rem}")
		)
	);
}
