using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.UI.React;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public abstract partial class BaseCheckoutController
{
    /// <summary>
    /// Shows a preconfigured order item in the cart; the cart adds its price and delete button.
    /// </summary>
    protected abstract VNode RenderPreconfiguredOrderItem(OrderItem orderItem);
}
