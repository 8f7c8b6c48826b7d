/*
 * Declares the style classes for the special event editor and the event registration page. Each
 * static Style field is a class handle that views attach to nodes, and the Rules property pairs
 * each handle with its CSS declarations through Def. Three rules begin with a framework class
 * (SelectableCardChild, CardChild, CardSubChild), so those elements take the framework's card look
 * and then add their own padding or margins. Lengths are interpolated strings such as
 * $"25{Unit.rem}", which give the text 25rem.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using static ALBELOR.CSS.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

/// <summary>
/// Rules for the special event editor and the event registration page.
/// </summary>
[CSS]
class SpecialEventStyles
{
	/// <summary>
	/// Fixed at 25rem wide and scrolls vertically once its content overflows, so a long event list
	/// stays within its column.
	/// </summary>
	public static Style EventListContainer;
	public static Style EventOverviewCard;
	public static Style Text;
	public static Style OuterContainer;
	public static Style FormListWrapper;
	public static Style FormListWrapperWhite;
	public static Style MarginLeftAuto;
	public static Style OuterContainerFrontend;
	public static Style Divider;
	/// <summary>
	/// Half the spacing of Divider and dashed rather than solid, for separations inside a section.
	/// </summary>
	public static Style DividerSmall;
	public static Style EventContainer;
	public static Style EventDayRow;
	public static Style EventDay;
	public static Style EventTimeCol;
	public static Style EventInfoWrapper;
	/// <summary>
	/// pre-wrap keeps the line breaks and spaces of entered text but still wraps long lines, unlike
	/// PreserveWhiteSpace below, whose pre never wraps.
	/// </summary>
	public static Style EventInfoWrapperText;
	public static Style ProductsWrapper;
	public static Style PricingContainer;
	/// <summary>
	/// space-between pushes the title and the price to opposite ends; with a 15rem PriceRowTitle
	/// inside a 25rem PricingContainer, about 10rem is left for the price.
	/// </summary>
	public static Style PriceRow;
	public static Style PriceRowTitle;
	public static Style SelectionContainer;
	public static Style TosText;
	public static Style TosContainer;
	public static Style TosRow;
	public static Style TosLink;
	public static Style PreserveWhiteSpace;
	public static Style MarginZero;
	/// <summary>
	/// fit-content keeps the button as wide as its label instead of stretching; its colours come
	/// separately from ButtonBackground.
	/// </summary>
	public static Style CheckoutButton;
	public static Style ButtonBackground;
	public static Style Spacer;
	public static Style OrderItemWrapper;
	/// <summary>
	/// The padding shorthand 0 0 0 0.5rem sets only the left side.
	/// </summary>
	public static Style PaddingLeft;
	public static Style ContactWrapper;

	/// <summary>
	/// Builds a new array on each read because the property is expression-bodied, and it passes the
	/// Style fields as they stand at that moment.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(EventListContainer,
			Width($"25{Unit.rem}"),
			OverflowY("auto")
		),
		Def(EventOverviewCard,
			BasicStyles.SelectableCardChild,
			AlignItems("baseline"),
			Padding($"0.5{Unit.rem}")
		),
		Def(Text,
			Padding($"0.5{Unit.rem}")
		),
		Def(OuterContainer,
			BasicStyles.CardChild,
			Padding($"1{Unit.rem}"),
			MarginLeft($"1{Unit.rem}")
		),
		Def(FormListWrapper,
			BasicStyles.CardSubChild,
			MarginTop($"1{Unit.rem}")
		),
		Def(FormListWrapperWhite,
			BackgroundColor("white"),
			BorderRadius($"0.25{Unit.rem}"),
			Padding($"0.5{Unit.rem}"),
			MarginTop($"0.5{Unit.rem}")
		),
		Def(MarginLeftAuto,
			MarginLeft("auto")
		),
		Def(OuterContainerFrontend,
			MaxWidth($"50{Unit.rem}"),
			Margin("0 auto"),
			Padding($"1{Unit.rem}")
		),
		Def(Divider,
			BorderBottom("1px solid lightgray"),
			Margin($"1{Unit.rem} 0")
		),
		Def(DividerSmall,
			BorderBottom("1px dashed lightgray"),
			Margin($"0.5{Unit.rem} 0")
		),
		Def(EventContainer,
			MarginTop($"1{Unit.rem}")
		),
		Def(EventDayRow,
			AlignItems("baseline")
		),
		Def(EventDay,
			Width($"8{Unit.rem}"),
			FontWeight("bold")
		),
		Def(EventTimeCol,
			MarginLeft($"1{Unit.rem}")
		),
		Def(EventInfoWrapper,
			MarginTop($"1{Unit.rem}")
		),
		Def(EventInfoWrapperText,
			WhiteSpace("pre-wrap")
		),
		Def(ProductsWrapper,
			MarginTop($"1{Unit.rem}")
		),
		Def(PricingContainer,
			Width($"25{Unit.rem}")
		),
		Def(PriceRow,
			JustifyContent("space-between")
		),
		Def(PriceRowTitle,
			Width($"15{Unit.rem}")
		),
		Def(SelectionContainer,
			AlignItems("flex-start")
		),
		Def(TosText,
			Width($"15{Unit.rem}"),
			FontWeight("bold")
		),
		Def(TosContainer,
			MarginLeft($"1{Unit.rem}")
		),
		Def(TosRow,
			FlexWrap("wrap")
		),
		Def(TosLink,
			Cursor("pointer"),
			TextDecoration("underline")
		),
		Def(PreserveWhiteSpace,
			WhiteSpace("pre")
		),
		Def(MarginZero,
			Margin("0")
		),
		Def(CheckoutButton,
			Padding($"0.5{Unit.rem} 1{Unit.rem}"),
			Margin($"1{Unit.rem} 0"),
			Width("fit-content"),
			Cursor("pointer")
		),
		Def(ButtonBackground,
			BackgroundColor("green"),
			Color("white"),
			BorderRadius($"0.25{Unit.rem}")
		),
		Def(Spacer,
			Width($"1.5{Unit.rem}")
		),
		Def(OrderItemWrapper,
			MarginLeft($"0.5{Unit.rem}")
		),
		Def(PaddingLeft,
			Padding($"0 0 0 0.5{Unit.rem}")
		),
		Def(ContactWrapper,
			MarginTop($"1{Unit.rem}")
		)
	);
}
