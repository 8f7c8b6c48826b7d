/*
 * Commands for the catalog context. Catalogs are added, changed, disabled and enabled by their ID,
 * and products the same way by catalog ID plus product ID; ProductCatalogHandling applies them to
 * the projection.
 */
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;

public record AddProductCatalog(AggregateID<ProductCatalog> ProductCatalogID, ProductCatalogInfo Info) : ICommand;

public record ChangeProductCatalog(AggregateID<ProductCatalog> ProductCatalogID, ProductCatalogInfo Info) : ICommand;

public record DisableProductCatalog(AggregateID<ProductCatalog> ProductCatalogID) : ICommand;

public record EnableProductCatalog(AggregateID<ProductCatalog> ProductCatalogID) : ICommand;

/// <summary>
/// The handler refuses a default product ID or one already held by any catalog, not just this one.
/// </summary>
public record AddProduct(AggregateID<ProductCatalog> ProductCatalogID, AggregateID<Product> ProductID, Product Product) : ICommand;

/// <summary>
/// Replaces the whole Product, its info included.
/// </summary>
public record ChangeProduct(AggregateID<ProductCatalog> ProductCatalogID, AggregateID<Product> ProductID, Product Product) : ICommand;

public record DisableProduct(AggregateID<ProductCatalog> ProductCatalogID, AggregateID<Product> ProductID) : ICommand;

public record EnableProduct(AggregateID<ProductCatalog> ProductCatalogID, AggregateID<Product> ProductID) : ICommand;
