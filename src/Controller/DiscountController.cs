/*
 * Renders a shop admin view that lists the enabled discounts and an edit form for creating or
 * changing one, and issues commands to open, change or close discounts. DiscountController keeps
 * the single form being edited in CurrentEdit, and Render shows the list beside that form.
 * Clicking a listed discount or the add button replaces CurrentEdit. DiscountForm edits the
 * discount's own fields and hands the restriction (what the discount applies to) to one of three
 * restriction sub-forms, chosen by FormFactory or by the selection tabs. Relative reductions are
 * stored as fractions but edited as percentages, so values are multiplied by 100 on load and
 * divided by 100 on save.
 */
global using Tr = ALBELOR.ContextComponents.Shop.UI.T;

using ALBELOR.ContextComponents.Shop.BC.Discount.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog.Command;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using ALBELOR.ES;
using ALBELOR.MQ;
using static ALBELOR.MUI.BasicStyles;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.BC.Discount;
using ALBELOR.ContextComponents.Shop.BC.Invoice;

public class DiscountController
{
    /// <summary>
    /// The form shown in the right column. When it is null, Render passes null for that column and
    /// only the discount list appears.
    /// </summary>
    private DiscountForm CurrentEdit;

    public DiscountController()
    {
        
    }

    /// <summary>
    /// These languages are handed to every DiscountForm's LanguagePicker for the localized title.
    /// Subclasses override this to supply their own.
    /// </summary>
    protected virtual IEnumerable<Languages> LanguagePickerLanguages => null;

    /// <summary>
    /// Maps the runtime restriction type to its editor. Any other type reaches the default arm and
    /// throws. A null restriction also reaches that arm, where restriction.GetType() throws
    /// NullReferenceException instead.
    /// </summary>
    protected virtual IDiscountRestrictionForm FormFactory(IDiscountRestriction restriction)
        => restriction switch
        {
            DiscountProductRestriction t => new DiscountProductRestrictionForm(t),
            DiscountProductCatalogRestriction t => new DiscountProductCatalogRestrictionForm(t),
            DiscountEverything t => new DiscountEverythingForm(t),
            _ => throw new NotImplementedException($"Type {restriction.GetType()} not handled. Did you forget to override FormFactory?")
        };

    /// <summary>
    /// Each tab builds a new sub-form from the discount's saved restriction, not from the current
    /// sub-form, so switching tabs drops unsaved sub-form edits. The sub-form constructors cast
    /// with "as", so choosing a tab whose type differs from the saved restriction gives a form with
    /// a null Entry that starts empty.
    /// </summary>
    protected virtual VNode DiscountRestrictionFormSelection(IDiscountRestrictionForm form,
        IDiscountRestriction discountRestriction,
        Action<IDiscountRestrictionForm> setCurrentForm)
        => DOM.Row(
            DOM.Text(Tr.Products, DiscountStyles.TsdPackage
                                 & (form is DiscountProductRestrictionForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountProductRestrictionForm(discountRestriction))),
            DOM.Text(Tr.ProductCatalogs, DiscountStyles.TsdPackage
                                       & (form is DiscountProductCatalogRestrictionForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountProductCatalogRestrictionForm(discountRestriction))),
            DOM.Text(Tr.Everything, DiscountStyles.TsdPackage
                                  & (form is DiscountEverythingForm ? MarkerStyles.Selected : null),
                () => setCurrentForm(new DiscountEverythingForm(discountRestriction))));

    public VNode Render(Func<decimal, string> getAmountString)
        => DOM.Row(
            DOM.Col(RenderDiscounts(getAmountString)),
            DOM.Col(CurrentEdit?.Render()));

    /// <summary>
    /// Replaces any form being edited with a blank one, dropping its unsaved changes.
    /// </summary>
    public VNode RenderHeader()
        => DOM.Button(Tr.AddDiscount, DOM.ButtonType.Blue, () => CurrentEdit = new DiscountForm(this));

    public VNode RenderDiscounts(Func<decimal, string> getAmountString)
    {
        // Returns null when there are no enabled discounts, so no list container is rendered.
        var discounts = Projection<DiscountProjection>.Instance.EnabledDiscounts;
        return !discounts.Any()
            ? null
            : DOM.Div(DiscountStyles.CouponListContainer,
                DOM.Fragment(discounts.Select(d => RenderDiscount(d, getAmountString))));
    }

