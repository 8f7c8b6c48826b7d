/*
 * Builds the admin screen for shop price modifications: a list of enabled discounts and fees on
 * the left and one editor form on the right. The controller's CurrentEdit field decides which
 * editor shows. It is set by the header buttons or by clicking a list entry, and cleared by the
 * editor's remove icon or by a successful Apply. Each ModificationForm holds its field editors, a
 * list of auto-application sub forms and one restriction form, which is swapped by tab clicks. On
 * Apply, the form turns those fields back into a ModificationInfo and sends an open or change
 * command.
 */
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Modification;
using ALBELOR.ContextComponents.Shop.BC.Modification.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using static ALBELOR.MUI.DOM;
using ALBELOR.MUI.Form;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.UI.Style;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

/// <summary>
/// Nested form types share this controller through their ModificationController reference, so
/// overriding FormFactory or the selection methods in a subclass changes every editor it opens.
/// </summary>
public class ModificationController
{
    /// <summary>
    /// Base for one row in the automatic-application list. RemoveItem is supplied by the owning
    /// FormList, so a row's remove icon takes it out of that list.
    /// </summary>
    public abstract class BaseAutoApplicationForm : Form<IAutoApplicationRestriction>
    {
        protected readonly Action<BaseAutoApplicationForm> RemoveItem;
        public abstract VNode Render();
        public abstract IAutoApplicationRestriction? GetNewRestriction();

        public BaseAutoApplicationForm(IAutoApplicationRestriction entry,
            Action<BaseAutoApplicationForm> removeItem) : base(entry)
        {
            RemoveItem = removeItem;
        }
    }

    public class AutoApplicationTimeRestrictionForm : BaseAutoApplicationForm
    {
        /// <summary>
        /// Each field is seeded from the entry passed to the constructor through the lambdas below.
        /// </summary>
        private readonly TimeSpanEditField Time;
        private readonly BoolEditField AllowInFrontend;
        private readonly BoolEditField AllowInBackend;

        public AutoApplicationTimeRestrictionForm(AutoApplicationTimeRestriction entry,
            Action<BaseAutoApplicationForm> removeItem) : base(entry, removeItem)
        {
            Time = new TimeSpanEditField(() => entry.TimeSpan);
            AllowInFrontend = new BoolEditField(() => entry.AllowedInFrontend);
            AllowInBackend = new BoolEditField(() => entry.AllowedInBackend);
        }

        public static AutoApplicationTimeRestrictionForm Default(Action<BaseAutoApplicationForm> removeItem) => new AutoApplicationTimeRestrictionForm(AutoApplicationTimeRestriction.Default(), removeItem);

        public override VNode Render()
        {
            return Row(BasicStyles.CardSubChild & BasicStyles.AlignItemsBaseline,
                Col(Time.RenderFormattedTimeSpan(T.TimeWindow, BasicStyles.W10C),
                    AllowInFrontend.Render(T.AllowInFrontend),
                    AllowInBackend.Render(T.AllowInBackend)),
                IconButton(IconButtonType.Remove, () => RemoveItem(this)));
        }

        /// <summary>
        /// A zero time span means no restriction was set, so this returns null and
        /// GetAutoRestrictions drops the row when saving.
        /// </summary>
        public override IAutoApplicationRestriction? GetNewRestriction() => Time.Value == default
            ? null
            : new AutoApplicationTimeRestriction(Time.Value, AllowInFrontend.Value, AllowInBackend.Value);
    }

    /// <summary>
    /// Shared editor for discounts and fees. Subclasses supply GetCurrentEntry to build their own
    /// info type and may add fields through AdditionalContent.
    /// </summary>
    public abstract class ModificationForm : Form<ModificationProjection.ModificationEntry>
    {
        protected readonly ModificationController ModificationController;
        private readonly ModificationType ModificationType;
        protected readonly BoolEditField IsRelativeAlteration;
        protected readonly EditField<string> Group;
        protected readonly LocalizableStringEditField Title;
        protected readonly AggregateID<BC.Modification.Modification> ModificationID;
        protected readonly PriceEditField Alteration;
        /// <summary>
        /// This is not registered as a sub form, so Reset does not reach it; OnReset rebuilds it
        /// instead.
        /// </summary>
        protected IModificationRestrictionForm? ModificationRestrictionForm;
        protected readonly LanguagePicker Language;
        protected readonly DateEditField StartDate;
        protected readonly DateEditField EndDate;
        protected readonly FormList<BaseAutoApplicationForm> AutoApplications;

