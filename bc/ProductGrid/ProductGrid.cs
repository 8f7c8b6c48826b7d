using System.Collections;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC.ProductGrid;

/// <summary>Aggregate marker of a quick-select grid.</summary>
public class ProductGrid
{
}

/// <summary>Marker of a tile on a grid, used as the T of its ID.</summary>
public class Tile
{
}

/// <summary>Rows before columns.</summary>
public record GridInfo(int RowCount, int ColumnCount, string? Name);

/// <summary>Position and size in cells; XPos is the column, YPos the row, both from 0.</summary>
public record TileInfo(int XPos, int YPos, int Width, int Height, string? Title, string? BackgroundColor);

public class ProductGridProjection : Projection<ProductGridProjection>, IEnumerable<ProductGridProjection.ProductGridEntry>
{
    public class ProductGridEntry(AggregateID<ProductGrid> productGridID, GridInfo info)
    {
        internal GridInfo Info { get; set; } = info;
        public AggregateID<ProductGrid> ProductGridID { get; } = productGridID;
        public string? Name => Info.Name;
        public int RowCount => Info.RowCount;
        public int ColumnCount => Info.ColumnCount;

        /// <summary>Width of a cell in percent of the grid: 100 / ColumnCount (20 for 5 columns).</summary>
        public float ColumnWidth => 100f / ColumnCount;

        /// <summary>Height of a cell in percent of the grid: 100 / RowCount.</summary>
        public float RowHeight => 100f / RowCount;

        public Dictionary<AggregateID<Tile>, TileEntry> Tiles { get; } = new();
        public bool IsMainGrid { get; internal set; }
    }

    public abstract record TileEntry(AggregateID<Tile> ID, TileInfo Info);

    /// <summary>A tile that picks a product.</summary>
    public record TileProduct(AggregateID<Tile> ID, TileInfo Info, AggregateID<Product> ProductID) : TileEntry(ID, Info);

    /// <summary>A tile that opens another grid.</summary>
    public record TileGrid(AggregateID<Tile> ID, AggregateID<ProductGrid> GridID, TileInfo Info) : TileEntry(ID, Info);

    internal readonly Dictionary<AggregateID<ProductGrid>, ProductGridEntry> Grids = new();

    /// <summary>The grid the view starts on; default while none is set.</summary>
    public AggregateID<ProductGrid> MainGridID { get; internal set; }

    /// <summary>An unknown or default ID gives null.</summary>
    public ProductGridEntry? this[AggregateID<ProductGrid> id] => Grids.GetValueOrDefault(id);

    public IEnumerator<ProductGridEntry> GetEnumerator() => Grids.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