    private VNode RenderDiscount(DiscountProjection.DiscountEntry entry, Func<decimal, string> getAmountString)
    {
        // Absolute amounts go through the caller's formatter. Relative ones are fractions shown as
        // percentages, e.g. ReductionValue 0.15 gives 15 and the text "15.00%".
        var isAbsolute = entry.Info.Reduction is AbsoluteReduction;
        var amount = isAbsolute
            ? entry.Info.Reduction.ReductionValue
            : entry.Info.Reduction.ReductionValue * 100m;
        var amountText = isAbsolute ? getAmountString(amount) : $"{amount:N2}%";
        // Clicking the entry opens it for editing. The remove button sends CloseDiscount with no
        // other callbacks, so an open edit form for that discount stays in CurrentEdit.
        return DOM.Row(
            DOM.Col(DiscountStyles.CouponEntry, () => CurrentEdit = new DiscountForm(entry, this),
                DOM.Row(
                    DOM.Text(entry.Info.Group, DiscountStyles.BigCouponEntryText),
                    DOM.Text(entry.Info.Title, DiscountStyles.BigCouponEntryText)),
                DOM.Row(
                    DOM.Text(entry.Info.StartDate.ToShortDateString(), DiscountStyles.CouponEntryDate),
                    DOM.Text(entry.Info.EndDate.ToShortDateString(), DiscountStyles.CouponEntryDate),
                    DOM.Text(amountText, DiscountStyles.CouponEntryAmount))),
            DOM.IconButton(DOM.IconButtonType.Remove,
                () => new CommandAction(new CloseDiscount(entry.DiscountID), null, null)));
    }

    public interface IDiscountRestrictionForm
    {
        VNode Render();
        IDiscountRestriction GetDiscountable();

        /// <summary>
        /// Gates the Apply button together with the main form's error state.
        /// </summary>
        bool Applicable();
    }

    /// <summary>
    /// Edits one discount entry. Apply builds a command from the current field values, and its
    /// success callback clears the controller's CurrentEdit.
    /// </summary>
    public class DiscountForm : Form<DiscountProjection.DiscountEntry>
    {
        private readonly DiscountController DiscountController;
        private readonly BoolEditField IsRelativeReduction;
        private readonly EditField<string> ActivationCode;
        private readonly EditField<string> Group;
        private readonly LocalizableStringEditField Title;
        private readonly DateEditField StartDate;
        private readonly DateEditField EndDate;
        private readonly AggregateID<Discount> DiscountID;
        private readonly PriceEditField Reduction;
        private readonly EditField<AggregateID<Product>> ProductID;

        private IDiscountRestrictionForm DiscountRestrictionForm;
        private readonly LanguagePicker Language;