        public ModificationForm(
            ModificationProjection.ModificationEntry entry,
            ModificationController modificationController,
            ModificationType modificationType) : base(entry, false, true)
        {
            ModificationController = modificationController;
            ModificationType = modificationType;
            Language = new LanguagePicker(ModificationController.LanguagePickerLanguages);
            // A checked box means the stored alteration is a percentage and not a fixed amount.
            IsRelativeAlteration = new BoolEditField(() => entry.Info.Alteration is RelativeAlteration);
            // An entry with a default ID is a new modification, so it gets a fresh aggregate ID
            // here. Apply later uses that ID to choose between opening and changing.
            ModificationID = Entry.ModificationID != default
                ? Entry.ModificationID
                : AggregateID<BC.Modification.Modification>.Create();
            var alterationAmount = entry.Info.Alteration.AlterationValue;
            // Relative alterations are stored as fractions but edited as percentages. A stored
            // 0.15 shows as 15, and GetCurrentEntry divides by 100 to get 0.15 back.
            var reductionValue = IsRelativeAlteration.Value ? alterationAmount * 100 : alterationAmount;
            Alteration = new PriceEditField(() => reductionValue,
                PriceInfo.MoneyRoundingFromString, 
                ErroneousState.NoNegativeNumber);
            Group = new(() => entry.Info.Group, s => s);
            Title = new LocalizableStringEditField(() => entry.Info.Title,  Language,  ErroneousState.NoWhiteSpaceString);
            StartDate = new DateEditField(() => entry.Info.StartDate);
            // The end date is flagged as an error when it falls before the current start date, and
            // HasErrors then disables Apply.
            EndDate = new DateEditField(() => entry.Info.EndDate, date => date >= StartDate.Value 
                ? ErroneousState.False 
                : new ErroneousState(true, $"{date} < {StartDate.Value}"));
            // A null restriction array gives the list a null source. Restriction types without a
            // form come back null from AutoApplicationFormFactory and are filtered out. The
            // removal callback refers to AutoApplications itself, which is fine because it runs
            // only after construction.
            AutoApplications = new FormList<BaseAutoApplicationForm>(() =>
                entry.Info.AutoApplicationRestrictions?
                    .Select(a => AutoApplicationFormFactory(a, autoApplication => AutoApplications.Remove(autoApplication)))
                    .WhereNotNull());
            RegisterForms(AutoApplications);
            SetModificationRestrictionForm();
        }

        /// <summary>
        /// Rows whose GetNewRestriction returns null, such as zero time spans, are left out of the
        /// saved array.
        /// </summary>
        public IAutoApplicationRestriction[] GetAutoRestrictions() =>
            AutoApplications.Select(s => s.GetNewRestriction()).WhereNotNull().ToArray();

        public virtual VNode Render()
        {
            // The tuple holds the absolute label, the relative label and the amount label, in that
            // order. They are read below as Item1 to Item3.
            var reductionTranslations = ModificationType switch
            {
                ModificationType.Discount => (Tr.AbsoluteReduction, Tr.RelativeReduction, Tr.Reduction),
                ModificationType.Fee => (Tr.AbsoluteFee, Tr.RelativeFee, BC.Tr.Fee),
                _ => throw new NotImplementedException($"ModificationType {ModificationType}: translations not handled"),
            };
            // Each tab click builds a new restriction form from the stored Modifyable and replaces
            // ModificationRestrictionForm through the setter, so edits made in the previous tab
            // are dropped.
            var alterationForm = ModificationType switch
            {
                ModificationType.Discount => ModificationController.DiscountRestrictionFormSelection(
                    ModificationRestrictionForm,
                    Entry.Info.Modifyable,
                    form => ModificationRestrictionForm = form),
                ModificationType.Fee => ModificationController.FeeRestrictionFormSelection(
                    ModificationRestrictionForm,
                    Entry.Info.Modifyable,
                    form => ModificationRestrictionForm = form),
                _ => throw new NotImplementedException($"ModificationType {ModificationType}: form selection not handled"),
            };

            return Div(DiscountStyles.CouponFormContainer,
                Row(Group.Render(Tr.Group),
                    IconButton(IconButtonType.Remove, () => ModificationController.CurrentEdit = null, DiscountStyles.RemoveIconWrapper)),
                Language.Render(),
                Title.Render(T.Title),
                AdditionalContent(),
                Row(DiscountStyles.CheckboxRow,
                    CheckBox(reductionTranslations.Item1, () => !IsRelativeAlteration.Value,
                        b => IsRelativeAlteration.Value = !IsRelativeAlteration.Value),
                    CheckBox(reductionTranslations.Item2, () => IsRelativeAlteration.Value,
                        b => IsRelativeAlteration.Value = !IsRelativeAlteration.Value)),
                Alteration.Render(reductionTranslations.Item3, format: "N2"),
                Row(StartDate.Render(T.Start), EndDate.Render(T.End)),
                Div(Row(DiscountStyles.AutomaticDiscountHeadlineRow,
                    H4(T.AutomaticApplications),
                    !AutoApplications.Any(a => a is AutoApplicationTimeRestrictionForm)
                        ? IconButton(IconButtonType.Add,
                            () => AutoApplications.Add(AutoApplicationTimeRestrictionForm.Default(autoApplication => AutoApplications.Remove(autoApplication))))
                        : null),
                Fragment(AutoApplications.Select(s => s.Render()))),
                Div(DiscountStyles.DiscountableFormContainer, alterationForm, ModificationRestrictionForm?.Render()),
                RenderApplyAndCancelButtons());
        }

