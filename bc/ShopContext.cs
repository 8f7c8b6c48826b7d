using ALBELOR.UI.Manager;

namespace ALBELOR.ContextComponents.Shop.BC;

/// <summary>
/// The shop's start-up call: made once at the host's start, it starts every projection empty and
/// wires each shop command to its handling on the application's bus.
/// </summary>
public static class ShopContext
{
    public static void Start()
    {
        var bus = Application.Bus;
        TaxRate.TaxRateHandling.Register(bus);
        ProductCatalog.ProductCatalogHandling.Register(bus);
        ProductGrid.ProductGridHandling.Register(bus);
        CashRegister.CashRegisterHandling.Register(bus);
        Order.OrderHandling.Register(bus);
        Invoice.InvoiceRequestHandling.Register(bus);
        Payment.PaymentHandling.Register(bus);
        Account.AccountHandling.Register(bus);
        Discount.DiscountHandling.Register(bus);
        Modification.ModificationHandling.Register(bus);
        ExpirationDate.ExpirationDateHandling.Register(bus);
        SpecialEvent.SpecialEventHandling.Register(bus);
    }
}
