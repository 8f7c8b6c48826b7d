/*
 * Drives a product grid in two modes. In view mode, tiles either report a chosen product through a
 * callback or switch to a linked grid. In edit mode, tiles are inserted, moved, edited and
 * removed, and grids are created, changed, deleted or made main. Every render reads the grid and
 * catalog projections afresh, while the controller keeps only selection state: the viewed and
 * edited grid, the product or grid used as insert source, and the tile being moved. Two nested
 * form classes turn entered values into grid commands through their Apply methods, wrapped in
 * CommandAction for dispatch.
 */
using ALBELOR.UI.React;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.Sys;
using ALBELOR.ES;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid.Command;
using System;
using System.Linq;
using System.Collections.Generic;
using ALBELOR.MQ;
using ALBELOR.ContextComponents.Shop.UI.Style;
using static ALBELOR.MUI.DOM;
using static ALBELOR.MUI.DOM.ButtonType;
using static ALBELOR.ContextComponents.Shop.UI.Style.ProductStyles;
using static ALBELOR.MUI.MarkerStyles;

namespace ALBELOR.ContextComponents.Shop.UI.Controller
{
	public class ProductQuickSelectController
	{
		/// <summary>
		/// Shared by the new-grid and edit-grid modals; each opening button assigns a fresh form
		/// before calling open, and the modal body and save button read whatever form is stored
		/// here.
		/// </summary>
		private GridEntryForm? CurrentlyEditedGrid = null;
		/// <summary>
		/// Shared by every tile's edit modal; the pencil icon stores that tile's form here before
		/// opening, so the modal shows the tile last clicked.
		/// </summary>
		private TileEntryForm? CurrentlyEditedEntry = null;

		private AggregateID<ProductGrid> _SelectedEditGridID;
		/// <summary>
		/// Setting this clears the tile chosen for moving, since MoveTile is sent with this grid's
		/// ID and a tile picked in the previous grid would otherwise be targeted within the new
		/// one.
		/// </summary>
		private AggregateID<ProductGrid> SelectedEditGridID
		{
			get => _SelectedEditGridID;
			set
			{
				_SelectedEditGridID = value;
				ResetMoveState();
			}
		}
		/// <summary>
		/// Grid shown by Render, which falls back to the main grid when this is unset or gone from
		/// the projection.
		/// </summary>
		private AggregateID<ProductGrid> SelectedViewGridID;
		private AggregateID<ProductGrid> SelectedInsertGridID;
		private AggregateID<ProductCatalog> SelectedProductCatalogID;
		private AggregateID<Product> SelectedProductID;
		private BoolEditField ShowDisabled;
		private EditField<string> SearchField;
		/// <summary>
		/// Tile picked with the Move button; while set, every free cell offers Move here instead of
		/// Insert here.
		/// </summary>
		private AggregateID<Tile> SelectedMoveTile;

		/// <summary>
		/// True only when a grid is being edited and the source matching InsertMode is chosen, e.g.
		/// mode Grid with a product selected but no grid still gives false.
		/// </summary>
		private bool IsInsertSelectionMade
			=> SelectedEditGridID != default
			&& ((InsertMode == InsertTicket.Grid && SelectedInsertGridID != default) || (InsertMode == InsertTicket.Product && SelectedProductID != default));

		private InsertTicket InsertMode;
		/// <summary>
		/// Records which list the last insert source was picked from.
		/// </summary>
		private enum InsertTicket
		{
			None,
			Product,
			Grid
		}

		public ProductQuickSelectController()
		{
			ResetViewState();
			ResetEditState();

			// Preselects the first product of the first catalog that has any, so Insert here is
			// offered before the user picks one; with no products the ID stays default.
			SelectedProductID = Projection<ProductCatalogProjection>.Instance.FirstOrDefault(f => f.Products.Any())?.Products?.FirstOrDefault().Key ?? default;
			InsertMode = InsertTicket.Product;

			// Search starts empty and disabled products start hidden.
			SearchField = new EditField<string>(() => null, s => s);
			ShowDisabled = new BoolEditField(() => false);
		}