        protected virtual VNode? AdditionalContent() => null;

        private VNode? RenderApplyAndCancelButtons()
        {
            // Because && binds tighter than ||, the buttons are hidden when neither the form nor
            // the relative flag has changed, or when there is no restriction form. Apply is also
            // disabled while there are errors or the restriction form reports it is not
            // applicable.
            return !HasChanged && !IsRelativeAlteration.HasChanged || ModificationRestrictionForm == null
                ? null
                : Row(Button(T.Apply, action: Apply, isEnabled: !HasErrors && ModificationRestrictionForm.Applicable()), 
                    Button(T.Cancel, () => Reset()));
        }

        private CommandAction Apply()
        {
            // OpenModification is the default. If the projection already knows this ID,
            // ChangeModification is sent instead. On success the editor closes.
            ICommand command = new OpenModification(ModificationID, GetCurrentEntry().Info);
            if (Projection<ModificationProjection>.Instance[ModificationID] != null)
                command = new ChangeModification(ModificationID, GetCurrentEntry().Info);
            return new CommandAction(command, onSucceed: () => ModificationController.CurrentEdit = null);
        }

        /// <summary>
        /// Reset restores the registered fields, and this call rebuilds the restriction form from
        /// the stored restriction, so both are back to their saved state.
        /// </summary>
        protected override void OnReset() => SetModificationRestrictionForm();
        private void SetModificationRestrictionForm() => ModificationRestrictionForm = ModificationController.FormFactory(Entry.Info.Modifyable);
    }

    /// <summary>
    /// Discount editor. It adds an activation code and keeps any stored coupon product.
    /// </summary>
    public class DiscountForm : ModificationForm
    {
        private readonly EditField<string> ActivationCode;
        private readonly EditField<AggregateID<BC.ProductCatalog.Product>> ProductID;
        private readonly DiscountModificationInfo DiscountInfo;

        public DiscountForm(ModificationProjection.ModificationEntry entry, ModificationController modificationController)
            : base(entry, modificationController, ModificationType.Discount)
        {
            // A non-discount info falls back to the default, so the coupon lambdas below always
            // have an object to read.
            DiscountInfo = entry.Info as DiscountModificationInfo ?? DiscountModificationInfo.Default;
            ActivationCode = new(() => DiscountInfo.CouponInfo?.ActivationCode,s => s);
            // With no coupon stored, the product ID starts as the default ID.
            ProductID = new(() => DiscountInfo.CouponInfo?.ProductID ?? default(AggregateID<BC.ProductCatalog.Product>));
        }

        /// <summary>
        /// New discount: the default ID makes the base constructor create a fresh one.
        /// </summary>
        public DiscountForm(ModificationController modificationController)
            : this(new(default(AggregateID<BC.Modification.Modification>), DiscountModificationInfo.Default), modificationController)
        { }

