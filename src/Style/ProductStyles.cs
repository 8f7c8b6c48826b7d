/*
 * Styles the product and catalog editors: a scrolling catalog list with striped rows, product
 * cards in a scrolling column, edit panels, icons, and sub-product and altitude lists. Several
 * rules are nested under their container class, so CatalogList, CatalogOverview, ProductOverview
 * and ProductOverviewText take effect only inside the matching container.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using ALBELOR.ContextComponents.Shop.BC;
using static ALBELOR.CSS.DOM;


namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class ProductStyles
{
	public static Style CatalogContainer;
	public static Style CatalogList;
	public static Style CatalogOverview;
	public static Style CatalogOverviewText;
	public static Style CatalogEdit;
	/// <summary>
	/// Hover shows a pointer and dims the icon to half opacity.
	/// </summary>
	public static Style ProductIcon;
	/// <summary>
	/// Same as ProductIcon, padding and hover dimming included, but green.
	/// </summary>
	public static Style GreenProductIcon;
	public static Style ProductCatalogRow;
	public static Style EditAreaContainer;
	public static Style Headline;
	public static Style CameraLabel;
	public static Style ProductOuterContainer;
	public static Style NewProductButtonsRow;
	/// <summary>
	/// A 5-rem height with flex-grow lets this column fill the space left in a flex parent and
	/// scroll its overflow instead of growing; its ProductOverview cards cut long text with an
	/// ellipsis.
	/// </summary>
	public static Style ProductContainer;
	public static Style ProductOverview;
	public static Style ProductOverviewText;
	public static Style ProductEdit;
	public static Style AltitudesText;
	public static Style HeaderText;
	public static Style SubListContainer;
	/// <summary>
	/// Takes the vertical margins of SubListContainer and adds nothing of its own.
	/// </summary>
	public static Style AltitudeContainer;
	public static Style SubProductsContainer;
	public static Style SubProductText;
	public static Style DropdownMinWidth;
	public static Style CheckBoxStyle;
	public static Style QuickSelectEdit;
	/// <summary>
	/// Defined in Rules with no declarations of its own.
	/// </summary>
	public static Style ProductCatalogsContainer;

	/// <summary>
	/// CatalogList is capped at 11 rem and scrolls; its CatalogOverview rows are aliceblue with odd
	/// rows light gray, and nth-of-type counts siblings of the same element type, not of the same
	/// class.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(CatalogContainer,
			Margin($"1{Unit.rem}"),
			Width("25rem"),
			Def($"& > .{CatalogList}",
				MaxHeight($"11{Unit.rem}"),
				OverflowY("auto"),
				Def($"& .{CatalogOverview}",
					BackgroundColor("aliceblue"),
					Def("&:nth-of-type(odd)",
						BackgroundColor("lightgray")
					),
					Padding($"0.5{Unit.rem}")
				)
			)
		),
		Def(ProductOuterContainer,
			Height("100%")
		),
		Def(NewProductButtonsRow,
			FlexWrap("wrap")
		),
		Def(SubProductsContainer,
			BasicStyles.CardSubChild,
			BasicStyles.W100,
			MarginTop($"1{Unit.rem}"),
			MarginBottom($"1{Unit.rem}")
		),
		Def(Headline,
			MarginLeft($"0.5{Unit.rem}")
		),
		Def(ProductCatalogsContainer),
		Def(CheckBoxStyle,
			MarginBottom($"1{Unit.rem}")
		),
		Def(QuickSelectEdit,
			AlignItems("baseline")
		),
		Def(EditAreaContainer,
			Padding($"0.5{Unit.rem}"),
			BackgroundColor("white"),
			BorderRadius($"0.5{Unit.rem}"),
			Margin($"1{Unit.rem}"),
			Height("fit-content")
		),
		Def(ProductIcon,
			Padding($"0.5{Unit.rem}"),
			FontSize("1.2rem"),
			Def("&:hover",
				Cursor("pointer"),
				Opacity("50%")
			)
		),
		Def(GreenProductIcon,
			ProductIcon,
			Color("green")
		),
		Def(ProductCatalogRow,
			AlignItems("center")
		),
		Def(ProductContainer,
			Margin($"1{Unit.rem}"),
			Width("fit-content"),
			OverflowY("auto"),
			PaddingRight($"1{Unit.rem}"),
			Height($"5{Unit.rem}"),
			FlexGrow("1"),
			Def($"& .{ProductOverview}",
				BasicStyles.CardChild,
				AlignItems("baseline"),
				Padding($"0.5{Unit.rem}"),
				Def($"& .{ProductOverviewText}",
					Overflow("hidden"),
					TextOverflow("ellipsis")
				)
			)
		),
		Def(CameraLabel,
			PaddingTop($"1.5{Unit.rem}"),
			MarginLeft($"1{Unit.rem}"),
			Width($"7{Unit.rem}")
		),
		Def(ProductEdit,
			MarginLeft($"1{Unit.rem}")
		),
		Def(SubListContainer,
			MarginTop($"1{Unit.rem}"),
			MarginBottom($"1{Unit.rem}")
		),
		Def(AltitudeContainer, SubListContainer),
		Def(HeaderText,
			FontSize("1.2rem"),
			Padding($"0.5{Unit.rem}"),
			Margin($"0.5{Unit.rem} 0")
		),
		Def(AltitudesText,
			Padding($"0.5{Unit.rem}")
		),
		Def(SubProductText,
			PaddingTop($"0.7{Unit.rem}"),
			PaddingRight($"0.5{Unit.rem}"),
			Width($"7{Unit.rem}"),
			FontSize("1.2rem"),
			Overflow("hidden"),
			TextOverflow("ellipsis")
		),
		Def(DropdownMinWidth,
			MinWidth($"10{Unit.rem}")
		)
	);
}
