/*
 * Tests checkout, the payments list and the account balance screen end to end: data is created
 * with commands sent on the bus, screens are driven through their rendered nodes, and results are
 * read from the order, payment and account projections. CheckoutBase holds a till controller with
 * fixed settings and helpers that stock the main product grid, open funded accounts and pay by
 * clicking a method and typing its amount. Each lookup renders the screen again, so it sees the
 * state the previous click or input left.
 */
using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.Account.Command;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.CashRegister.Command;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.Order.Command;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.BC.Payment.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid;
using ALBELOR.ContextComponents.Shop.BC.ProductGrid.Command;
using ALBELOR.ContextComponents.Shop.UI.Controller;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.Sys;
using ALBELOR.UI.React;

namespace Shop.Tests;

public abstract class CheckoutBase : ShopTest
{
    public record Priced(decimal Price) : Product;
    public record Owner : IAccountOwner;

    /// <summary>
    /// A single-day filter: To equals From and only that day is in range, so moving From to
    /// tomorrow hides whatever was made today; its Render returns null.
    /// </summary>
    public class Dates : IDateFilter
    {
        public DateOnly From { get; set; } = Time.Today;
        public DateOnly To => From;
        public bool IsInRange(DateOnly d) => d == From;
        public VNode Render() => null!;
    }

    /// <summary>
    /// Acts as its own payment settings: the given fees, voucher payments disabled and a tax of 0.1
    /// on tips and on fees.
    /// </summary>
    public class Till(AggregateID<Account> account = default, params PaymentFee[] fees) : BaseCheckoutController, IPaymentSettingsProvider
    {
        public IEnumerable<PaymentFee> PaymentFees => fees;
        public IEnumerable<ManualPaymentHandlingType>? DisabledManualTypes => [ManualPaymentHandlingType.voucher];
        public decimal TipTax => 0.1m;
        public decimal PaymentFeeTax => 0.1m;
        /// <summary>
        /// Each access builds a new module without a session.
        /// </summary>
        protected override CashRegisterModule CashRegisterSelection => new();
        public override string ToCurrencyString(decimal v) => $"{v:0.00}";
        public override AggregateID<Account> AccountID => account;
        protected override IPaymentSettingsProvider GetPaymentSettingsProvider() => this;
        protected override BaseCartItem ProductToCartItem(AggregateID<Product> id) => new Item(id);
        protected override ContactInfo GetOrderContact() => Info("Ann").Contact;
        protected override VNode RenderPreconfiguredOrderItem(OrderItem o) => DOM.Text("Fixed");
        /// <summary>
        /// Adds a fixed item of quantity 1 and gross x with the default product id, rendered as
        /// Fixed.
        /// </summary>
        public void Fix(decimal x) => AddPreconfiguredOrderItem(new ProductOrderItem(New<OrderItem>(), default, 1, Gross(x)));

        /// <summary>
        /// Priced from the catalog projection as the Priced product's price times the quantity; its
        /// render shows the title, which Tap looks for.
        /// </summary>
        private class Item(AggregateID<Product> id) : IntegerQuantityCartItem(id)
        {
            private Product P => ProductCatalogProjection.Instance[ProductID]!.Product;
            public override VNode Render() => DOM.Text(P.ProductInfo!.Title);
            public override OrderItem GetOrderItem() => new ProductOrderItem(OrderItemID, ProductID, Quantity.Value, Gross(((Priced)P).Price * Quantity.Value));
        }
    }

    protected static AggregateID<X> New<X>() => AggregateID<X>.Create();
    /// <summary>
    /// Both amounts of the inner value are x.
    /// </summary>
    protected static ValueInfo Gross(decimal x) => new(new(x, x));
    /// <summary>
    /// All given commands go in one BatchCommand send.
    /// </summary>
    protected static void Send(params ICommand[] c) => ALBELOR.UI.Manager.Application.Bus.Send(new BatchCommand(c));
    protected static OrderInfo Info(string first) => new(new(first, "Lee", null, null, Languages.en), null);