        /// <summary>
        /// Field order matters: Language must exist before Title uses it, and IsRelativeReduction
        /// before reductionValue reads it. Entry, set by the base constructor, keeps an existing
        /// DiscountID. A default ID means a new discount, so a fresh one is created.
        /// </summary>
        public DiscountForm(DiscountProjection.DiscountEntry entry, DiscountController discountController) : base(entry, false, true)
        {
            DiscountController = discountController;
            Language = new(DiscountController.LanguagePickerLanguages);
            ActivationCode = new(() => entry.Info.CouponInfo?.ActivationCode, s => s);
            StartDate = new(() => entry.Info.StartDate);
            // Reads StartDate.Value at validation time. An end date before the start is an error
            // whose message shows both dates; equal dates pass.
            EndDate = new(() => entry.Info.EndDate, date =>
                date >= StartDate.Value
                    ? ErroneousState.False
                    : new(true, $"{date} < {StartDate.Value}"));
            IsRelativeReduction = new(() => entry.Info.Reduction is RelativeReduction);
            DiscountID = Entry.DiscountID != default
                ? Entry.DiscountID
                : AggregateID<Discount>.Create();
            // Computed once when the form is built. For example, a relative 0.2 is edited as 20,
            // while an absolute 5 stays 5.
            var reductionValue = IsRelativeReduction.Value
                ? entry.Info.Reduction.ReductionValue * 100m
                : entry.Info.Reduction.ReductionValue;
            Reduction = new PriceEditField(() => reductionValue,
                PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
            Group = new(() => entry.Info.Group, s => s);
            Title = new(() => entry.Info.Title, Language, ErroneousState.NoWhiteSpaceString);
            ProductID = new(() => entry.Info.CouponInfo?.ProductID ?? default);
            SetDiscountRestrictionForm();
        }

        /// <summary>
        /// Starts a new discount from DiscountInfo.Default with a default ID, which the main
        /// constructor replaces with a fresh one.
        /// </summary>
        public DiscountForm(DiscountController discountController)
            : this(new(default, DiscountInfo.Default), discountController)
        {
        }

        /// <summary>
        /// Reverses the percentage scaling, so 20 entered as relative becomes
        /// RelativeReduction(0.2). A null or empty activation code produces no coupon, and
        /// ProductID is then dropped. Without a restriction form the restriction is null.
        /// </summary>
        protected override DiscountProjection.DiscountEntry GetCurrentEntry()
        {
            BC.Discount.Reduction reduction = IsRelativeReduction.Value
                ? new RelativeReduction(Reduction.Value / 100m)
                : new AbsoluteReduction(Reduction.Value);

            var couponInfo = string.IsNullOrEmpty(ActivationCode.Value)
                ? null
                : new CouponInfo(ActivationCode.Value, ProductID.Value);
            var info = new DiscountInfo(Group.Value, Title.Value, DiscountRestrictionForm?.GetDiscountable(),
                StartDate.Value, EndDate.Value, reduction,
                couponInfo);
            return new(DiscountID, info);
        }

        /// <summary>
        /// The two checkboxes each toggle IsRelativeReduction whatever value they receive, so they
        /// act as a pair where exactly one is ticked. The close icon clears CurrentEdit and
        /// discards edits. Tab selection is built from Entry.Info.Discountable, the saved
        /// restriction.
        /// </summary>
        public VNode Render()
            => DOM.Div(DiscountStyles.CouponFormContainer,
                DOM.Row(Group.Render(Tr.Group),
                    DOM.IconButton(DOM.IconButtonType.Remove, () => DiscountController.CurrentEdit = null,
                        DiscountStyles.RemoveIconWrapper)),
                Language.Render(),
                Title.Render(T.Title),
                ActivationCode.Render(Tr.ActivationCode),
                DOM.Row(DiscountStyles.CheckboxRow,
                    DOM.CheckBox(Tr.AbsoluteReduction, () => !IsRelativeReduction.Value,
                        b => IsRelativeReduction.Value = !IsRelativeReduction.Value),
                    DOM.CheckBox(Tr.RelativeReduction, () => IsRelativeReduction.Value,
                        b => IsRelativeReduction.Value = !IsRelativeReduction.Value)),
                Reduction.Render(Tr.Reduction, format: "N2"),
                DOM.Row(StartDate.Render(T.Start), EndDate.Render(T.End)),
                DOM.Div(DiscountStyles.DiscountableFormContainer,
                    DiscountController.DiscountRestrictionFormSelection(DiscountRestrictionForm, Entry.Info.Discountable,
                        form => DiscountRestrictionForm = form),
                    DiscountRestrictionForm?.Render()),
                RenderApplyAndCancelButtons());

        /// <summary>
        /// Rebuilds the sub-form from the saved restriction, so it reflects Entry and not any tab
        /// the user picked.
        /// </summary>
        private void SetDiscountRestrictionForm()
            => DiscountRestrictionForm = DiscountController.FormFactory(Entry.Info.Discountable);

        private VNode RenderApplyAndCancelButtons()
        {
            // The buttons stay hidden until something has changed, with the reduction-type toggle
            // checked besides HasChanged, or when there is no restriction form. Apply is then
            // enabled only with no field errors and an applicable restriction.
            if (!(HasChanged || IsRelativeReduction.HasChanged) || DiscountRestrictionForm == null)
                return null;
            return DOM.Row(
                DOM.Button(T.Apply, DOM.ButtonType.Blue, Apply, !HasErrors && DiscountRestrictionForm.Applicable()),
                DOM.Button(T.Cancel, DOM.ButtonType.Blue, () => Reset()));
        }

        private CommandAction Apply()
        {
            // Chooses between the two commands by looking the ID up in the projection:
            // OpenDiscount when it is absent, ChangeDiscount when it exists.
            ICommand cmd = new OpenDiscount(DiscountID, GetCurrentEntry().Info);
            if (Projection<DiscountProjection>.Instance[DiscountID] != null)
                cmd = new ChangeDiscount(DiscountID, GetCurrentEntry().Info);
            return new(cmd, null, () => DiscountController.CurrentEdit = null);
        }

        /// <summary>
        /// A reset drops tab switches and sub-form edits by rebuilding the restriction form from
        /// the saved entry.
        /// </summary>
        protected override void OnReset()
        {
            SetDiscountRestrictionForm();
        }
    }

