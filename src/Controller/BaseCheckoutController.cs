/*
 * Drives a checkout screen. It keeps a list of preconfigured order items and a cart of
 * product-based entries, and renders them beside a payment form and a product picker. Picking a
 * product turns it into a cart entry through the subclass's ProductToCartItem, and each row's
 * delete button removes that entry. The payment form gets this controller as its environment and a
 * callback to GetSubmitOrderCommand, so the order it submits reflects the lists at that moment.
 * Resetting clears both lists, replaces the payment form, then calls OnReset.
 */
using System.Diagnostics.CodeAnalysis;
using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.Order.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MUI;
using ALBELOR.MUI.Form;
using ALBELOR.UI.React;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public abstract partial class BaseCheckoutController : ICheckoutEnvironment
{        
    private readonly ProductQuickSelectController Products = new();
    private readonly List<OrderItem> PreconfiguredOrderItems = new();
    private readonly List<BaseCartItem> Cart = new();
    
    /// <summary>
    /// InitPaymentForm replaces this on construction and on every reset, so a new order never
    /// starts from the previous form's state.
    /// </summary>
    private PaymentForm CurrentPaymentForm;

    public BaseCheckoutController()
    {
        // The abstract GetPaymentSettingsProvider runs here, before any derived constructor body,
        // so overrides cannot depend on fields those constructors assign.
        InitPaymentForm();
    }

    protected abstract CashRegisterModule CashRegisterSelection { get; }
    
    public abstract string ToCurrencyString(decimal value);

    public abstract AggregateID<Account> AccountID { get; }
    
    [MemberNotNull(nameof(CurrentPaymentForm))]
    private void InitPaymentForm() => CurrentPaymentForm = new PaymentForm(GetPaymentSettingsProvider(), this, GetSubmitOrderCommand);

    void ICheckoutEnvironment.ResetPaymentForm() => Reset();

    /// <summary>
    /// Lists are cleared before the form is replaced, and OnReset runs last, so subclasses see
    /// empty lists and the fresh form.
    /// </summary>
    private void Reset()
    {
        PreconfiguredOrderItems.Clear();
        Cart.Clear();
        InitPaymentForm();
        OnReset();
    }
    
    public VNode Render()
    {
        // The left column shows the extra selections, or the cash register picker when
        // RenderExtraSelections returns null, then the preconfigured items, the cart and the
        // payment form. The right column holds the product picker.
        return DOM.Row(
            CheckoutStyles.CheckoutContainer,
            DOM.Div(
                CheckoutStyles.CartPartContainer,
                RenderExtraSelections() ?? CashRegisterSelection.Render(),
                DOM.Div(
                    CheckoutStyles.CartPart,
                    DOM.Fragment(
                        PreconfiguredOrderItems.Select(item =>
                            DOM.Row(
                                CheckoutStyles.OrderItem,
                                RenderPreconfiguredOrderItem(item),
                                DOM.Text(((item as IValueOrderItem)?.ValueInfo.Amount.GrossAmount)?.ToString("C2")),
                                DOM.DeleteButton(()=>PreconfiguredOrderItems.Remove(item))))),
                    DOM.Fragment(Cart.Select(item => DOM.Row(CheckoutStyles.OrderItem,
                        item.Render(),
                        DOM.Row(CheckoutStyles.DeleteBtnPriceRow,
                            (item as QuantityCartItem)?.RenderQuantity(),
                            DOM.Text(item.CurrentPrice.GrossAmount.ToString("C2"), CheckoutStyles.SinglePrice),
                            DOM.DeleteButton(()=>Cart.Remove(item))))))),
                CurrentPaymentForm?.Render()),
            DOM.Div(CheckoutStyles.PickerPart,
                Products.Render(IsProductSelectable ? AddToCart : null)));
    }
    
    private void AddToCart(AggregateID<Product> productID)
    {
        AddToCart(ProductToCartItem(productID));
    }

    protected void AddToCart(BaseCartItem item)
    {
        // ProductToCartItem may return null, and such picks are ignored.
        if(item != null) Cart.Add(item);
    }

    private SubmitOrder GetSubmitOrderCommand()
    {
        OrderInfo orderInfo = new(GetOrderContact(), GetExtraInfo());
        // Preconfigured items come first, then cart entries in insertion order. Each entry builds
        // its order item now, so current quantities are used.
        OrderItem[] orderItems = PreconfiguredOrderItems.Concat(Cart.Select(i => i.GetOrderItem())).ToArray();
        // Every call creates a new order ID.
        return new(AggregateID<Order>.Create(), orderInfo, orderItems, 10, new VoucherCodeProvider());
    }

    protected virtual bool IsCancelable => false;
    protected virtual bool IsSubmittable => true;
    protected virtual bool IsProductSelectable => true;

    protected void AddPreconfiguredOrderItem(OrderItem orderItem) => PreconfiguredOrderItems.Add(orderItem);
    
    protected virtual void OnReset() {}
    
    public PriceInfo PayableAmount
    {
        // Only value-typed preconfigured items count, plus each cart entry's current price;
        // preconfigured 20 and cart entries 5 and 7.5 give 32.5.
        get => PreconfiguredOrderItems.OfType<IValueOrderItem>().Select(o => o.ValueInfo.Amount).Sum()
               + Cart.Select(i => i.CurrentPrice).Sum(); 
    }

    protected virtual VNode? RenderExtraSelections() => null;
    
    protected abstract IPaymentSettingsProvider GetPaymentSettingsProvider();

    protected abstract BaseCartItem ProductToCartItem(AggregateID<Product> productID);

    protected abstract ContactInfo GetOrderContact();
    
    protected virtual IExtraOrderInfo GetExtraInfo() => null;
    
    /// <summary>
    /// Exposes the cash register picker's selection to the payment form.
    /// </summary>
    AggregateID<CashRegister> ICheckoutEnvironment.CashRegisterID => CashRegisterSelection.SelectedCashRegisterID;

    /// <summary>
    /// A cart entry tied to one product. Its OrderItemID is created once in the constructor and
    /// stays fixed for the life of the entry.
    /// </summary>
    protected abstract class BaseCartItem
    {
        protected AggregateID<Product> ProductID { get; }
        protected AggregateID<OrderItem> OrderItemID { get; }
        
        /// <summary>
        /// Calls GetOrderItem on each read; an order item that is not an IValueOrderItem counts as
        /// zero.
        /// </summary>
        public PriceInfo CurrentPrice => GetOrderItem() is IValueOrderItem { ValueInfo.Amount: var amount } ? amount : PriceInfo.Zero;

        public abstract VNode Render();
        public abstract OrderItem GetOrderItem();

        public BaseCartItem(AggregateID<Product> productID)
        {
            this.ProductID = productID;
            OrderItemID = AggregateID<OrderItem>.Create();
        }
    }

    protected abstract class QuantityCartItem : BaseCartItem
    {
        public QuantityCartItem(AggregateID<Product> productID) : base(productID) {}

        public abstract VNode RenderQuantity();
    }
    
    protected abstract class DecimalQuantityCartItem : QuantityCartItem
    {
        /// <summary>
        /// Starts at 1, is parsed with decimal.Parse and is checked against the
        /// NoLowerOrEqual0Number error state.
        /// </summary>
        public EditField<decimal> Quantity { get; } = new(()=>1m, decimal.Parse, ErroneousState.NoLowerOrEqual0Number);
        
        public DecimalQuantityCartItem(AggregateID<Product> productID) : base(productID) {}
        
        public sealed override VNode RenderQuantity()
        {
            return Quantity.Render(T.Quantity, BasicStyles.W5C);
        }
    }
    
    protected abstract class IntegerQuantityCartItem : QuantityCartItem
    {
        /// <summary>
        /// Same as the decimal variant, but parsed with int.Parse.
        /// </summary>
        public EditField<int> Quantity { get; } = new(()=>1, int.Parse, ErroneousState.NoLowerOrEqual0Number);
        
        public IntegerQuantityCartItem(AggregateID<Product> productID) : base(productID) {}
        
        public sealed override VNode RenderQuantity()
        {
            return Quantity.Render(T.Quantity, BasicStyles.W5C);
        }
    }
}