    /// <summary>
    /// The first call creates a 5 by 5 main grid; every call then adds a catalog with one priced
    /// product and a 1 by 1 tile for it at 0,0, titled as the product.
    /// </summary>
    protected static void Tile(string title, decimal price)
    {
        var grids = ProductGridProjection.Instance;
        if (grids.MainGridID == default) { var g = New<ProductGrid>(); Send(new OpenProductGrid(g, new(5, 5, "Main")), new SetMainGrid(g)); }
        var (cat, p) = (New<ProductCatalog>(), New<Product>());
        Send(new AddProductCatalog(cat, new("Shop", default, default)),
             new AddProduct(cat, p, new Priced(price) { ProductInfo = new(title, null, [], default, default, false) }),
             new AddTileProduct(grids.MainGridID, New<Tile>(), new(0, 0, 1, 1, title, null), p));
    }

    /// <summary>
    /// Clicks the first clickable node with a direct child carrying the title, so a tile is matched
    /// by its label.
    /// </summary>
    protected static void Tap(Till till, string title)
        => till.Render().FindAll(n => n.OnClick != null && n.Children.Any(c => c.Text == title)).First().Click();

    /// <summary>
    /// Opens an account and submits an order carrying an AccountWithdrawalOrderItem of the deposit;
    /// the tests then see that amount as the account's balance.
    /// </summary>
    protected static AggregateID<Account> OpenWith(decimal deposit)
    {
        var a = New<Account>();
        Send(new OpenAccount(a, new Owner()), new SubmitOrder(New<Order>(), Info("Ann"), [new AccountWithdrawalOrderItem(New<OrderItem>(), null, null, a, deposit)]));
        return a;
    }

    protected static VNode At(Till till, string text, string kind = "button") => Get(till.Render(), text, kind);

    /// <summary>
    /// The amount goes into the input labelled with the method's name.
    /// </summary>
    protected static void Pay(Till till, string method, string amount)
    {
        At(till, method).Click();
        At(till, method, "input").Type(amount);
    }
}

public class CheckoutTests : CheckoutBase
{
    [Fact]
    public void TappedAndFixedItemsArePaidInCashWithTipAndFeeThenTheCheckoutIsEmpty()
    {
        Tile("Coffee", 3.5m);
        Tile("Cake", 4m);
        var till = new Till(default, new PaymentFee(new CashPayment(), 0.5m, 0.1m, 0, 0));
        till.Fix(1m);
        Tap(till, "Coffee");
        Tap(till, "Cake");
        // The first Quantity input is Coffee's, tapped first: 2 × 3.5 = 7, so the sub total is 1 +
        // 7 + 4 = 12.
        At(till, "Quantity", "input").Type("2");
        Pay(till, "Cash", "20");
        // With a 1.00 tip the fee is 0.5 + 10% of 13 = 1.80 and the total 12 + 1.80 + 1 = 14.80,
        // leaving 5.20 change from 20.
        At(till, "Tip", "input").Type("1");
        var shown = string.Join("|", till.Render().Texts());
        // The fee is taken on the 13.00 owed, not on the 20.00 given.
        Assert.Contains("Sub total: |12.00|Fee: |1.80|Tip: |Tip|Total: |14.80", shown);
        Assert.Contains("Change money: |5.20", shown);
        At(till, "Submit").Click();
        // Submitting makes one order with an invoice requested and one cash payment holding total,
        // cash given, change, tip and fee; the till is then emptied and its tip back at 0.00.
        var order = Assert.Single(OrderProjection.Instance);
        Assert.True(order.InvoiceRequested);
        Assert.Equal([1m, 7m, 4m], order.Items.Select(i => ((IValueOrderItem)i).ValueInfo.Amount.GrossAmount));
        var pay = Assert.IsType<CashPaymentInfo>(Assert.Single(PaymentProjection.Instance).PaymentInfo);
        Assert.Equal((order.OrderID, 14.8m, 20m, 5.2m, 1m, 1.8m), (pay.OrderID, pay.Amount, pay.CashGiven, pay.Change, pay.TipInfo!.GrossAmount, pay.FeeInfo!.GrossAmount));
        Assert.Equal(0m, till.PayableAmount.GrossAmount);
        Assert.Equal("0.00", At(till, "Tip", "input").Value);
    }