		public VNode Render(Action<AggregateID<Product>> ticketSelected)
		{
			// Falls back to the main grid when nothing is chosen yet or the chosen grid has been
			// removed from the projection.
			if (SelectedViewGridID == default || Projection<ProductGridProjection>.Instance[SelectedViewGridID] == null)
				SelectedViewGridID = Projection<ProductGridProjection>.Instance.MainGridID;

			return RenderGrid(Projection<ProductGridProjection>.Instance[SelectedViewGridID], ticketSelected);
		}

		/// <summary>
		/// Products from the selected catalog, or from all catalogs, filtered by the search text
		/// and, unless disabled ones are shown, by validity on today's date. The query is lazy, so
		/// the filters read the field values when the list is enumerated during rendering.
		/// </summary>
		private IEnumerable<ProductCatalogProjection.ProductEntry> GetSearchResults()
		{
			// With a catalog selected but missing from the projection, there are no results.
			IEnumerable<ProductCatalogProjection.ProductEntry> products = SelectedProductCatalogID != default ?
				Projection<ProductCatalogProjection>.Instance[SelectedProductCatalogID]?.Products.Values ?? Enumerable.Empty<ProductCatalogProjection.ProductEntry>()
				: Projection<ProductCatalogProjection>.Instance.SelectMany(s => s.Products.Values);

			products = products.Where(w => w.MatchesQuery(SearchField.Value));
			if (!ShowDisabled.Value)
				products = products.Where(w => w.IsValid(Time.Today, out _));
			
			return products;
		}

		public VNode RenderHeader()
		{
			// Header with the grid picker, the new-grid modal, the edit-grid modal shown only
			// while a grid is selected, and the show-disabled toggle. Picking a grid goes through
			// the SelectedEditGridID setter and so also cancels a pending move. In the edit modal,
			// the set-as-main button becomes empty text when the grid is already main or no form
			// exists, and deleting clears the edited-grid selection before returning
			// RemoveProductGrid.
			return Row(ProductStyles.QuickSelectEdit,
				DropdownPickerComponent<ProductGridProjection.ProductGridEntry>.Use(Projection<ProductGridProjection>.Instance[SelectedEditGridID]?.Name ?? Tr.Grid, Projection<ProductGridProjection>.Instance, item => Text(item.Name), item => SelectedEditGridID = item.ProductGridID),

				ModalComponent.Use(open => Button(T.Add2(Tr.NewGrid), ButtonSubmit, () => { CurrentlyEditedGrid = new GridEntryForm(); open(); }), T.Add2(Tr.NewGrid), () => CurrentlyEditedGrid?.RenderEdit()!, new List<Func<Action, VNode>>() { ModalComponent.Cancel, RenderSaveGridButton }, ModalSize.Lg, true),

				SelectedEditGridID == default ? null : ModalComponent.Use(open => Button(Tr.EditGrid, ButtonSubmit, () =>
				{
					// The grid is read again on click, so a grid removed since the last render
					// opens no modal.
					ProductGridProjection.ProductGridEntry? productGridEntry = Projection<ProductGridProjection>.Instance[SelectedEditGridID];

					if (productGridEntry != null)
					{
						CurrentlyEditedGrid = new GridEntryForm(productGridEntry);
						open();
					}
				}), Tr.EditGrid, () => CurrentlyEditedGrid?.RenderEdit()!, new List<Func<Action, VNode>>() {
					close => CurrentlyEditedGrid?.Entry?.IsMainGrid ?? true ? Text("") : Button(Tr.SetAsMainGrid, ButtonSubmit, ()=> CurrentlyEditedGrid.SetAsMainGrid(close)),
					close => DeletionConfirmationComponent.Use(_ => { SelectedEditGridID = default(AggregateID<ProductGrid>); return new RemoveProductGrid(CurrentlyEditedGrid!.Entry.ProductGridID); }, null, close),
					ModalComponent.Cancel,
					RenderSaveGridButton
				}, ModalSize.Lg, true),

					ShowDisabled.Render(Tr.ShowDisabled)
			);
		}