        protected override ModificationProjection.ModificationEntry GetCurrentEntry()
        {
            // Percent input is divided by 100 here. For example, 20 becomes a RelativeAlteration
            // of 0.2.
            var alteration = !IsRelativeAlteration.Value
                ? (Alteration)new AbsoluteAlteration(Alteration.Value, ModificationType.Discount)
                : new RelativeAlteration(Alteration.Value / 100, ModificationType.Discount);
            
            // A coupon is created only when the activation code is not empty. Clearing the code
            // removes the coupon, including its product ID.
            var couponInfo = string.IsNullOrEmpty(ActivationCode.Value) ? null : new CouponInfo(ActivationCode.Value, ProductID.Value);
            var discountInfo = new DiscountModificationInfo(Group.Value, Title.Value, ModificationRestrictionForm?.GetModiFyable(), GetAutoRestrictions(), 
                alteration, StartDate.Value, EndDate.Value, couponInfo);
            return new ModificationProjection.ModificationEntry(ModificationID, discountInfo);
        }
        
        protected override VNode? AdditionalContent()=>
            ActivationCode.Render(Tr.ActivationCode);
    }

    /// <summary>
    /// Fee editor with no extra fields. It keeps the fee info only for its own use.
    /// </summary>
    public class FeeForm : ModificationForm
    {
        private readonly FeeModificationInfo FeeInfo;

        public FeeForm(ModificationProjection.ModificationEntry entry, ModificationController modificationController)
            : base(entry, modificationController, ModificationType.Fee)
        {
            FeeInfo = entry.Info as FeeModificationInfo ?? FeeModificationInfo.Default;
        }

        /// <summary>
        /// New fee: a default ID and the default fee info, so the base constructor assigns a fresh
        /// ID.
        /// </summary>
        public FeeForm(ModificationController modificationController)
            : this(new ModificationProjection.ModificationEntry(default(AggregateID<BC.Modification.Modification>),
                FeeModificationInfo.Default), modificationController)
        {
        }

        protected override ModificationProjection.ModificationEntry GetCurrentEntry()
        {
            Alteration alteration;
            // Same percent-to-fraction conversion as in DiscountForm, tagged as a fee.
            if (!IsRelativeAlteration.Value)
                alteration = new AbsoluteAlteration(Alteration.Value, ModificationType.Fee);
            else alteration = new RelativeAlteration(Alteration.Value / 100, ModificationType.Fee);
            var feeInfo = new FeeModificationInfo(Group.Value, Title.Value, 
                ModificationRestrictionForm?.GetModiFyable(), GetAutoRestrictions(), alteration, StartDate.Value, EndDate.Value);
            return new ModificationProjection.ModificationEntry(ModificationID, feeInfo);
        }
    }

    /// <summary>
    /// Base for restriction tabs. The entry is cast with "as" in subclasses, so a stored
    /// restriction of another type gives a null Entry and the tab starts empty.
    /// </summary>
    public abstract class DiscountRestrictionBaseForm<T> : Form<T>, IModificationRestrictionForm
        where T : class, IModificationRestriction
    {
        public abstract VNode? Render();
        public abstract IModificationRestriction GetModiFyable();
        public abstract bool Applicable();
        public abstract string GetTitle();

        public DiscountRestrictionBaseForm(T entry) : base(entry)
        {
        }

        /// <summary>
        /// The tab is highlighted when the current form has exactly this runtime type.
        /// </summary>
        public VNode RenderTabTitle(IModificationRestrictionForm form, Action setForm) =>
            Text(GetTitle(), DiscountStyles.TsdPackage & (form?.GetType() == GetType() ? MarkerStyles.Selected : null), setForm);
    }

    /// <summary>
    /// Restriction that covers everything: it has no inputs, is always applicable and saves a new
    /// DiscountEverything.
    /// </summary>
    public class DiscountEverythingForm : DiscountRestrictionBaseForm<DiscountEverything>
    {
        public DiscountEverythingForm(IModificationRestriction entry) : base(entry as DiscountEverything)
        {
        }

        public override bool Applicable() => true;

        public override IModificationRestriction GetModiFyable() => new DiscountEverything();

        public override VNode? Render() => null;
        public override string GetTitle() => Tr.Everything;
    }

    public class DiscountProductCatalogRestrictionForm : DiscountRestrictionBaseForm<DiscountProductCatalogRestriction>
    {
        private readonly EditFieldList<EditField<AggregateID<BC.ProductCatalog.ProductCatalog>>> ProductCatalogs;