    [Fact]
    public void TheAccountPaysUpToItsBalanceAndACardTheRest()
    {
        var account = OpenWith(5m);
        var till = new Till(account);
        till.Fix(12m);
        // The account pays at most its 5.00 balance; Card then takes the rest, 12 + 1 tip − 5 = 8.
        At(till, "Account balance").Click();
        // No Voucher button, as the till lists voucher among its disabled manual types.
        Assert.Null(till.Render().Find("Voucher", "button"));
        At(till, "Tip", "input").Type("1");
        At(till, "Card").Click();
        Assert.Equal(("5.00", "8.00"), (At(till, "Account balance", "input").Value, At(till, "Card", "input").Value));
        At(till, "Submit").Click();
        Assert.Equal(0m, AccountProjection.Instance[account]!.Balance);
        // The account payment is registered before the card payment and leaves the balance at 0.
        Assert.Equal([PaymentMethod.accountBalance, PaymentMethod.manual], PaymentProjection.Instance.Select(p => p.PaymentInfo.PaymentMethod));
        // The tip is booked once, not once a payment.
        Assert.Equal(1m, PaymentProjection.Instance.Sum(p => p.PaymentInfo.TipInfo?.GrossAmount ?? 0));
    }

    /// <summary>
    /// With 12 owed and 5 on account: 15 by card exceeds what is owed, 5 by card falls short and 12
    /// from the account exceeds its balance; each shows its message and registers no payment.
    /// </summary>
    [Theory]
    [InlineData("Card", "15", "Too much money given")]
    [InlineData("Card", "5", "Not enough money given")]
    [InlineData("Account balance", "12", "Not enough money on account")]
    public void WrongAmountsAreRefusedWithTheirMessage(string method, string amount, string message)
    {
        var till = new Till(OpenWith(5m));
        till.Fix(12m);
        Pay(till, method, amount);
        At(till, "Submit").Click();
        Assert.NotNull(till.Render().Find(message, "text"));
        Assert.Empty(PaymentProjection.Instance);
    }

    [Fact]
    public void CashOnTopOfACardThatCoversTheTotalIsRefused()
    {
        var till = new Till();
        till.Fix(12m);
        // The card alone already covers the 12 owed, so the added cash makes it too much.
        Pay(till, "Card", "15");
        Pay(till, "Cash", "5");
        At(till, "Submit").Click();
        Assert.NotNull(till.Render().Find("Too much money given", "text"));
        Assert.Empty(PaymentProjection.Instance);
    }

    [Fact]
    public void AnExistingOrderIsPaidWithoutANewOrder()
    {
        var till = new Till();
        till.Fix(4m);
        var id = New<Order>();
        Send(new SubmitOrder(id, Info("Bob"), []));
        // A payment form for an existing order; Card is clicked with no amount typed, and the 4.00
        // on the till is paid against that order, which stays the only one.
        var form = new PaymentForm(till, till, id);
        Get(form.Render(), "Card", "button").Click();
        Get(form.Render(), "Submit", "button").Click();
        Assert.True(Assert.Single(OrderProjection.Instance).InvoiceRequested);
        var pay = Assert.Single(PaymentProjection.Instance).PaymentInfo;
        Assert.Equal((id, 4m), (pay.OrderID, pay.Amount));
    }
}

public class PaymentsListTests : CheckoutBase
{
    private class List(IDateFilter f) : BasePaymentsController
    {
        protected override string RenderCurrency(decimal v) => $"{v:0.00}";
        protected override IDateFilter DateFilter => f;
    }

    /// <summary>
    /// Submits an order and registers its payment at the given till: left at the default type it is
    /// cash with 2x given and x change, else a manual payment of that type.
    /// </summary>
    private static void Paid(string first, AggregateID<CashRegister> till, decimal x, ManualPaymentHandlingType type = default)
    {
        var o = New<Order>();
        Send(new SubmitOrder(o, Info(first), []), new RegisterPayment(New<Payment>(), type == default
            ? new CashPaymentInfo(o, x, 2 * x, x, 0, null, null, null, till) : new ManualPaymentInfo(o, x, type, null, 0, null, null, null, till)));
    }