		/// <summary>
		/// The grid editor: the grid being edited beside the product search with its results and
		/// the list of the other grids, which are the sources for inserting tiles.
		/// </summary>
		public VNode RenderEdit()
		{
			// The left half holds the edited grid; the right half stacks the product search with
			// its results and the grids that can be inserted as link tiles. The edited grid is
			// left out of that list, so it cannot be picked as a link to itself.
			return Div(GridStyles.RenderEdit,
				Div(GridStyles.W50 & GridStyles.H100, RenderEditGrid(Projection<ProductGridProjection>.Instance[SelectedEditGridID])),
				Div(GridStyles.W50 & GridStyles.H100,
					Div(GridStyles.ListContainer & GridStyles.H50,
						Row(GridStyles.ProductSearchRow,
							SearchField.Render(Tr.Search),
							DropdownPickerComponent<ProductCatalogProjection.ProductCatalogEntry>.Use(Projection<ProductCatalogProjection>.Instance[SelectedProductCatalogID]?.Info.Name ?? Tr.ProductCatalog, Projection<ProductCatalogProjection>.Instance, item => Text(item.Info.Name), SelectProductCatalog),
							SelectedProductCatalogID == default ? null : IconButton(IconButtonType.Remove, ResetProductCatalogSelection)
						),
						Text(Tr.Products, GridStyles.ListTitle),
						Div(GridStyles.Products, Fragment(GetSearchResults().Select(RenderProductListItem)))
					),
					Div(GridStyles.ListContainer & GridStyles.H50,
						Text(Tr.Grid, GridStyles.ListTitle),
						Fragment(Projection<ProductGridProjection>.Instance.Where(IsNotEditedGrid).Select(RenderGridListItem))
					)
				)
			);
		}
		/// <summary>
		/// Both resets point back to the main grid and also serve as the back-to-start actions for
		/// view and edit mode; resetting the edit grid runs the property setter and so clears the
		/// move state.
		/// </summary>
		public void ResetViewState() => SelectedViewGridID = Projection<ProductGridProjection>.Instance.MainGridID;
		private void ResetEditState() => SelectedEditGridID = Projection<ProductGridProjection>.Instance.MainGridID;
		private void ResetMoveState()
		{
			SelectedMoveTile = default;
		}
		/// <summary>
		/// Called before choosing a new insert source, so a product and a grid are never both
		/// selected and any pending move is dropped.
		/// </summary>
		private void ClearSelection()
		{
			SelectedProductID = default;
			SelectedInsertGridID = default;
			ResetMoveState();
		}

		/// <summary>
		/// Tiles are placed by percentage offsets from the grid's column width and row height;
		/// every grid except the main one gets a back-to-start tile in its top-right cell.
		/// </summary>
		private VNode? RenderGrid(ProductGridProjection.ProductGridEntry? grid, Action<AggregateID<Product>> ticketSelected, ALBELOR.UI.React.Style? gridStyle = null)
			=> grid == null ? null : Div(gridStyle,
				Fragment(grid.Tiles.Values.Select(i => RenderTile(i, grid.ColumnWidth, grid.RowHeight, ticketSelected))),
				grid.ProductGridID == Projection<ProductGridProjection>.Instance.MainGridID ? null
					: RenderBackToStartGridItem(grid.ColumnCount - 1, 0, grid.ColumnWidth, grid.RowHeight, ResetViewState)
			);

		/// <summary>
		/// Lays an insert cell on every position except the top-right one, which the back-to-start
		/// tile uses; e.g. 5 rows by 5 columns gives 4 + 4·5 = 24 insert cells. The tiles are
		/// rendered after the cells.
		/// </summary>
		private VNode? RenderEditGrid(ProductGridProjection.ProductGridEntry grid, ALBELOR.UI.React.Style? gridStyle = null)
			=> grid == null ? null : Div((GridStyles.EditGrid & gridStyle)!,
				Fragment(Enumerable.Range(0, grid.RowCount).SelectMany(y => Enumerable.Range(0, y == 0 ? grid.ColumnCount - 1 : grid.ColumnCount).Select(x => RenderInsertItem(x, y, grid.ColumnWidth, grid.RowHeight)))),
				Fragment(grid.Tiles.Values.Select(i => RenderEditGridItem(grid.ProductGridID, i, grid.ColumnWidth, grid.RowHeight))),
					grid.ProductGridID == Projection<ProductGridProjection>.Instance.MainGridID ? null
					: RenderBackToStartGridItem(grid.ColumnCount - 1, 0, grid.ColumnWidth, grid.RowHeight, ResetEditState)
			);