    /// <summary>
    /// Shared base for the restriction editors. T must be a class because the derived constructors
    /// pass an "as" cast that yields null on a type mismatch.
    /// </summary>
    public abstract class DiscountRestrictionBaseForm<T> : Form<T>, IDiscountRestrictionForm
        where T : class, IDiscountRestriction
    {
        public DiscountRestrictionBaseForm(T entry) : base(entry)
        {
        }

        public abstract VNode Render();
        public abstract IDiscountRestriction GetDiscountable();
        public abstract bool Applicable();

        /// <summary>
        /// Marks the tab as selected when the given form has exactly this form's runtime type.
        /// </summary>
        public VNode RenderTabTitle(IDiscountRestrictionForm form, Action setForm)
        {
            return DOM.Text(GetTitle(), DiscountStyles.TsdPackage
                                        & (form?.GetType() == GetType() ? MarkerStyles.Selected : null), setForm);
        }

        public abstract string GetTitle();
    }

    public class DiscountEverythingForm : DiscountRestrictionBaseForm<DiscountEverything>
    {
        /// <summary>
        /// A restriction of another type becomes a null Entry. This form has no fields, so that
        /// does not matter here.
        /// </summary>
        public DiscountEverythingForm(IDiscountRestriction entry) : base(entry as DiscountEverything)
        {
        }

        /// <summary>
        /// Applies to everything, so it is always applicable and renders no editor.
        /// </summary>
        public override bool Applicable() => true;

        public override IDiscountRestriction GetDiscountable()
            => new DiscountEverything();

        public override VNode Render() => null;

        public override string GetTitle() => Tr.Everything;
    }

    public class DiscountProductCatalogRestrictionForm : DiscountRestrictionBaseForm<DiscountProductCatalogRestriction>
    {
        private readonly EditFieldList<EditField<AggregateID<ProductCatalog>>> ProductCatalogs;

        /// <summary>
        /// At least one catalog must be chosen before Apply is enabled.
        /// </summary>
        public override bool Applicable()
            => ProductCatalogs.Items.Any();

        public DiscountProductCatalogRestrictionForm(IDiscountRestriction entry)
            : base(entry as DiscountProductCatalogRestriction)
        {
            // Seeds one field per catalog ID in the saved restriction. With a null Entry the
            // selector yields null.
            ProductCatalogs =
                new(() =>
                    Entry?.ProductCatalogs.
                    Select(c => new EditField<AggregateID<ProductCatalog>>(() => c)));
            RegisterForms(ProductCatalogs);
        }

        public override IDiscountRestriction GetDiscountable()
            => new DiscountProductCatalogRestriction(ProductCatalogs.Select(t => t.Value).ToArray());

        public override VNode Render()
        {
            // Offers only catalogs that are not already chosen and not disabled. If the projection
            // instance is null, the array is empty and no picker is shown.
            var items = Projection<ProductCatalogProjection>.Instance?
                            .Where(w => !ProductCatalogs.Items.Select(sm => sm.Value).Contains(w.ProductCatalogID)
                                        && !w.IsDisabled)
                            .ToArray()
                        ?? Array.Empty<ProductCatalogProjection.ProductCatalogEntry>();
            // Each chosen catalog shows its name from the projection. The name is null when the ID
            // is no longer found there.
            return DOM.Div(
                DOM.Fragment(ProductCatalogs.Select(field =>
                    DOM.Row(DiscountStyles.DiscountableProductRow,
                        DOM.Text(Projection<ProductCatalogProjection>.Instance[field.Value]?.Info.Name,
                            DiscountStyles.CouponEntryText),
                        DOM.IconButton(DOM.IconButtonType.Remove, () => ProductCatalogs.Remove(field))))),
                items.Any()
                    ? DropdownPickerComponent<ProductCatalogProjection.ProductCatalogEntry>.Use(Tr.ProductCatalogs, items,
                        entry => DOM.Text(entry.Info.Name, DiscountStyles.CouponEntryText),
                        item => ProductCatalogs.Add(new EditField<AggregateID<ProductCatalog>>(() => item.ProductCatalogID)))
                    : null);
        }

