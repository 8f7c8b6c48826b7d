/*
 * Declares the CSS rules for the cash-register cards and the register list: each static Style
 * field names a style that Rules gives its declarations, and ShopStyles.GetRules gathers these
 * rules with the other shop style sets.
 */
using ALBELOR.CSS;
using ALBELOR.MUI;
using ALBELOR.UI.React;
using static ALBELOR.CSS.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Style;
using Style = ALBELOR.UI.React.Style;

[CSS]
class CashRegisterStyles
{
	public static Style RenderCashRegisterCard;
	public static Style EditIconWrapper;
	public static Style RegisterContainer;
	public static Style SingleRegisterColumn;
	public static Style SingleRegisterRow;
	public static Style RegisterTrashIconWrapper;
	public static Style CardReaderText;
	public static Style TitleText;
	/// <summary>
	/// EditIconWrapper and RegisterTrashIconWrapper both use an auto left margin, which pushes the
	/// icon to the far end of a flex row; RenderCashRegisterCard and CardReaderText reuse the
	/// shared BasicStyles card styles.
	/// </summary>
	public Rule[] Rules => RuleSet(
		Def(RenderCashRegisterCard,
			BasicStyles.CardChild,
			MarginLeft($"0.5{Unit.rem}"),
			Width("15rem")
		),
		Def(TitleText,
			Padding($"0.5{Unit.rem}")
		),
		Def(CardReaderText,
			BasicStyles.CardSubChild,
			Padding($"0.5{Unit.rem}"),
			MaxWidth($"14.5{Unit.rem}")
		),
		Def(EditIconWrapper,
			MarginLeft("auto")
		),
		Def(RegisterContainer,
			Width("fit-content")
		),
		Def(SingleRegisterColumn,
			Width("100%")
		),
		Def(SingleRegisterRow,
			Width("100%"),
			BasicStyles.AlignItemsBaseline
		),
		Def(RegisterTrashIconWrapper,
			MarginLeft("auto")
		)
	);
}
