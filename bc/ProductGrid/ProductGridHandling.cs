/*
 * Applies the grid commands to the grid projection, which is reset before the handlers are wired.
 * Tiles are immutable records, so each change builds a new record and SetTile stores it under the
 * same ID. The projection's MainGridID and each grid's IsMainGrid flag are kept in step by
 * SetMainGrid and RemoveProductGrid.
 */
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid.Command;
using ALBELOR.ES;
using ALBELOR.MQ;
using static ALBELOR.ContextComponents.Shop.BC.ProductGrid.ProductGridProjection;

namespace ALBELOR.ContextComponents.Shop.BC.ProductGrid;

internal static class ProductGridHandling
{
    internal static void Register(Bus bus)
    {
        Projection<ProductGridProjection>.Reset();
        bus.Register<OpenProductGrid>(c => ProductGridProjection.Instance.Grids.AddNew(c.ProductGridID, new(c.ProductGridID, c.GridInfo)));
        bus.Register<ChangeProductGrid>(c => GetGrid(c.ProductGridID).Info = c.GridInfo);
        bus.Register<SetMainGrid>(c =>
        {
            var projection = ProductGridProjection.Instance;
            var grid = GetGrid(c.ProductGridID);
            // Clearing the old main grid's flag first keeps at most one grid flagged; while
            // MainGridID is unset or its grid is gone, the lookup gives null and this step is
            // skipped.
            if (projection[projection.MainGridID] is { } oldMain)
                oldMain.IsMainGrid = false;
            grid.IsMainGrid = true;
            projection.MainGridID = grid.ProductGridID;
        });
        bus.Register<RemoveProductGrid>(c =>
        {
            var projection = ProductGridProjection.Instance;
            projection.Grids.RemoveKnown(c.ProductGridID);
            // Only the projection's ID needs clearing, since the removed entry takes its
            // IsMainGrid flag with it.
            if (projection.MainGridID == c.ProductGridID)
                projection.MainGridID = default;
        });
        bus.Register<AddTileGrid>(c => AddTile(c.ProductGridID, new TileGrid(c.TileID, c.GridID, c.TileInfo)));
        bus.Register<AddTileProduct>(c => AddTile(c.ProductGridID, new TileProduct(c.TileID, c.TileInfo, c.ProductID)));
        // A tile's kind can't change here: a product tile given to this command throws instead of
        // being replaced.
        bus.Register<ChangeTileGrid>(c => SetTile(c.ProductGridID, GetTile(c.ProductGridID, c.TileID) is TileGrid
            ? new TileGrid(c.TileID, c.GridID, c.TileInfo)
            : throw new InvalidOperationException($"Tile {c.TileID} does not link to a grid.")));
        bus.Register<ChangeTileProduct>(c => SetTile(c.ProductGridID, GetTile(c.ProductGridID, c.TileID) is TileProduct
            ? new TileProduct(c.TileID, c.TileInfo, c.ProductID)
            : throw new InvalidOperationException($"Tile {c.TileID} does not pick a product.")));
        bus.Register<MoveTile>(c =>
        {
            var tile = GetTile(c.ProductGridID, c.TileID);
            // The nested with expressions keep the tile's kind, target, size and texts; e.g. a 2x1
            // tile at (0,0) moved to (3,1) stays 2x1.
            SetTile(c.ProductGridID, tile with { Info = tile.Info with { XPos = c.XPos, YPos = c.YPos } });
        });
        bus.Register<RemoveTile>(c => GetGrid(c.ProductGridID).Tiles.RemoveKnown(c.TileID));
    }

    private static ProductGridEntry GetGrid(AggregateID<ProductGrid> id)
        => ProductGridProjection.Instance.Grids.Known(id);

    private static TileEntry GetTile(AggregateID<ProductGrid> gridID, AggregateID<Tile> id)
        => GetGrid(gridID).Tiles.Known(id);

    private static void AddTile(AggregateID<ProductGrid> gridID, TileEntry tile) => GetGrid(gridID).Tiles.AddNew(tile.ID, tile);

    private static void SetTile(AggregateID<ProductGrid> gridID, TileEntry tile) => GetGrid(gridID).Tiles[tile.ID] = tile;
}