    [Fact]
    public void PaymentsAreListedFilteredAndTotalled()
    {
        var (front, back) = (New<CashRegister>(), New<CashRegister>());
        Send(new RegisterCashRegister(front, new("Front", [])), new RegisterCashRegister(back, new("Back", [])));
        Paid("Ann", front, 10m);
        Paid("Bob", back, 5m, ManualPaymentHandlingType.card);
        Paid("Cy", front, 2.5m, ManualPaymentHandlingType.bankTransfer);
        var dates = new Dates();
        var list = new List(dates);
        // Shown joins the sorted names from the five-cell rows, then appends the last text, the
        // total.
        string Shown() => string.Join(",", list.Render().FindAll(n => n.Kind == "row" && n.Children.Count == 5).Select(r => r.Children[1].Text).Order()) + "=" + list.Render().Texts().Last();
        // Filter controls come from the header render, the rows from the full render.
        VNode Pick(string text, string kind = "option") => Get(list.RenderHeader(), text, kind);
        Assert.Contains($"{PaymentProjection.Instance.First().DateTimeOffset:g}|Ann Lee|Front|Cash 20.00|10.00", string.Join("|", list.Render().Texts()));
        // 10 + 5 + 2.5 = 17.50.
        Assert.Equal("Ann Lee,Bob Lee,Cy Lee=17.50", Shown());
        // The search ignores case: bob finds Bob Lee.
        Pick("Search", "input").Type("bob");
        Assert.Equal("Bob Lee=5.00", Shown());
        Pick("Search", "input").Type("");
        // Enabling the till filter and picking Front leaves Ann and Cy, 10 + 2.5 = 12.50.
        Pick("Filter cash register", "checkbox").Click();
        Pick("Front").Click();
        Assert.Equal("Ann Lee,Cy Lee=12.50", Shown());
        // Turning on the method filter leaves only Ann's cash payment; picking Manual leaves Cy,
        // since Bob's manual payment was made at Back.
        Pick("Filter payment method", "checkbox").Click();
        Assert.Equal("Ann Lee=10.00", Shown());
        Pick("Manual").Click();
        Assert.Equal("Cy Lee=2.50", Shown());
        // No payment is cancelled; back on Committed, moving the day forward also empties the
        // list.
        Pick("Cancelled").Click();
        Assert.Equal("=0.00", Shown());
        Pick("Committed").Click();
        dates.From = Time.Today.AddDays(1);
        Assert.Equal("=0.00", Shown());
    }
}

public class AccountBalanceTests : CheckoutBase
{
    /// <summary>
    /// Owner is a record with no members, so this Owner equals the one each OpenWith uses.
    /// </summary>
    private class Screen(IDateFilter f) : BaseAccountBalanceController(new Owner(), f, new CashRegisterModule())
    {
        protected override OrderInfo? GetOrderInfo() => Info("Ann");
    }

    /// <summary>
    /// The history: the second cell's text of each row of the single pager.
    /// </summary>
    private static IEnumerable<string?> History(VNode body) => body.FindAll(n => n.Kind == "pager").Single().Children.Select(r => r.Children[1].Text);

    /// <summary>
    /// Opens the pay-out dialog from the back header, enters the amount and pays in cash.
    /// </summary>
    private static void PayOut(Screen screen, string amount)
    {
        Get(screen.RenderBackHeader(), "Pay out", "button").Click();
        Get(screen.RenderBody(), "Amount", "input").Type(amount);
        Get(screen.RenderBody(), "Cash", "button").Click();
    }

    [Fact]
    public void APayOutUpToTheBalanceShowsInBalanceAndHistory()
    {
        var dates = new Dates();
        var screen = new Screen(dates);
        Assert.NotNull(screen.RenderBody().Find("No account exists", "text"));
        OpenWith(50m);
        // 0 is refused as no amount selected and 60 as more than the 50 balance; the message
        // appears inside the Pay out modal.
        foreach (var (amount, error) in new[] { ("0", "Select Amount"), ("60", "Not enough money on account") })
        {
            PayOut(screen, amount);
            Assert.Contains(error, Get(screen.RenderBody(), "Pay out", "modal").Texts());
        }
        PayOut(screen, "20");
        var body = screen.RenderBody();
        // Paying out 20 leaves 30, shown in the current culture's currency format.
        Assert.NotNull(body.Find(30m.ToString("C2"), "h3"));
        Assert.Equal(["Deposit", "Pay out"], History(body));
        // The pay out is a cash payment of −20 with −20 given, on an order whose only item is an
        // account withdrawal.
        var pay = Assert.IsType<CashPaymentInfo>(Assert.Single(PaymentProjection.Instance).PaymentInfo);
        Assert.Equal((-20m, -20m), (pay.Amount, pay.CashGiven));
        Assert.IsType<AccountWithdrawalOrderItem>(Assert.Single(OrderProjection.Instance[pay.OrderID]!.Items));
        // Moving the date filter to tomorrow empties the history.
        dates.From = Time.Today.AddDays(1);
        Assert.Empty(History(screen.RenderBody()));
    }
}