		/// <summary>
		/// A pending move takes priority: the cell sends MoveTile and clears the move on success.
		/// Otherwise Insert here appears only once an insert source is chosen. The position uses
		/// cell sizes as percentages, e.g. yPos 2 with a row height of 20 gives top 40%.
		/// </summary>
		private VNode RenderInsertItem(int xPos, int yPos, float cellWidth, float cellHeight)
			=> Div(GridStyles.InsertItem,
						SelectedMoveTile != default ? Button(Tr.MoveHere, ButtonInfo, () => new CommandAction(new MoveTile(SelectedEditGridID, SelectedMoveTile, xPos, yPos), null, ResetMoveState))
							: !IsInsertSelectionMade ? null
								: Button(Tr.InsertHere, ButtonInfo, () =>
								{
									// A grid source becomes a one-by-one link tile with the green
									// default colour and no modal title; a product source becomes
									// a one-by-one product tile at this cell.
									TileEntryForm? entry = InsertMode switch
									{
										InsertTicket.Grid => new TileEntryForm(SelectedInsertGridID, null, xPos, yPos),
										InsertTicket.Product => new TileEntryForm(Tr.InsertGridProduct, new ProductGridProjection.TileProduct(default, new TileInfo(xPos, yPos, 1, 1, null, null), SelectedProductID)),
										InsertTicket.None => null,
										_ => throw new InvalidOperationException()
									};

									// Apply reads the edited grid ID when it runs; with mode None
									// the entry is null and the action carries no command.
									return new CommandAction(entry?.Apply(() => SelectedEditGridID));
								})
				).WithCustomStyle(PositionCustomStyle(yPos * cellHeight, xPos * cellWidth, cellHeight, cellWidth));

		/// <summary>
		/// View-mode tile; product tiles whose product is missing from the catalog or not valid are
		/// not rendered at all.
		/// </summary>
		private VNode? RenderTile(ProductGridProjection.TileEntry item, float cellWidth, float cellHeight, Action<AggregateID<Product>> ticketSelected)
		{
			if (item == null) return null;

			if (item is ProductGridProjection.TileProduct tp)
			{
				ProductCatalogProjection.ProductEntry? entry = Projection<ProductCatalogProjection>.Instance[tp.ProductID];
				if (entry == null || !entry.IsValid(out _))
					return null;
			}

			// Clicking a product tile reports its product to the caller, and clicking a link tile
			// switches the view to the linked grid. The tile's colour is appended to the position
			// style as stored.
			return Div(GridStyles.Tile & GridStyles.Hoverable,
				() =>
				{
					if (item is ProductGridProjection.TileProduct p)
						ticketSelected?.Invoke(p.ProductID);
					if (item is ProductGridProjection.TileGrid g)
						SelectedViewGridID = g.GridID;
				},
				Text(item.Info.Title, GridStyles.TileTextMultiLine)
			).WithCustomStyle(PositionCustomStyle(item.Info.YPos * cellHeight, item.Info.XPos * cellWidth, item.Info.Height * cellHeight, item.Info.Width * cellWidth) + "background-color: " + item.Info.BackgroundColor + ";");
		}

		private VNode RenderBackToStartGridItem(int xPos, int yPos, float cellWidth, float cellHeight, Action resetViewState) => Div(GridStyles.Tile, resetViewState, Text(Tr.BackToStart, GridStyles.TileText)).WithCustomStyle(PositionCustomStyle(yPos * cellHeight, xPos * cellWidth, cellHeight, cellWidth));

