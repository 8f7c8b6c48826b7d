/*
 * Renders a shop back-office screen where a user picks a product catalog, browses its products and
 * edits either the catalog or one product in a side panel. BaseProductController keeps the
 * selected catalog and at most one open form in its fields. Each click handler swaps those fields,
 * and the next Render call shows the result. The nested forms turn field edits into catalog and
 * product commands wrapped in CommandAction, and call back into the controller to close or
 * reselect. Subclasses supply type-specific product buttons and forms through two abstract
 * methods, and PriceForm and CharacteristicsInfoForm are building blocks that product forms can
 * embed.
 */
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Form;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.BC.TaxRate;
using ALBELOR.ContextComponents.Shop.UI.Style;
using Components = ALBELOR.MUI.Components;
using ButtonType = ALBELOR.MUI.DOM.ButtonType;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public abstract class BaseProductController
{
    /// <summary>
    /// Catalog whose products are listed. It is null when the projection held no enabled catalog at
    /// construction.
    /// </summary>
    protected ProductCatalogProjection.ProductCatalogEntry? SelectedProductCatalog;
    /// <summary>
    /// The edit panel shows one of these two forms, and Render prefers the catalog form when both
    /// are set. The row icons, the dropdown and the plus icon clear the other form when they open
    /// theirs.
    /// </summary>
    protected ProductCatalogForm? CurrentlyEditedCatalog;
    protected IProductForm? CurrentProduct;
    
    /// <summary>
    /// Toggled by the checkbox. While false, disabled catalogs and products are filtered out of
    /// both lists.
    /// </summary>
    protected bool ShowDisabled = false;
    
    /// <summary>
    /// Reset callback handed to ProductCatalogForm. Close passes the default id, which only drops
    /// the form. Apply and enable/disable pass the real id, and the catalog is re-read from the
    /// projection so the list shows its new state. The null-forgiving index expects the projection
    /// to hold that id.
    /// </summary>
    private void CloseCatalogForm(AggregateID<ProductCatalog> id)
    {
        CurrentlyEditedCatalog = null;
        if (id != default)
            SelectedProductCatalog = ProductCatalogProjection.Instance[id]!;
    }

    public BaseProductController()
    {
        // Starts on the first enabled catalog in projection order, or null if there is none.
        // ShowDisabled plays no part in this initial choice.
        SelectedProductCatalog = ProductCatalogProjection.Instance.FirstOrDefault(entry => !entry.IsDisabled);
    }
    
    public VNode Render()
    {
        // The left column holds the disabled toggle, the catalog picker and the product list. The
        // right column exists only while a form is open. The close callback given to a product
        // form clears CurrentProduct, so the next render drops that column.
        return DOM.Row(ProductStyles.ProductOuterContainer,
            DOM.Col(ProductStyles.ProductCatalogsContainer,
                DOM.Div(ProductStyles.CheckBoxStyle, DOM.CheckBox(Tr.ShowDisabled, () => ShowDisabled, b => ShowDisabled = b)),
                RenderProductCatalogSelection(),
                RenderCurrentCatalog()),
            (CurrentlyEditedCatalog != null || CurrentProduct != null)
                ? DOM.Col(ProductStyles.EditAreaContainer,
                    CurrentlyEditedCatalog?.Render() ?? CurrentProduct?.Render(() => CurrentProduct = null))
                : null);
    }
    
    private VNode RenderProductCatalogSelection()
    {
        // Sorted by name, so the dropdown order does not follow projection order.
        var allProductCatalogs = ProductCatalogProjection.Instance
            .Where(pc=> ShowDisabled || !pc.IsDisabled)
            .OrderBy(c => c.Info.Name);
        
        // Picking a catalog discards an open catalog form but leaves an open product form in
        // place.
        return DOM.Row(ProductStyles.ProductCatalogRow,
            DOM.H3(Tr.ProductCatalog, ProductStyles.Headline),
            Components.DropdownPickerComponent<ProductCatalogProjection.ProductCatalogEntry>.Use(SelectedProductCatalog?.Info.Name ?? "_select catalog", allProductCatalogs, entry => DOM.Text(entry.Info.Name), entry =>
            {
                SelectedProductCatalog = entry;
                CurrentlyEditedCatalog = null;
            }),
            SelectedProductCatalog == null ? null : DOM.Icon("fas fa-pencil-alt", style: ProductStyles.ProductIcon)
                .WithOnClick(() => CurrentlyEditedCatalog = new ProductCatalogForm(SelectedProductCatalog, CloseCatalogForm)),
            DOM.Icon("fas fa-plus", style: ProductStyles.GreenProductIcon)
                .WithOnClick(() =>
                {
                    // The new catalog form starts with a default id, which later makes Apply send
                    // AddProductCatalog. The product form is closed so that the new catalog form
                    // is the one shown.
                    CurrentlyEditedCatalog = new ProductCatalogForm(CloseCatalogForm);
                    CurrentProduct = null;
                }));
    }
    
    private VNode? RenderCurrentCatalog()
    {
        if (SelectedProductCatalog == null)
            return null;

        // An entry with the default id yields an empty fragment with no product buttons.
        return DOM.Fragment(
            SelectedProductCatalog.ProductCatalogID == default ? null : RenderProductSelection(SelectedProductCatalog));
    }

    private VNode RenderProductSelection(ProductCatalogProjection.ProductCatalogEntry catalog)
    {
        // The new-product buttons get a setter that opens the created form in the edit panel.
        // Products are ordered by the text of their title, and with the default string comparer,
        // products without a title sort first.
        return DOM.Fragment(
            RenderNewProductButtons(catalog.ProductCatalogID, f => CurrentProduct = f)
                .WithStyle(ProductStyles.NewProductButtonsRow),
            
            DOM.Div(ProductStyles.ProductContainer,
                catalog.Products.Values
                    .Where(p => ShowDisabled || !p.IsDisabled)
                    .OrderBy(p => p.Product.ProductInfo?.Title?.ToString())
                    .Select(RenderProductRow)));
    }
    
    private VNode RenderProductRow(ProductCatalogProjection.ProductEntry product)
    {
        // Every listed product is expected to carry ProductInfo, because its title and dates are
        // read directly.
        ProductInfo info = product.Product.ProductInfo!;
        return DOM.Row(ProductStyles.ProductOverview,
            DOM.Text(info.Title, ProductStyles.ProductOverviewText & BasicStyles.W7C),
            DOM.Text(info.Begin.ToString("d"), ProductStyles.ProductOverviewText & BasicStyles.W6C),
            DOM.Text(info.End.ToString("d"), ProductStyles.ProductOverviewText & BasicStyles.W6C),
                product.IsDisabled
                    ? DOM.Button(T.Enable, ButtonType.Create, () => new CommandAction(new EnableProduct(product.ProductCatalogID, product.ProductID)), default(DOM.Size))
                    : DOM.Button(T.Disable, ButtonType.Warning, () => new CommandAction(new DisableProduct(product.ProductCatalogID, product.ProductID)), default(DOM.Size)),
                DOM.Icon("fas fa-pencil-alt", style: ProductStyles.ProductIcon)
                    .WithOnClick(() =>
                    {
                        // Editing passes makeCopy false. The copy icon below passes true to
                        // MakeForm instead.
                        CurrentProduct = MakeForm(product, false);
                        CurrentlyEditedCatalog = null;
                    }),
                DOM.Icon("far fa-copy", style: ProductStyles.ProductIcon)
                    .WithOnClick(() =>
                    {
                        CurrentProduct = MakeForm(product, true);
                        CurrentlyEditedCatalog = null;
                    }));
    }
    
    /// <summary>
    /// Subclasses render the buttons that create products of their own types and hand each new form
    /// to setNewProduct.
    /// </summary>
    protected abstract VNode RenderNewProductButtons(AggregateID<ProductCatalog> productCatalogID, Action<IProductForm> setNewProduct);

    /// <summary>
    /// Builds the form for an existing product. A null result leaves no product form open, and
    /// because the catalog form is cleared too, the edit column disappears.
    /// </summary>
    protected abstract IProductForm? MakeForm(ProductCatalogProjection.ProductEntry product, bool makeCopy);

    /// <summary>
    /// Both catalog and product forms use this. The fields read the entry lazily through the
    /// getters. A missing or default date falls back to today for the start and to today plus 100
    /// years for the end, so a new entry shows an effectively open-ended range. The value of today
    /// is captured once, when the form is built.
    /// </summary>
    private static (DateEditField begin, DateEditField end) InitBeginAndEnd(Func<DateOnly?> getBegin, Func<DateOnly?> getEnd)
    {
        var now = Time.Today;
        var begin = new DateEditField(() => DateOrDefault(getBegin(), now), null);
        var end = new DateEditField(() => DateOrDefault(getEnd(), now.AddYears(100)), null);
        
        
        return (begin, end);
    }

    /// <summary>
    /// Treats both null and the DateOnly default value as missing. For example, a null end with a
    /// default of today plus 100 years returns that later date, and any other date is returned
    /// unchanged.
    /// </summary>
    internal static DateOnly DateOrDefault(DateOnly? value, DateOnly @default)
    {
        if (value is { }v && v != default)
            return v;
        else
            return @default;
    }
    
    /// <summary>
    /// Edits a catalog's name and validity range in the controller's edit panel. It reports the
    /// affected catalog id through ResetAction, so the controller can close the form and reselect.
    /// </summary>
    public class ProductCatalogForm : Form<ProductCatalogProjection.ProductCatalogEntry>
    {
        private readonly Action<AggregateID<ProductCatalog>> ResetAction;
        private readonly EditField<string> Name;
        private readonly DateEditField Start;
        private readonly DateEditField End;
        public bool IsDisabled => Entry.IsDisabled;

        /// <summary>
        /// Form for a new catalog. The entry has the default id and an info with a null name and
        /// default dates, so the name starts empty and the dates take InitBeginAndEnd's fallbacks.
        /// </summary>
        public ProductCatalogForm(Action<AggregateID<ProductCatalog>> reset) : this(new(default, new(null, default, default)), reset)
        {
        }

        public ProductCatalogForm(ProductCatalogProjection.ProductCatalogEntry entry, Action<AggregateID<ProductCatalog>> reset) : base(entry, false, false, null)
        {
            ResetAction = reset;
            // The identity parser keeps the name exactly as typed, and validation uses
            // NoWhiteSpaceString.
            Name = new(() => Entry.Info.Name, s => s, ErroneousState.NoWhiteSpaceString);
            (Start, End) = InitBeginAndEnd(()=>Entry.Info.Begin, ()=>Entry.Info.End);
        }

        /// <summary>
        /// Cancel and Apply appear only after an edit. Otherwise Close calls ResetAction with the
        /// default id, which drops the form and keeps the selected catalog.
        /// </summary>
        public VNode Render() => DOM.Div(Name.Render(T.Name),
            DOM.Row(Start.Render(T.Start), End.Render(T.End)),
            DOM.Row(EnableDisableBtn(), HasChanged
                ? DOM.Fragment(DOM.Button(T.Cancel, ButtonType.Cancel, Reset), DOM.Button(T.Apply, ButtonType.Create, Apply))
                : DOM.Button(T.Close, ButtonType.Cancel, ()=>ResetAction(default))));

        private VNode? EnableDisableBtn()
        {
            // An unsaved catalog has no id to enable or disable, so no button is shown.
            if (Entry.ProductCatalogID == default)
                return null;
            
            ICommand command = !IsDisabled 
                ? new DisableProductCatalog(Entry.ProductCatalogID) 
                : new EnableProductCatalog(Entry.ProductCatalogID);
            
            return Btn(IsDisabled ? T.Enable : T.Disable, command);
        }

        /// <summary>
        /// Returns no action while any field is in error. For a new catalog, the id is generated
        /// here before the command is sent, so the success callback can select that catalog.
        /// </summary>
        private CommandAction? Apply()
        {
            if (HasErrors)
                return null;

            var info = new ProductCatalogInfo(Name.Value, Start.Value, End.Value);

            if (Entry.ProductCatalogID == default)
            {
                var id = AggregateID<ProductCatalog>.Create();
                return new CommandAction(new AddProductCatalog(id, info), onSucceed: () => ResetAction(id));
            }
            else
                return new CommandAction(new ChangeProductCatalog(Entry.ProductCatalogID, info), onSucceed: () => ResetAction(Entry.ProductCatalogID));
        }

        private VNode Btn(string title, ICommand command)
        {
            // Enable and disable also pass the current id on success, which closes the form and
            // refreshes the selected entry from the projection.
            void Side() => ResetAction(Entry.ProductCatalogID);
            return DOM.Button(title, ButtonType.Create,
                () => new CommandAction(command, onSucceed: Side));
        }
    }


    /// <summary>
    /// The only contract the controller needs from a product form: render with a callback that
    /// closes the panel.
    /// </summary>
    public interface IProductForm
    {
        VNode Render(Action close);
    }
    
    /// <summary>
    /// Shared editing for every product type: localized title and description, validity dates, the
    /// discount flag and optional sub-products. Subclasses add their own fields through
    /// RenderSpecificFields and supply the typed product through GetCurrentProduct. The base merges
    /// both into one command on Apply.
    /// </summary>
    public abstract class BaseProductForm<TProduct> : Form<TProduct>, IProductForm
        where TProduct : Product
    {
        /// <summary>
        /// A default ProductID marks a new product, and Apply uses this to choose between
        /// AddProduct and ChangeProduct.
        /// </summary>
        protected readonly AggregateID<Product> ProductID;
        protected readonly AggregateID<ProductCatalog> ProductCatalogID;
        protected readonly LanguagePicker Language;
        protected readonly LocalizableStringEditField Title;
        protected readonly LocalizableStringEditField Description;
        protected readonly DateEditField Begin;
        protected readonly DateEditField End;
        protected readonly FormList<SubProductForm> SubProducts;
        protected readonly BoolEditField UnDiscountable;
        /// <summary>
        /// Message from a failed command, shown next to the Apply button.
        /// </summary>
        private string? ErrorText;
        
        /// <summary>
        /// Null leaves the choice of languages to LanguagePicker. ShowSubproducts false hides the
        /// sub-product section unless a subclass overrides it.
        /// </summary>
        protected virtual IEnumerable<Languages>? LanguagePickerLanguages => null;
        protected virtual bool ShowSubproducts { get; } = false;
        protected abstract VNode RenderSpecificFields();
        
        public BaseProductForm(AggregateID<Product> productID, AggregateID<ProductCatalog> productCatalogID, TProduct entry) : base(entry, false, true, null)
        {
            ProductID = productID;
            ProductCatalogID = productCatalogID;
            
            // LanguagePickerLanguages is a virtual call made from this constructor, so an override
            // runs before the subclass constructor body and must not rely on fields that body
            // sets.
            Language = new LanguagePicker(LanguagePickerLanguages);
            Title = new LocalizableStringEditField(()=>Entry.ProductInfo?.Title, Language, ErroneousState.NoWhiteSpaceString);
            Description = new LocalizableStringEditField(()=>Entry.ProductInfo?.Description, Language);

            (Begin, End) = InitBeginAndEnd(() => Entry.ProductInfo?.Begin, () => Entry.ProductInfo?.End);

            // Repeated sub-product ids are folded into one row with a quantity, in order of first
            // appearance. For example, [A, A, B] becomes rows (A, 2) and (B, 1). GetSubProducts
            // expands them back, so [A, B, A] is saved as [A, A, B].
            SubProducts = new(() => Entry.ProductInfo?.SubProducts.GroupBy(sp => sp).Select(group => new SubProductForm(group.Key, group.Count())));
            UnDiscountable = new(()=>Entry.ProductInfo?.UnDiscountable ?? false);

            RegisterForms(SubProducts);
        }

        public VNode Render(Action close)
        {
            // Apply is enabled only when a title exists, no field has errors, something changed
            // and every sub-product row has a product picked. A row added with the default id
            // blocks saving until a product is chosen. A failure stores its message for display,
            // and success invokes close.
            return DOM.Div(ProductStyles.ProductEdit,
                Language.Render(),
                DOM.Row(Title.Render(T.Title), Description.Render(T.Description)),
                DOM.Row(BasicStyles.AlignItemsBaseline, 
                    Begin.Render(T.Start),
                    End.Render(T.End),
                    UnDiscountable.Render(Tr.DoNotAllowDiscounts)),
                RenderSpecificFields(),
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    HasChanged
                        ? DOM.Fragment(DOM.Button(T.Cancel, ButtonType.Cancel, close, HasChanged),
                                       DOM.Button(T.Apply, ButtonType.Create,
                                                  () => new CommandAction(Apply(),
                                                      e => ErrorText = e.Message,
                                                      close), 
                                                  (string?)Title.Value != null && !HasErrors && HasChanged && SubProducts.All(s => s.ProductID.Value != default)),
                                       DOM.Text(ErrorText).WithCustomStyle("color: red;"))
                        : DOM.Button(T.Close, ButtonType.Cancel, close)));
        }
        
        /// <summary>
        /// Render does not call this. Subclasses place it inside RenderSpecificFields, and it
        /// renders nothing unless ShowSubproducts is true. New rows start with no product and a
        /// quantity of 1.
        /// </summary>
        protected VNode? RenderSubProducts()
        {
            if (!ShowSubproducts)
                return null;
            
            return DOM.Div(ProductStyles.SubProductsContainer,
                DOM.Row(BasicStyles.AlignItemsBaseline,
                    DOM.Text($"{Tr.Subproducts}: ", ProductStyles.HeaderText),
                    DOM.IconButton(DOM.IconButtonType.Add, () => SubProducts.Add(new(default, 1)), BasicStyles.FloatRight)),
                DOM.Div(BasicStyles.WidthFitContent,
                    DOM.Fragment(SubProducts.Select(spf => DOM.Row(BasicStyles.AlignItemsBaseline,
                        spf.Render(),
                        DOM.IconButton(DOM.IconButtonType.Remove, () => SubProducts.Remove(spf))))))
            );
        }

        private ICommand Apply()
        {
            // A new product id is generated on each call, so every click on Apply for a new
            // product carries a fresh id.
            var entry = GetCurrentEntry();
            return ProductID == default
                ? new AddProduct(ProductCatalogID, AggregateID<Product>.Create(), entry)
                : new ChangeProduct(ProductCatalogID, ProductID, entry);
        }
        
        protected sealed override TProduct GetCurrentEntry()
        {
            // A with expression on a record keeps the runtime type, so the cast back to TProduct
            // holds. Setting ProductInfo on the copy leaves the object returned by
            // GetCurrentProduct untouched. The method is sealed, so every product type gets the
            // shared fields merged in.
            var entry = (TProduct)((Product)GetCurrentProduct() with { });
            entry.ProductInfo = GetProductInfo();
            return entry;
        }
        
        protected abstract TProduct GetCurrentProduct();
        
        /// <summary>
        /// Flattens the rows back to one id per unit. For example, rows (A, 2) and (B, 1) give [A,
        /// A, B].
        /// </summary>
        protected AggregateID<Product>[] GetSubProducts() => SubProducts.SelectMany(spf => spf.GetSubProducts()).ToArray();

        protected ProductInfo GetProductInfo() => new(Title.Value, Description.Value, GetSubProducts(), Begin.Value, End.Value, UnDiscountable.Value);
    }
    
    /// <summary>
    /// One sub-product row: a product picked from the enabled products of every catalog, plus a
    /// quantity.
    /// </summary>
    public class SubProductForm : Form
    {
        public EditField<AggregateID<Product>> ProductID { get; }
        public EditField<int> Quantity { get; }

        public SubProductForm(AggregateID<Product> productID, int quantity) : base(false)
        {
            ProductID = new EditField<AggregateID<Product>>(() => productID, null, null);
            // Quantity text is parsed with int.Parse and checked with NoLower1Number.
            Quantity = new EditField<int>( () => quantity, int.Parse, ErroneousState.NoLower1Number);
        }
        
        /// <summary>
        /// The label shows None for an unset id, and otherwise the title looked up in the
        /// projection.
        /// </summary>
        public VNode Render() => DOM.Row(BasicStyles.W100,
                Components.DropdownPickerComponent<ProductCatalogProjection.ProductEntry>.Use(ProductID.Value == default ? (string)T.None : (string?)ProductCatalogProjection.Instance[ProductID.Value]?.Product.ProductInfo?.Title,
                    ProductCatalogProjection.Instance.SelectMany(pc => pc.Products.Values).Where(p=>!p.IsDisabled),
                    entry => DOM.Text(entry.Product.ProductInfo?.Title),
                    entry => ProductID.Value = entry.ProductID),
                 Quantity.Render(T.Quantity, BasicStyles.W5C).WithStyle(BasicStyles.FloatRight));

        /// <summary>
        /// Yields the id Quantity times, so a quantity of zero or less yields nothing.
        /// </summary>
        public IEnumerable<AggregateID<Product>> GetSubProducts()
        {
            for (int index = 0; index < Quantity.Value; index++)
                yield return ProductID.Value;
        }
    }
    
    /// <summary>
    /// Selects which amount fields PriceForm renders next to its tax-rate dropdown.
    /// </summary>
    public enum RenderMode
    {
        Default,
        NetOnly,
        GrossOnly
    }
    
    /// <summary>
    /// Edits one price as net and gross amounts linked by the selected tax rate. Typing either
    /// amount recomputes the other and records which side defines the price. Changing the tax rate
    /// recomputes from the defining side.
    /// </summary>
    public class PriceForm : Form<ProductPrice>
    {
        private readonly EditField<ProductPriceDefinition> PriceDefinition;
        private readonly EditField<decimal> NetAmount;
        private readonly EditField<decimal> GrossAmount;
        public EditField<AggregateID<TaxRate>> TaxRateID { get; }
        /// <summary>
        /// An unknown or default tax-rate id counts as a rate of zero.
        /// </summary>
        public decimal TaxRateValue => GetTaxRate(TaxRateID.Value);
        /// <summary>
        /// An unchanged form returns its original entry as is.
        /// </summary>
        public ProductPrice GetNewPrice() => !HasChanged ? Entry : new(PriceDefinition.Value, TaxRateID.Value, NetAmount.Value, GrossAmount.Value);
        private bool AlreadyChangingPrice = false;

        public PriceForm(ProductPrice entry, PriceDefinitionOverride priceDefinitionMode) : base(entry, false, false, null)
        {
            // Both amount fields start from the price as resolved for priceDefinitionMode.
            // PriceDefinition and TaxRateID start from the stored entry.
            var oldPrice = Entry.GetCurrentPrice(priceDefinitionMode);
            PriceDefinition = new(()=>Entry.ProductPriceDefinition, null, null);
            NetAmount = new(()=>oldPrice.NetAmount, ParseMoney, ErroneousState.NoNegativeNumber);
            // Each amount field marks itself as the defining side when it is edited.
            NetAmount.ValueChanged += (sender, e) => ApplyOtherPrice(ProductPriceDefinition.HasNet, e.NewValue);
            GrossAmount = new(()=>oldPrice.GrossAmount, ParseMoney, ErroneousState.NoNegativeNumber);
            GrossAmount.ValueChanged += (sender, e) => ApplyOtherPrice(ProductPriceDefinition.HasGross, e.NewValue);
            TaxRateID = new EditField<AggregateID<TaxRate>>(() => Entry.TaxRateID, null, null);
            TaxRateID.ValueChanged += (sender, e) => OnTaxRateChange();
        }

        /// <summary>
        /// Records callingPriceType as the defining side and writes the other amount. The flag
        /// makes any nested call from the other field's ValueChanged handler return at once, so the
        /// recomputed amount neither flips PriceDefinition nor rewrites the amount just typed. For
        /// example, with a 0.19 rate, typing a net of 100 sets gross to MoneyRounding(100 * 1.19) =
        /// 119.
        /// </summary>
        private void ApplyOtherPrice(ProductPriceDefinition callingPriceType, decimal value)
        {
            if (AlreadyChangingPrice)
                return;
            
            AlreadyChangingPrice = true;
            PriceDefinition.Value = callingPriceType;
            (callingPriceType switch
                {
                    ProductPriceDefinition.HasNet => (Action<decimal>)ApplyNetToGross,
                    ProductPriceDefinition.HasGross => (Action<decimal>)ApplyGrossToNet,
                    _ => throw new NotImplementedException()
                }).Invoke(value);
            AlreadyChangingPrice = false;
        }
        
        private VNode Render(RenderMode renderMode)
        {
            TaxRateProjection.TaxRateEntry? entry = TaxRateProjection.Instance[TaxRateID.Value];
            // When the selected id is not in the projection, as with the default id, the label
            // falls back to a placeholder info named T.TaxRate with a rate of 0.
            string label = GetTaxRateInformation(entry?.TaxRateInfo) ?? GetTaxRateInformation(new TaxRateInfo(T.TaxRate, Array.Empty<Tax>(), 0M))!;

            // Dropdown choices are a Default entry with the default id and a rate of 0, followed
            // by the projected rates, minus the one already selected.
            var collection = TaxRateProjection.Instance.Prepend(
                new TaxRateProjection.TaxRateEntry(default, new TaxRateInfo("Default", Array.Empty<Tax>(), 0M)))
                .Where(w => w.TaxRateID != TaxRateID.Value);

            var width = BasicStyles.W6C;

            VNode GetTaxRateDropdown() => Components.DropdownPickerComponent<TaxRateProjection.TaxRateEntry>.Use(label,
                collection, taxRate => DOM.Text(GetTaxRateInformation(taxRate.TaxRateInfo)), taxRate => TaxRateID.Value = taxRate.TaxRateID);
            
            return renderMode switch
            {
                RenderMode.Default => DOM.Row(DOM.Div(ProductStyles.DropdownMinWidth, GetTaxRateDropdown()), NetAmount.Render(T.Net, width),
                    GrossAmount.Render(T.Gross, width)),
                RenderMode.NetOnly => DOM.Row(DOM.Div(ProductStyles.DropdownMinWidth, GetTaxRateDropdown()), NetAmount.Render(T.Net, width)),
                RenderMode.GrossOnly => DOM.Row(DOM.Div(ProductStyles.DropdownMinWidth, GetTaxRateDropdown()), GrossAmount.Render(T.Gross, width)),
                _ => throw new NotImplementedException($"{renderMode} is not implemented")
            };
        }
        
        public VNode Render() => Render(RenderMode.Default);

        public VNode RenderNetOnly() => Render(RenderMode.NetOnly);
        
        public VNode RenderGrossOnly() => Render(RenderMode.GrossOnly);

        /// <summary>
        /// Recomputes the dependent amount from the defining one. For example, a gross of 119 with
        /// a new 0.07 rate gives a net of about 111.2149 before MoneyRounding. Other
        /// PriceDefinition values change nothing. The flag keeps ApplyOtherPrice from running, so
        /// PriceDefinition stays as it was.
        /// </summary>
        public void OnTaxRateChange()
        {
            AlreadyChangingPrice = true;
            switch (PriceDefinition.Value)
            {
                case ProductPriceDefinition.HasNet:
                    ApplyNetToGross(NetAmount.Value);
                    break;
                
                case ProductPriceDefinition.HasGross:
                    ApplyGrossToNet(GrossAmount.Value);
                    break;
            }
            
            AlreadyChangingPrice = false;
        }
        
        private void ApplyNetToGross(decimal net)
        {
            GrossAmount.Value = MoneyRounding(net * (1 + GetTaxRate(TaxRateID.Value)));
        }

        private void ApplyGrossToNet(decimal gross)
        {
            NetAmount.Value = MoneyRounding(gross / (1 + GetTaxRate(TaxRateID.Value)));
        }

        private static decimal GetTaxRate(AggregateID<TaxRate> id)
            => TaxRateProjection.Instance[id]?.TaxRateInfo.TaxRate ?? 0M;
        
        public static decimal MoneyRounding(decimal val) => BC.Invoice.PriceInfo.MoneyRounding(val);

        /// <summary>
        /// Typed amounts are rounded as they are parsed, so the field never holds an unrounded
        /// value.
        /// </summary>
        internal static decimal ParseMoney(string s) => MoneyRounding(decimal.Parse(s));
        
        /// <summary>
        /// Formats the name followed by the rate as a percentage with two decimals. Null info
        /// returns null, which makes Render fall back to its placeholder label.
        /// </summary>
        internal static string? GetTaxRateInformation(TaxRateInfo? info) =>
            info == null ? null : $"{info?.Name} ({info?.TaxRate:P2})";
    }
    
    /// <summary>
    /// Edits a list of characteristics, each with a title and a list of surcharge options. One
    /// LanguagePicker is passed to every nested form, so all titles edit the same language.
    /// </summary>
    public class CharacteristicsInfoForm : Form<CharacteristicsInfo>
    {
        private readonly LanguagePicker Language;
        private readonly FormList<CharacteristicForm> Characteristics;

        public CharacteristicsInfoForm(CharacteristicsInfo entry, LanguagePicker language) : base(entry, false, false, null)
        {
            Language = language;
            Characteristics = new(()=>Entry.Characteristics?.Select(c => new CharacteristicForm(c, Language)));
            RegisterForms(Characteristics);
        }

        public VNode Render()
        {
            // A new characteristic starts with no title and two default surcharges.
            return DOM.Div(DOM.Fragment(Characteristics.Select(c => c.Render(()=>Characteristics.Remove(c)))),
                DOM.Button(T.Add2(Tr.Characteristic), ButtonType.AddForm, () => Characteristics.Add(new(new(null, new[] { CharacteristicForm.DefaultSurcharge(), CharacteristicForm.DefaultSurcharge() }),Language))));
        }
        
        /// <summary>
        /// Builds fresh arrays from the forms in their current list order.
        /// </summary>
        public CharacteristicsInfo GetInfo() => new(Characteristics.Select(c => c.GetInfo()).ToArray());

        private class CharacteristicForm : Form<Characteristic>
        {
            private readonly LanguagePicker Language;
            private readonly LocalizableStringEditField Title;
            private readonly FormList<SurchargeForm> Surcharges;

            public CharacteristicForm(Characteristic entry, LanguagePicker language) : base(entry, false, false, null)
            {
                Language = language;
                Title = new(() => Entry.Title, Language);
                Surcharges = new(() => Entry.Surcharges.Select(c => new SurchargeForm(c, Language)));
                RegisterForms(Surcharges);
            }

            /// <summary>
            /// Gross-defined, with the default tax-rate id and zero net and gross amounts.
            /// </summary>
            internal static CharacteristicSurcharge DefaultSurcharge()=> new(null, new (ProductPriceDefinition.HasGross, default, 0M, 0M));

            public VNode Render(Action deleteSelf)
            {
                // Each surcharge row gets reordering controls, its own form and a delete button.
                return DOM.Div(BasicStyles.Section, DOM.Row(Title.Render(Tr.Characteristic), DOM.Button(T.Remove, ButtonType.Cancel, deleteSelf)),
                    DOM.Fragment(Surcharges.Select(c=> DOM.Row(BasicStyles.AlignItemsBaseline, Surcharges.RenderUpDownHorizontal(c), c.Render(), DOM.IconButton(DOM.IconButtonType.Delete, ()=>Surcharges.Remove(c)))))
                    , DOM.Button(T.Add2(Tr.Manifestation), ButtonType.AddForm, () => Surcharges.Add(new(DefaultSurcharge(), Language)))
                    ).WithStyle(BasicStyles.CardSubChild);
            }
            
            public Characteristic GetInfo() => new(Title.Value, Surcharges.Select(f => f.GetInfo()).ToArray());
            
            private class SurchargeForm : Form<CharacteristicSurcharge>
            {
                private readonly LanguagePicker Language;
                private readonly LocalizableStringEditField Title;
                private readonly PriceForm Surcharge;
                public SurchargeForm(CharacteristicSurcharge entry, LanguagePicker language) : base(entry, false, false, null)
                {
                    Language = language;
                    Title = new(() => Entry.Title, Language);
                    // The price is resolved with the NetOnly override when the form is built, yet
                    // the full net and gross editor is rendered.
                    Surcharge = new(Entry.Surcharge, PriceDefinitionOverride.NetOnly);
                    RegisterForms(Surcharge);
                }
                
                public VNode Render()
                {
                    return DOM.Row(Title.Render(Tr.Manifestation), Surcharge.Render());
                }
                
                /// <summary>
                /// An untouched price is passed through unchanged by GetNewPrice.
                /// </summary>
                public CharacteristicSurcharge GetInfo() => new(Title.Value, Surcharge.GetNewPrice());
            }
        }
    }
}
