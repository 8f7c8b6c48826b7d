/*
 * Commands for quick-select grids and their tiles. Each command names its grid by ProductGridID,
 * and tile commands add a TileID within that grid.
 */
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.ProductGrid.Command;

public record OpenProductGrid(AggregateID<ProductGrid> ProductGridID, GridInfo GridInfo) : ICommand;

public record ChangeProductGrid(AggregateID<ProductGrid> ProductGridID, GridInfo GridInfo) : ICommand;

public record SetMainGrid(AggregateID<ProductGrid> ProductGridID) : ICommand;

/// <summary>Tiles on other grids that link to the removed grid stay, pointing nowhere.</summary>
public record RemoveProductGrid(AggregateID<ProductGrid> ProductGridID) : ICommand;

/// <summary>Adds to grid ProductGridID a tile that opens grid GridID.</summary>
public record AddTileGrid(AggregateID<ProductGrid> ProductGridID, AggregateID<ProductGrid> GridID, AggregateID<Tile> TileID, TileInfo TileInfo) : ICommand;

/// <summary>
/// The handler stores the product ID as given, without asking the catalog whether it knows it.
/// </summary>
public record AddTileProduct(AggregateID<ProductGrid> ProductGridID, AggregateID<Tile> TileID, TileInfo TileInfo, AggregateID<Product> ProductID) : ICommand;

/// <summary>
/// Valid only for a tile that already links to a grid; position, size, texts and target are
/// replaced at once.
/// </summary>
public record ChangeTileGrid(AggregateID<ProductGrid> ProductGridID, AggregateID<ProductGrid> GridID, AggregateID<Tile> TileID, TileInfo TileInfo) : ICommand;

/// <summary>
/// Valid only for a tile that already picks a product; the whole tile is replaced.
/// </summary>
public record ChangeTileProduct(AggregateID<ProductGrid> ProductGridID, AggregateID<Tile> TileID, TileInfo TileInfo, AggregateID<Product> ProductID) : ICommand;

/// <summary>
/// Keeps width, height, title and colour; the handler doesn't check the new cell against the grid's
/// row and column counts.
/// </summary>
public record MoveTile(AggregateID<ProductGrid> ProductGridID, AggregateID<Tile> TileID, int XPos, int YPos) : ICommand;

public record RemoveTile(AggregateID<ProductGrid> ProductGridID, AggregateID<Tile> TileID) : ICommand;