        public override string GetTitle() => Tr.ProductCatalogs;
    }

    /// <summary>
    /// Restricts the discount to chosen products. The virtual FormFactory overloads let subclasses
    /// supply BaseProductForm subclasses that carry extra options.
    /// </summary>
    protected class DiscountProductRestrictionForm : DiscountRestrictionBaseForm<DiscountProductRestriction>
    {
        protected readonly FormList<BaseProductForm> Products;

        public override bool Applicable()
            => Products.Items.Any();

        protected virtual BaseProductForm FormFactory(DiscountableProduct product)
            => new(product);

        protected virtual BaseProductForm FormFactory(AggregateID<Product> productID)
            => new(new DiscountableProduct(productID));

        public DiscountProductRestrictionForm(IDiscountRestriction products) : base(products as DiscountProductRestriction)
        {
            // The method group resolves to the DiscountableProduct overload, one form per saved
            // product.
            Products = new(() => Entry?.Products.Select(FormFactory));
            RegisterForms(Products);
        }

        public override VNode Render()
        {
            // Flattens the products of every catalog, then leaves out products already chosen and
            // disabled ones. A null projection instance yields an empty array and no picker.
            var items = Projection<ProductCatalogProjection>.Instance?
                            .SelectMany(sm => sm.Products.Select(p => p.Value))
                            .Where(w => !Products.Items.Select(sm => sm.Entry.ProductID).Contains(w.ProductID)
                                        && !w.IsDisabled)
                            .ToArray()
                        ?? Array.Empty<ProductCatalogProjection.ProductEntry>();
            // Each product form receives Products.Remove as its remove callback, so its row's icon
            // takes it out of the list.
            return
                DOM.Div(WidthFitContent,
                    DOM.Fragment(Products.Select(p => p.Render(Products.Remove))),
                    items.Any()
                        ? DropdownPickerComponent<ProductCatalogProjection.ProductEntry>.Use(Tr.Products, items,
                            entry => DOM.Text(entry.Product.ProductInfo?.Title, WidthFitContent),
                            item => Products.Add(FormFactory(item.ProductID)))
                        : null);
        }

        /// <summary>
        /// Builds the restriction from every product form's current value, in list order.
        /// </summary>
        public override IDiscountRestriction GetDiscountable()
            => new DiscountProductRestriction(Products.Select(p => p.GetDiscountableProduct()).ToArray());

        public override string GetTitle() => Tr.Products;

        /// <summary>
        /// Editor for one product. The default shows only the title, with no options, and
        /// GetDiscountableProduct keeps only ProductID. Subclasses override RenderOptions and
        /// GetDiscountableProduct to add and carry more data.
        /// </summary>
        protected class BaseProductForm : Form<DiscountableProduct>
        {
            public BaseProductForm(DiscountableProduct entry) : base(entry)
            {
            }

            public VNode Render(Action<BaseProductForm> remove)
            {
                // The title is looked up by product ID and is null when the product or its info is
                // missing from the projection.
                return DOM.Row(DiscountStyles.DiscountableProductRow & W100,
                    DOM.Col(
                        DOM.Text(Projection<ProductCatalogProjection>.Instance[Entry.ProductID]?.
                            Product.ProductInfo?.Title),
                        RenderOptions()),
                    DOM.IconButton(DOM.IconButtonType.Remove, () => remove(this), DiscountStyles.RemoveIconWrapper));
            }

            protected virtual VNode RenderOptions() => null;

            public virtual DiscountableProduct GetDiscountableProduct()
                => new(Entry.ProductID);
        }
    }
}
