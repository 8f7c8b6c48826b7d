/*
 * Styles the product grid: absolutely positioned tiles with their text and edit icon, the edit
 * view split into halves, and the product list beside it. The theme passed to the constructor
 * colors the tile border, so ShopStyles.GetRules builds GridStyles with the current theme.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using ALBELOR.ContextComponents.Shop.BC;
using static ALBELOR.CSS.DOM;


namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class GridStyles
{
	/// <summary>
	/// Read when Rules is built, for the tile border color.
	/// </summary>
	readonly Theme CurrentTheme;
	static readonly string BarWidth = (string)Unit.Rem(6);

	public static Style Tile;
	public static Style EditGrid;
	public static Style InsertItem;
	public static Style RenderEdit;
	public static Style Products;
	public static Style H50;
	public static Style H100;
	public static Style W50;
	public static Style ListContainer;
	public static Style ListItem;
	public static Style ListTitle;
	public static Style ProductSearchRow;
	public static Style ErrorMessage;
	public static Style TileText;
	public static Style TileTextMultiLine;
	public static Style Hoverable;
	public static Style EditIconWrapper;

	public GridStyles(Theme theme) => CurrentTheme = theme;

	/// <summary>
	/// Tile is absolutely positioned, so a relative ancestor such as EditGrid decides where tiles
	/// land; a tile that also has Hoverable shows a pointer and dims to 80% on hover, and Selected
	/// swaps in a thick translucent white border. Products pairs a 5-rem height with flex-grow so
	/// that in a flex column it fills the leftover space and scrolls instead of stretching its
	/// parent.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(Tile,
			Position("absolute"),
			Display("flex"),
			FlexDirection("column"),
			AlignItems("center"),
			JustifyContent("center"),
			BorderRadius($"0.3{Unit.rem}"),
			Border($"1px solid {CurrentTheme.BackgroundColor}"),
			AndDef(Hoverable,
				Cursor("pointer"),
				Def("&:hover",
					Opacity("80%")
				)
			),
			AndDef(MarkerStyles.Selected,
				Border("6px solid rgb(255 255 255 / 43%)")
			)
		),
		Def(Products,
			Height($"5{Unit.rem}"),
			FlexGrow("1"),
			Overflow("auto")
		),
		Def(EditIconWrapper,
			Position("absolute"),
			Top("1px"),
			Right("1px"),
			Cursor("pointer"),
			Padding($"0.5{Unit.rem}"),
			BorderRadius($"0.25{Unit.rem}"),
			Def("&:hover",
				FontSize("1.1rem")
			)
		),
		Def(TileText,
			MaxWidth("80%"),
			Width("fit-content"),
			TextAlign("center"),
			Padding($"0.2{Unit.rem} 0.25{Unit.rem}")
		),
		Def(TileTextMultiLine,
			TileText,
			WhiteSpace("break-spaces")
		),
		Def(EditGrid,
			Position("relative"),
			Height("100%")
		),
		Def(InsertItem,
			TileText,
			Position("absolute")
		),
		Def(ProductSearchRow,
			AlignItems("baseline"),
			MarginBottom($"1{Unit.rem}")
		),
		Def(RenderEdit,
			Display("flex"),
			FlexDirection("row"),
			Height("100%")
		),
		Def(H50,
			Height("50%")
		),
		Def(H100,
			Height("100%")
		),
		Def(ErrorMessage,
			Color("red")
		),
		Def(W50,
			Width("50%")
		),
		Def(ListContainer,
			Height("100%"),
			MarginLeft($"0.7{Unit.rem}"),
			PaddingTop($"0.5{Unit.rem}"),
			Def($"& .{ListItem}",
				BasicStyles.SelectableCardChild,
				FontSize($"1.1{Unit.rem}"),
				Padding($"0.25{Unit.rem} 0.5{Unit.rem} "),
				Margin($"0.2{Unit.rem}"),
				Width("20rem"),
				WhiteSpace("break-spaces")
			),
			Def($"& .{ListTitle}",
				FontSize($"1.3{Unit.rem}"),
				PaddingTop($"1{Unit.rem}")
			)
		)
	);
}
