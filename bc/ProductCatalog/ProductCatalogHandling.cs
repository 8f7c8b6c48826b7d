/*
 * Registers the catalog commands on the bus after resetting the catalog projection. Each handler
 * reaches its catalog or product through GetCatalog or GetProduct and changes that entry in place,
 * so a screen holding an entry sees the change. Products live inside their catalog's dictionary,
 * so a product command finds its product only under the right catalog ID.
 */
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ES;
using ALBELOR.MQ;
using static ALBELOR.ContextComponents.Shop.BC.ProductCatalog.ProductCatalogProjection;

namespace ALBELOR.ContextComponents.Shop.BC.ProductCatalog;

internal static class ProductCatalogHandling
{
    internal static void Register(Bus bus)
    {
        Projection<ProductCatalogProjection>.Reset();
        bus.Register<AddProductCatalog>(c => ProductCatalogProjection.Instance.Catalogs.AddNew(c.ProductCatalogID, new(c.ProductCatalogID, c.Info)));
        bus.Register<ChangeProductCatalog>(c => GetCatalog(c.ProductCatalogID).Info = c.Info);
        bus.Register<DisableProductCatalog>(c => GetCatalog(c.ProductCatalogID).IsDisabled = true);
        bus.Register<EnableProductCatalog>(c => GetCatalog(c.ProductCatalogID).IsDisabled = false);
        bus.Register<AddProduct>(c =>
        {
            var catalog = GetCatalog(c.ProductCatalogID);
            // The catalog is looked up first; the duplicate check then spans all catalogs through
            // the projection's product indexer, so one product ID can't sit in two catalogs.
            if (c.ProductID == default || ProductCatalogProjection.Instance[c.ProductID] != null)
                throw new InvalidOperationException($"Product {c.ProductID} cannot be added.");
            // The entry keeps its catalog, whose disabled flag and dates its validity check reads.
            catalog.Products[c.ProductID] = new(catalog, c.ProductID, c.Product);
        });
        bus.Register<ChangeProduct>(c => GetProduct(c.ProductCatalogID, c.ProductID).Product = c.Product);
        bus.Register<DisableProduct>(c => GetProduct(c.ProductCatalogID, c.ProductID).IsDisabled = true);
        bus.Register<EnableProduct>(c => GetProduct(c.ProductCatalogID, c.ProductID).IsDisabled = false);
    }

    private static ProductCatalogEntry GetCatalog(AggregateID<ProductCatalog> id)
        => ProductCatalogProjection.Instance.Catalogs.Known(id);

    private static ProductEntry GetProduct(AggregateID<ProductCatalog> catalogID, AggregateID<Product> id)
        => GetCatalog(catalogID).Products.Known(id);
}