		/// <summary>
		/// Edit-mode tile with its title, any error, a link button or label, an edit modal and a
		/// move toggle. Link tiles name their target and let the editor jump to it; product tiles
		/// show why their product is missing or invalid.
		/// </summary>
		private VNode RenderEditGridItem(AggregateID<ProductGrid> gridID, ProductGridProjection.TileEntry item, float cellWidth, float cellHeight)
		{
            if (item == null) return null;

            // For product tiles text and link stay null, so the label is given no text.
            string? text = null, modalTitle;
			Action? link = null;
			string? error = null;

			TileEntryForm uiEntry;
			switch (item)
			{
				case ProductGridProjection.TileGrid g:
					ProductGridProjection.ProductGridEntry linkedGrid = Projection<ProductGridProjection>.Instance[g.GridID];
					text = $"{Tr.LinksToGrid} {linkedGrid?.Name ?? Tr.Deleted}";
					modalTitle = $"{Tr.EditGridLink} {linkedGrid?.Name}";
					// The form is built on each render from the current projection entry, so
					// opening the modal starts from the tile's latest stored values.
					uiEntry = new TileEntryForm(modalTitle, g);
					link = () => SelectedEditGridID = g.GridID;
					if (linkedGrid == null)
						error = Tr.GridNotFound;
					break;

				case ProductGridProjection.TileProduct t:
					ProductCatalogProjection.ProductEntry? entry = Projection<ProductCatalogProjection>.Instance[t.ProductID];
					modalTitle = $"{Tr.Edit} {item.Info.Title}";
					uiEntry = new TileEntryForm(modalTitle, t);

                    if (entry == null)
						error = Tr.ProductNotFound;
					else if (!entry.IsValid(out var invalidReason))
						error = ProductInvalidReasonTranslation.T(invalidReason);
					break;

				default:
					// Any tile type other than a grid link or a product tile is rejected.
					throw new InvalidOperationException();
			}
			// The tile chosen for moving is highlighted, and its button turns into Cancel move.
			bool isMoveTile = SelectedMoveTile == item.ID;

			// In the modal footer, Delete sends RemoveTile for the grid this tile was rendered in;
			// Save is enabled only once a form is stored and applies to whichever grid is being
			// edited when clicked.
			return Div(GridStyles.Tile & (isMoveTile ? MarkerStyles.Selected : null),
				Text(item.Info.Title, GridStyles.TileTextMultiLine),
				Text(error, GridStyles.ErrorMessage & GridStyles.TileTextMultiLine),
				link == null ? Text(text, GridStyles.TileText) : Button(text, ButtonInfo, link),

				ModalComponent.Use(open => Icon("fas fa-pencil-alt", null, GridStyles.EditIconWrapper, true).WithOnClick(
					() =>
					{
						CurrentlyEditedEntry = uiEntry;
						open();
					}),
					CurrentlyEditedEntry?.ModalTitle,
					() => CurrentlyEditedEntry?.RenderEdit()!,
					new List<Func<Action, VNode>>() {
						close => Button(ALBELOR.MUI.T.Delete, ButtonWarning, () => new CommandAction(new RemoveTile(gridID, item.ID), null, close)),
						ModalComponent.Cancel,
						close => Button(Tr.Save, ButtonSubmit, ()=> new CommandAction(CurrentlyEditedEntry!.Apply(() => SelectedEditGridID), null, close), CurrentlyEditedEntry != null) },
					ModalSize.Lg, true, "bar"),

				isMoveTile ? Button(Tr.CancelMove, ButtonInfo, ResetMoveState) : Button(Tr.Move, ButtonInfo, () => SelectedMoveTile = item.ID)

			).WithCustomStyle(PositionCustomStyle(item.Info.YPos * cellHeight, item.Info.XPos * cellWidth, item.Info.Height * cellHeight, item.Info.Width * cellWidth) + "background-color: " + item.Info.BackgroundColor + ";");
		}

		/// <summary>
		/// Invariant formatting keeps a decimal point in the CSS values whatever the culture, e.g.
		/// 12.5 and not 12,5.
		/// </summary>
		private string PositionCustomStyle(float top, float left, float height, float width)
			=> FormattableString.Invariant($"top: {top}%; left: {left}%; height: {height}%; width: {width}%;");

		/// <summary>
		/// Form for creating a grid or changing a grid's name and size.
		/// </summary>
		private class GridEntryForm : Form<ProductGridProjection.ProductGridEntry>
		{
			public EditField<string> Name { get; }
			public EditField<int> ColumnCount { get; }
			public EditField<int> RowCount { get; }

			/// <summary>
			/// A new grid gets a default ID, which Apply treats as not yet created, and starts with
			/// 5 by 5 cells named after the new-grid label.
			/// </summary>
			public GridEntryForm() : this(new ProductGridProjection.ProductGridEntry(default, new GridInfo(5,5, Tr.NewGrid)))
			{}

			public GridEntryForm(ProductGridProjection.ProductGridEntry entry) : base(entry)
			{
				Name = new EditField<string>(() => entry.Name,
											 s => s,
											 ErroneousState.NoWhiteSpaceString);

				ColumnCount = new EditField<int>(() => entry.ColumnCount,
										int.Parse,
										i => GetErroneousState(entry.ColumnCount, TError.ColumnCountCannotBeMadeSmaller, i));

				RowCount = new EditField<int>(() => entry.RowCount,
										int.Parse,
										i => GetErroneousState(entry.RowCount, TError.RowCountCannotBeMadeSmaller, i));
			}

