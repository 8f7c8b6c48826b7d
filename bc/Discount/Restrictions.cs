using ALBELOR.ContextComponents.Shop.BC.Discount;
using ALBELOR.ContextComponents.Shop.BC.Modification;
using ALBELOR.ES;

namespace ALBELOR.ContextComponents.Shop.BC;

// The restrictions and coupon shared by discounts (BC.Discount) and discount modifications
// (BC.Modification); they live here so both the discount and the modification screens see one type.

public record DiscountableProduct(AggregateID<ProductCatalog.Product> ProductID);

/// <summary>Applies to the listed products.</summary>
public record DiscountProductRestriction(DiscountableProduct[] Products) : IDiscountRestriction, IModificationRestriction;

/// <summary>Applies to the products of the listed catalogs.</summary>
public record DiscountProductCatalogRestriction(AggregateID<ProductCatalog.ProductCatalog>[] ProductCatalogs)
    : IDiscountRestriction, IModificationRestriction;

/// <summary>Applies to everything.</summary>
public record DiscountEverything : IDiscountRestriction, IModificationRestriction;

/// <summary>Makes a discount a coupon: entering the activation code applies it (optionally tied to a product).</summary>
public record CouponInfo(string ActivationCode, AggregateID<ProductCatalog.Product> ProductID);