        /// <summary>
        /// Apply stays disabled until at least one catalog is chosen.
        /// </summary>
        public override bool Applicable() => ProductCatalogs.Items.Any();

        public DiscountProductCatalogRestrictionForm(IModificationRestriction entry) : base(entry as DiscountProductCatalogRestriction)
        {
            // The Entry null check covers the case where the stored restriction was not a catalog
            // restriction.
            ProductCatalogs = new(() =>
                Entry?.ProductCatalogs
                    .Select(c => new EditField<AggregateID<BC.ProductCatalog.ProductCatalog>>(() => c)));
            RegisterForms(ProductCatalogs);
        }

        public override IModificationRestriction GetModiFyable() =>
            new DiscountProductCatalogRestriction(ProductCatalogs.Select(t => t.Value).ToArray());

        public override VNode? Render()
        {
            // Dropdown candidates are catalogs that are neither already chosen nor disabled. If
            // the projection instance is null, the list is empty, and an empty list hides the
            // dropdown.
            var productCatalogEntries = Projection<ProductCatalogProjection>.Instance?
                                            .Where(w => !ProductCatalogs.Items.Select(sm => sm.Value)
                                                .Contains(w.ProductCatalogID) 
                                                        && w.IsDisabled == false)
                                            .ToArray() ?? Array.Empty<ProductCatalogProjection.ProductCatalogEntry>();

            return Div(
                Fragment(ProductCatalogs.Select(field =>
                    Row(DiscountStyles.DiscountableProductRow,
                        Text(GetProductCatalogName(field.Value), BasicStyles.W15C & DiscountStyles.ModificationText),
                        IconButton(IconButtonType.Remove, () => ProductCatalogs.Remove(field))))),
                !productCatalogEntries.Any()
                    ? null
                    : DropdownPickerComponent<ProductCatalogProjection.ProductCatalogEntry>.Use(
                        Tr.ProductCatalogs,
                        productCatalogEntries,
                        static (entry) => Text(entry.Info.Name, BasicStyles.W15C & DiscountStyles.ModificationText),
                        item => ProductCatalogs.Add(new EditField<AggregateID<BC.ProductCatalog.ProductCatalog>>(() => item.ProductCatalogID)),
                        PopperComponent.Placement.right)
            );
        }

        public override string GetTitle() => Tr.ProductCatalogs;

        /// <summary>
        /// Returns null when the projection has no catalog with this ID, and the row then shows no
        /// name.
        /// </summary>
        internal static string? GetProductCatalogName(AggregateID<BC.ProductCatalog.ProductCatalog> id) =>
            Projection<ProductCatalogProjection>.Instance[id]?.Info.Name;
    }

    /// <summary>
    /// Subclasses can override both FormFactory overloads to use richer product rows with options.
    /// The first is used for stored products, the second for products picked in the dropdown.
    /// </summary>
    protected class DiscountProductRestrictionForm : DiscountRestrictionBaseForm<DiscountProductRestriction>
    {
        protected readonly FormList<BaseProductForm> Products;

        /// <summary>
        /// Apply stays disabled until at least one product is chosen.
        /// </summary>
        public override bool Applicable() => Products.Items.Any();

        protected virtual BaseProductForm FormFactory(DiscountableProduct product) => new BaseProductForm(product);
        protected virtual BaseProductForm FormFactory(AggregateID<BC.ProductCatalog.Product> productID) => new BaseProductForm(new DiscountableProduct(productID));

        public DiscountProductRestrictionForm(IModificationRestriction products) : base(products as DiscountProductRestriction)
        {
            Products = new(() => Entry?.Products.Select(FormFactory));
            RegisterForms(Products);
        }

        public override VNode? Render()
        {
            // Products are flattened across all catalogs, then products that are already listed or
            // disabled are removed.
            var productEntries = Projection<ProductCatalogProjection>.Instance?.SelectMany(sm => sm.Products.Select(p => p.Value))
                                     .Where(w => !Products.Items.Select(sm => sm.Entry.ProductID).Contains(w.ProductID)
                                                 && w.IsDisabled == false)
                                     .ToArray() ?? Array.Empty<ProductCatalogProjection.ProductEntry>();

            return Div(BasicStyles.WidthFitContent,
                Fragment(Products.Select(p => p.Render(Products.Remove))),
                !productEntries.Any()
                    ? null
                    : DropdownPickerComponent<ProductCatalogProjection.ProductEntry>.Use(
                        Tr.Products,
                        productEntries,
                        static (entry) => Text(entry.Product.ProductInfo?.Title, BasicStyles.WidthFitContent),
                        item => 
                            Products.Add(FormFactory(item.ProductID)),
                        PopperComponent.Placement.right));
        }