			/// <summary>
			/// Existing grids may not shrink, e.g. a grid with 5 columns rejects 4. New grids, and
			/// values that do not shrink, fall through to ErroneousState.NoLower1Number.
			/// </summary>
			private ErroneousState GetErroneousState(int count, string errorText, int i)
			{
				if (Entry.ProductGridID != default && i < count)
					return new ErroneousState(true, errorText);
				return ErroneousState.NoLower1Number(i);
			}

			/// <summary>
			/// Throws when any field is in error. A new grid gets a fresh ID and OpenProductGrid;
			/// on success onSuccess gets the new ID before close runs, and failures are written to
			/// the console. An existing grid gets ChangeProductGrid only if something changed;
			/// otherwise null is returned.
			/// </summary>
			public CommandAction Apply(Action<AggregateID<ProductGrid>> onSuccess, Action close)
			{
				if (NumberOfErrors > 0) throw new Exception(string.Join(", ", Errors));

				AggregateID<ProductGrid> gridID = Entry.ProductGridID;
				GridInfo gridInfo = new GridInfo(RowCount.Value, ColumnCount.Value, Name.Value);
				if (gridID == default)
				{
					gridID = AggregateID<ProductGrid>.Create();
					return new CommandAction(new OpenProductGrid(gridID, gridInfo), e => Console.WriteLine(e.Message), () =>
					{
						onSuccess(gridID);
						close();
					});
				}
				else if (NumberOfChanges > 0)
					return new CommandAction(new ChangeProductGrid(gridID, gridInfo), null, close);

				return null;
			}

			/// <summary>
			/// Returns null for the grid that is already main; otherwise sends SetMainGrid and runs
			/// action on success.
			/// </summary>
			public CommandAction? SetAsMainGrid(Action action)
				=> Entry.IsMainGrid 
				? null 
				:  new CommandAction(new SetMainGrid(Entry.ProductGridID), null, action);

			public VNode RenderEdit()
			{
				return Div(
					Name.Render(T.Name),
					RowCount.Render(Tr.RowCount),
					ColumnCount.Render(Tr.ColCount)
				);
			}
		}

		/// <summary>
		/// Form for a tile's title, size and colour; the position is kept from the entry, since
		/// moving goes through MoveTile.
		/// </summary>
		private class TileEntryForm : Form<ProductGridProjection.TileEntry>
		{
			public string ModalTitle { get; }

			public AggregateID<Tile> TileID => Entry.ID;
			public EditField<string> Title { get; }
			public ColorEditField BackgroundColor { get; }
			public EditField<int> Width { get; }
			public EditField<int> Height { get; }

			/// <summary>
			/// Used for new link tiles: a one-by-one tile at the given cell with a fixed green
			/// colour.
			/// </summary>
			public TileEntryForm(AggregateID<ProductGrid> gridID, string modalTitle, int xPos, int yPos) : this(modalTitle, new ProductGridProjection.TileGrid(default, gridID, new TileInfo(xPos, yPos, 1, 1, null, "#006d0d"))) { }

			public TileEntryForm(string modalTitle, ProductGridProjection.TileEntry entry) : base(entry)
			{
				ModalTitle = modalTitle;

				Title = new EditField<string>(GetTitle, s => s);
				Width = new EditField<int>(() => entry.Info.Width, int.Parse, ErroneousState.NoLower1Number);
				Height = new EditField<int>(() => entry.Info.Height, int.Parse, ErroneousState.NoLower1Number);
				BackgroundColor = new ColorEditField(() => entry.Info.BackgroundColor);
			}

			/// <summary>
			/// An empty stored title is replaced by the linked grid's name, or by the product's
			/// title from the first catalog holding the product; the title field starts with that
			/// value.
			/// </summary>
			private string GetTitle()
			{
				string? title = Entry.Info.Title; //use entered title or catalog title
				if (string.IsNullOrEmpty(title))
					title = Entry switch{
                        ProductGridProjection.TileGrid grid => Projection<ProductGridProjection>.Instance[grid.GridID]?.Name,
                        ProductGridProjection.TileProduct product => Projection<ProductCatalogProjection>.Instance.Where(w => w.Products.ContainsKey(product.ProductID))?.FirstOrDefault()?[product.ProductID]?.Product?.ProductInfo?.Title,
						_ => null
					};

				return title;
			}

