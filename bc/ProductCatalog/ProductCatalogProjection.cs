using System.Collections;
using ALBELOR.ES;
using ALBELOR.Sys;

namespace ALBELOR.ContextComponents.Shop.BC.ProductCatalog;

/// <summary>
/// The catalogs and their products. Entries are changed in place, so a screen holding an entry sees
/// its saved values and new products.
/// </summary>
public class ProductCatalogProjection : Projection<ProductCatalogProjection>, IEnumerable<ProductCatalogProjection.ProductCatalogEntry>
{
    public class ProductCatalogEntry(AggregateID<ProductCatalog> productCatalogID, ProductCatalogInfo info)
    {
        public AggregateID<ProductCatalog> ProductCatalogID { get; } = productCatalogID;
        public ProductCatalogInfo Info { get; internal set; } = info;
        public bool IsDisabled { get; internal set; }
        public Dictionary<AggregateID<Product>, ProductEntry> Products { get; } = new();

        public ProductEntry? this[AggregateID<Product> productID] => Products.GetValueOrDefault(productID);
    }

    public class ProductEntry(ProductCatalogEntry catalog, AggregateID<Product> productID, Product product)
    {
        private readonly ProductCatalogEntry Catalog = catalog;
        public AggregateID<ProductCatalog> ProductCatalogID => Catalog.ProductCatalogID;
        public AggregateID<Product> ProductID { get; } = productID;
        public Product Product { get; internal set; } = product;
        public bool IsDisabled { get; internal set; }

        /// <summary>
        /// Valid on a date when neither the product nor its catalog is disabled and the date lies within
        /// both their periods (begin and end included; a default date leaves that side open).
        /// </summary>
        public bool IsValid(DateOnly date, out ProductInvalidReason reason)
        {
            var info = Product.ProductInfo;
            reason = IsDisabled ? ProductInvalidReason.Disabled
                : Catalog.IsDisabled ? ProductInvalidReason.CatalogDisabled
                : Before(date, info?.Begin) || Before(date, Catalog.Info.Begin) ? ProductInvalidReason.NotYetValid
                : After(date, info?.End) || After(date, Catalog.Info.End) ? ProductInvalidReason.Expired
                : ProductInvalidReason.None;
            return reason == ProductInvalidReason.None;
        }

        /// <summary>Valid today.</summary>
        public bool IsValid(out ProductInvalidReason reason) => IsValid(Time.Today, out reason);

        /// <summary>An empty query matches all; otherwise every word of it must occur in the title or description, ignoring case.</summary>
        public bool MatchesQuery(string? query)
            => new SearchQuery(query).Matches([Product.ProductInfo?.Title, Product.ProductInfo?.Description]);

        private static bool Before(DateOnly date, DateOnly? begin) => begin is { } b && b != default && date < b;

        private static bool After(DateOnly date, DateOnly? end) => end is { } e && e != default && date > e;
    }

    internal readonly Dictionary<AggregateID<ProductCatalog>, ProductCatalogEntry> Catalogs = new();

    /// <summary>An unknown or default ID gives null.</summary>
    public ProductCatalogEntry? this[AggregateID<ProductCatalog> id] => Catalogs.GetValueOrDefault(id);

    /// <summary>The product in whichever catalog holds it; an unknown or default ID gives null.</summary>
    public ProductEntry? this[AggregateID<Product> id] => Catalogs.Values.Select(c => c[id]).FirstOrDefault(p => p != null);

    public IEnumerator<ProductCatalogEntry> GetEnumerator() => Catalogs.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