        /// <summary>
        /// Each row builds its own DiscountableProduct, so subclass rows can add their options to
        /// what is saved.
        /// </summary>
        public override IModificationRestriction GetModiFyable() =>
            new DiscountProductRestriction(Products.Select(p => p.GetDiscountableProduct()).ToArray());

        /// <summary>
        /// One product row. The base version keeps only the product ID, and subclasses add inputs
        /// through RenderOptions and GetDiscountableProduct.
        /// </summary>
        protected class BaseProductForm : Form<DiscountableProduct>
        {
            public BaseProductForm(DiscountableProduct entry) : base(entry)
            {
            }

            public VNode Render(Action<BaseProductForm> remove)
            {
                return Row(DiscountStyles.DiscountableProductRow & BasicStyles.W100 & BasicStyles.AlignItemsBaseline,
                    Col(Text(Projection<ProductCatalogProjection>.Instance[Entry!.ProductID]?.Product.ProductInfo?.Title),
                        RenderOptions()),
                    IconButton(IconButtonType.Remove, () => remove(this), DiscountStyles.RemoveIconWrapper));
            }
            protected virtual VNode? RenderOptions() => null;
            public virtual DiscountableProduct GetDiscountableProduct() => new DiscountableProduct(Entry!.ProductID);
        }

        public override string GetTitle() => Tr.Products;
    }

    /// <summary>
    /// The only fee restriction here: it has no inputs, is always applicable and saves a new
    /// FeeWithoutRestriction.
    /// </summary>
    public class FeeWithoutRestrictionForm : DiscountRestrictionBaseForm<FeeWithoutRestriction>
    {
        public FeeWithoutRestrictionForm(IModificationRestriction entry) : base(entry as FeeWithoutRestriction)
        {
        }

        public override bool Applicable() => true;

        public override IModificationRestriction GetModiFyable() => new FeeWithoutRestriction();

        public override VNode? Render() => null;
        public override string GetTitle() => Tr.Everything;
    }

    /// <summary>
    /// What ModificationForm needs from any restriction tab: its body, the restriction to save and
    /// whether Apply may be enabled.
    /// </summary>
    public interface IModificationRestrictionForm
    {
        VNode? Render();
        IModificationRestriction? GetModiFyable();
        bool Applicable();
    }

    /// <summary>
    /// The editor shown in the right column; null hides it.
    /// </summary>
    private ModificationForm? CurrentEdit;
    /// <summary>
    /// Languages for each editor's LanguagePicker. Subclasses override this to offer a choice; the
    /// base returns null.
    /// </summary>
    protected virtual IEnumerable<Languages>? LanguagePickerLanguages => null;
    
    /// <summary>
    /// Maps a stored restriction to its tab form when an editor opens or resets. Unknown
    /// restriction types throw, so subclasses that add restriction types must override this.
    /// </summary>
    protected virtual IModificationRestrictionForm FormFactory(IModificationRestriction restriction) =>
        restriction switch
        {
            DiscountProductRestriction _ => new DiscountProductRestrictionForm(restriction),
            DiscountProductCatalogRestriction _ => new DiscountProductCatalogRestrictionForm(restriction),
            DiscountEverything _ => new DiscountEverythingForm(restriction),
            FeeWithoutRestriction _ => new FeeWithoutRestrictionForm(restriction),
            _ => throw new NotImplementedException($"Type {restriction.GetType()} not handled. Did you forget to override FormFactory?")
        };

    /// <summary>
    /// Discount tabs. Each click builds a new form of that kind from the same stored restriction
    /// and passes it to the editor's setter.
    /// </summary>
    protected virtual VNode DiscountRestrictionFormSelection(
        IModificationRestrictionForm form,
        IModificationRestriction discountRestriction,
        Action<IModificationRestrictionForm> setCurrentForm)
    {
        return Row(
            Text(Tr.Products, DiscountStyles.TsdPackage &
                              (form is DiscountProductRestrictionForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountProductRestrictionForm(discountRestriction))),
            Text(Tr.ProductCatalogs, DiscountStyles.TsdPackage &
                                     (form is DiscountProductCatalogRestrictionForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountProductCatalogRestrictionForm(discountRestriction))),
            Text(Tr.Everything, DiscountStyles.TsdPackage &
                                (form is DiscountEverythingForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountEverythingForm(discountRestriction))));
    }