			/// <summary>
			/// Throws when any field is in error, and a null colour becomes the default blue. A
			/// tile with a default ID is new and gets an Add command with a fresh tile ID. An
			/// existing tile gets a Change command only when a field changed; otherwise null comes
			/// back. The grid ID is fetched through getSelectedID here, not when the form was
			/// built.
			/// </summary>
			public ICommand Apply(Func<AggregateID<ProductGrid>> getSelectedID)
			{
				if (NumberOfErrors > 0) throw new Exception(string.Join(", ", Errors));
        
				string backgroundColor = BackgroundColor.Value == null ? "#1E90FF" : BackgroundColor.Value!;
				TileInfo tileInfo = new TileInfo(Entry.Info.XPos, Entry.Info.YPos, Width.Value, Height.Value, Title.Value, backgroundColor);
				if (TileID == default)
				{
					switch (Entry)
					{
						case ProductGridProjection.TileGrid tile:
							return new AddTileGrid(getSelectedID(), tile.GridID, AggregateID<Tile>.Create(), tileInfo);
						case ProductGridProjection.TileProduct tile:
							return new AddTileProduct(getSelectedID(), AggregateID<Tile>.Create(), tileInfo, tile.ProductID);
					}
				}
				else if(NumberOfChanges > 0)
				{
					switch (Entry)
					{
						case ProductGridProjection.TileGrid tile:
							return new ChangeTileGrid(getSelectedID(), tile.GridID, tile.ID, tileInfo);
						case ProductGridProjection.TileProduct tile:
							return new ChangeTileProduct(getSelectedID(), tile.ID, tileInfo, tile.ProductID);
					}
				}

				return null;
			}

			public VNode RenderEdit()
			{
				return Div(
					Title.Render(T.Name),
					Width.Render(Tr.Width),
					Height.Render(Tr.Height),
					BackgroundColor.Render(Tr.Backgroundcolor),
					RenderCustomContent()
				);
			}

			protected VNode? RenderCustomContent() => null;
		}

		/// <summary>
		/// Picking a product clears the other selections and switches to product insertion.
		/// </summary>
		private VNode RenderProductListItem(ProductCatalogProjection.ProductEntry entry)
		{
			ALBELOR.UI.React.Style? selected = entry.ProductID == SelectedProductID ? MarkerStyles.Selected : null;
			return Text(entry.Product.ProductInfo?.Title, GridStyles.ListItem & selected, () =>
			{
				ClearSelection();
				InsertMode = InsertTicket.Product;
				SelectedProductID = entry.ProductID;
			});
		}

		/// <summary>
		/// Picking a grid clears the other selections and switches to inserting a link to it.
		/// </summary>
		private VNode RenderGridListItem(ProductGridProjection.ProductGridEntry grid)
		{
			ALBELOR.UI.React.Style? selected = grid.ProductGridID == SelectedInsertGridID ? MarkerStyles.Selected : null;
			return Text(grid.Name, GridStyles.ListItem & selected, () =>
			{
				ClearSelection();
				InsertMode = InsertTicket.Grid;
				SelectedInsertGridID = grid.ProductGridID;
			});
		}

		private bool IsNotEditedGrid(ProductGridProjection.ProductGridEntry w) => w.ProductGridID != SelectedEditGridID;

		/// <summary>
		/// Filters the search results to one catalog; resetting lists products of all catalogs.
		/// </summary>
		private void SelectProductCatalog(ProductCatalogProjection.ProductCatalogEntry entry) => SelectedProductCatalogID = entry.ProductCatalogID;

		private void ResetProductCatalogSelection() => SelectedProductCatalogID = default;

		/// <summary>
		/// Save button for both grid modals, disabled until a form exists; once a new grid is
		/// opened, the success callback makes it the edited grid.
		/// </summary>
		private VNode RenderSaveGridButton(Action close)
		{
			bool editStarted = CurrentlyEditedGrid != null;
			return Button(Tr.SaveChanges, ButtonSubmit, () => CurrentlyEditedGrid?.Apply(id => SelectedEditGridID = id, close), editStarted);
		}
	}
}