    /// <summary>
    /// Fees have a single tab, so clicking it only replaces the current form with a new
    /// unrestricted one.
    /// </summary>
    protected virtual VNode FeeRestrictionFormSelection(
        IModificationRestrictionForm form,
        IModificationRestriction feeRestriction,
        Action<IModificationRestrictionForm> setCurrentForm) =>
        Text(Tr.Everything, DiscountStyles.TsdPackage &
                            (form is FeeWithoutRestrictionForm ? MarkerStyles.Selected : null),
            () => setCurrentForm(new FeeWithoutRestrictionForm(feeRestriction)));

    /// <summary>
    /// getAmountString formats absolute amounts in the list, which leaves currency formatting to
    /// the caller.
    /// </summary>
    public VNode Render(Func<decimal, string> getAmountString) => 
        Row(Col(RenderDiscounts(getAmountString)),
            Col(CurrentEdit?.Render()));
    
    /// <summary>
    /// Each button replaces the current editor with an empty new form, and any unsaved edits in the
    /// old one are lost.
    /// </summary>
    public VNode RenderHeader() =>
        Row(
            Button(Tr.AddDiscount, ButtonType.Secondary, () => CurrentEdit = new DiscountForm(this), Size: Size.small),
            Button(Tr.AddFee, ButtonType.Secondary, () => CurrentEdit = new FeeForm(this), Size: Size.small));
    
    /// <summary>
    /// Only enabled modifications are listed. With none, nothing is rendered.
    /// </summary>
    public VNode? RenderDiscounts(Func<decimal, string> getAmountString)
    {
        var modifications = Projection<ModificationProjection>.Instance.EnabledModifications;
        if (!modifications.Any())
            return null;
        return Div(DiscountStyles.CouponListContainer,
            Fragment(modifications.Select(d => RenderDiscount(d, getAmountString))));
    }

    private VNode RenderDiscount(ModificationProjection.ModificationEntry entry,
        Func<decimal, string> getAmountString)
    {
        var reduction = entry.Info.Alteration.AlterationValue;
        // A relative fraction is shown as a percentage. For example, 0.075 becomes "7.50%", while
        // absolute values go through getAmountString.
        var reductionValue = entry.Info.Alteration is AbsoluteAlteration ? reduction : reduction * 100;
        var amount = entry.Info.Alteration is AbsoluteAlteration
            ? getAmountString(reductionValue)
            : $"{reductionValue:N2}%";
        return Row(BasicStyles.AlignItemsCenter,
            Col(DiscountStyles.CouponEntry, () => CurrentEdit = entry.Info switch
            {
                DiscountModificationInfo info => new DiscountForm(entry, this),
                FeeModificationInfo info => new FeeForm(entry, this),
                _ => throw new NotImplementedException("info type not handled")
            }, Row(Text(entry.Info.Group, DiscountStyles.BigCouponEntryText),
                    Text(entry.Info.Title, DiscountStyles.BigCouponEntryText)),
                Row(Text(entry.Info.StartDate.ToShortDateString(), DiscountStyles.CouponEntryDate),
                    Text(entry.Info.EndDate.ToShortDateString(), DiscountStyles.CouponEntryDate),
                    Text(amount, DiscountStyles.CouponEntryAmount))),
            IconButton(IconButtonType.Remove, () => new CommandAction(new CloseModification(entry.ModificationID))));
    }

    /// <summary>
    /// Only time restrictions have an editor row. Any other type returns null and is dropped from
    /// the list, so it is also missing from the array saved on Apply.
    /// </summary>
    private static BaseAutoApplicationForm? AutoApplicationFormFactory(
        IAutoApplicationRestriction autoApplication,
        Action<BaseAutoApplicationForm> removeItem)
        => autoApplication switch
        {
            AutoApplicationTimeRestriction info => new AutoApplicationTimeRestrictionForm(info, removeItem),
            _ => null
        };
}
