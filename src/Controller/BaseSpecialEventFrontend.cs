/*
 * Renders a public sign-up page for one special event, found by its site identity, and allows
 * checkout only once the terms are accepted and the form has no errors. The constructor resolves
 * the event from the event projection. It builds one product subform per event product through the
 * abstract GetProductForm, adds a contact subform, and registers both with the base form. Render
 * stacks the page sections. RenderPrices totals the selected products' prices plus the
 * registration fee. TosAccepted and ShowErroneousState are shared by RenderTos, RenderApply and
 * Apply. Subclasses decide net or gross display, currency formatting and the concrete product
 * forms.
 */
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Form;
using ALBELOR.MUI.Sys;
using ALBELOR.UI.React;
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.BC.Infrastructure;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.BC.SpecialEvent;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.Sys;
using EventProjection = ALBELOR.ES.Projection<ALBELOR.ContextComponents.Shop.BC.SpecialEvent.SpecialEventProjection>;

namespace ALBELOR.ContextComponents.Shop.UI.Controller
{
    public abstract class BaseSpecialEventFrontend : Form
    {
        /// <summary>
        /// Null when no event matches the argument; Render then outputs nothing.
        /// </summary>
        protected readonly SpecialEventEntry SpecialEventEntry;

        protected readonly FormList<EventProductForm> EventProductForms;
        
        protected readonly ContactForm Contact;
        
        protected readonly Languages Language;

        /// <summary>
        /// Invoked when the terms link text in RenderTos is clicked.
        /// </summary>
        private readonly Action OpenTos;
        
        /// <summary>
        /// Bound two-way to the terms checkbox; Apply refuses checkout while it is false.
        /// </summary>
        protected bool TosAccepted = false;

        /// <summary>
        /// Stays false until the first Apply call, so the terms checkbox is not flagged before any
        /// checkout attempt.
        /// </summary>
        protected bool ShowErroneousState = false;
        
        /// <summary>
        /// Chooses whether the registration fee and per-product rows show net or gross amounts; the
        /// Total row is gross either way.
        /// </summary>
        protected abstract bool UseNetPrices { get; }
        
        public BaseSpecialEventFrontend(string specialEventArgument, Languages language, Action openTos) : base(false)
        {
            Language = language;
            OpenTos = openTos;
            // Matching ignores case, and an event whose SiteIdentity is null never matches because
            // the comparison then yields null, not true; if several match, the first wins.
            SpecialEventEntry = EventProjection.Instance.FirstOrDefault(se => se.Info.SiteIdentity?.Equals(specialEventArgument, StringComparison.OrdinalIgnoreCase) == true);
            // The product forms come from a factory lambda that maps each event product through
            // GetProductForm; the lambda yields null when no event was found.
            EventProductForms = new FormList<EventProductForm>(() => SpecialEventEntry?.Info.Products.Select(GetProductForm));
            // Starts with no entry, and every contact field reads null initially, so the form
            // opens empty.
            Contact = new ContactForm(entry: null, language);
            RegisterForms(EventProductForms, Contact);
        }

        public VNode Render()
        {
            if (SpecialEventEntry == null) return null;
            
            return DOM.Div(SpecialEventStyles.OuterContainerFrontend,
                DOM.H2(title: SpecialEventEntry?.Info.Title),
                RenderEventDays(),
                RenderEventInformation(),
                RenderAirfieldSelection(),
                RenderProductSelection(),
                RenderPrices(),
                DOM.Div(SpecialEventStyles.Divider),
                RenderTos(),
                DOM.Div(SpecialEventStyles.Divider),
                RenderContact(),
                RenderApply()
            );
        }

        /// <summary>
        /// No airfield section by default; subclasses may override.
        /// </summary>
        protected virtual VNode RenderAirfieldSelection() => null;

        protected virtual VNode RenderEventDays()
        {
            return DOM.Div(SpecialEventStyles.EventContainer,
                DOM.H4(title: T.EventDays),
                DOM.Fragment(SpecialEventEntry?.Info.EventDays.Select(RenderEventDay))
            );
        }
        
        protected virtual VNode RenderEventDay(EventDay eventDay)
        {
            // The end time is Start plus Duration, e.g. a 10:00 start with a 1h30 duration shows
            // "10:00 - 11:30" in the current culture's short time format.
            return DOM.Row(SpecialEventStyles.EventDayRow,
                DOM.Text(eventDay.Date.ToShortDateString(), SpecialEventStyles.EventDay),
                DOM.Col(SpecialEventStyles.EventTimeCol, DOM.Fragment(eventDay.EventTimes.Select(eventTime => DOM.Text($"{eventTime.Start.ToShortTimeString()} - {(eventTime.Start.Add(eventTime.Duration)).ToShortTimeString()}"))))
            );
        }
        
        protected virtual VNode RenderEventInformation()
        {
            return DOM.Col(SpecialEventStyles.EventInfoWrapper,
                DOM.H4(title: T.EventDetails),
                DOM.Text(SpecialEventEntry?.Info.EventDescription, SpecialEventStyles.EventInfoWrapperText)
            );
        }
        
        protected virtual VNode RenderProductSelection()
        {
            // Products are grouped by IncludeOption, and each group's section is emitted only when
            // it is non-empty; a value other than these four options falls into no group and is
            // not shown.
            IEnumerable<EventProductForm> includedProducts = EventProductForms.Where(p => p.IncludeOption == IncludeOption.MandatoryIncluded); 
            IEnumerable<EventProductForm> mandatoryProducts = EventProductForms.Where(p => p.IncludeOption == IncludeOption.MandatorySelection);
            IEnumerable<EventProductForm> optionalProducts = EventProductForms.Where(p => p.IncludeOption is IncludeOption.Optional or IncludeOption.Recommended);
            return DOM.Div(
                includedProducts.Any() ? DOM.Div(SpecialEventStyles.ProductsWrapper, 
                    DOM.H4(title: $"{T.IncludedProducts}:"),
                    DOM.Fragment(includedProducts.Select(i => i.Render()))
                ) : null,
                mandatoryProducts.Any() ? DOM.Div(SpecialEventStyles.ProductsWrapper, 
                    DOM.H4(title: $"{Tr.MandatoryProducts}:"),
                    DOM.Fragment(mandatoryProducts.Select(o => o.Render()))
                ) : null,
                optionalProducts.Any() ? DOM.Div(SpecialEventStyles.ProductsWrapper, 
                    DOM.H4(title: $"{T.OptionalProducts}:"),
                    DOM.Fragment(optionalProducts.Select(o => o.Render()))
                ) : null
            );
        }
        
        protected virtual VNode RenderPrices()
        {
            // Only checked products count; mandatory and recommended products start checked
            // through the Selected getter in EventProductForm.
            IEnumerable<EventProductForm> selectedProducts = EventProductForms.Where(ep => ep.Selected.Value);
            IEnumerable<IValueInfo> priceItems = selectedProducts.SelectMany(ep => ep.GetCurrentPrices());
            // The registration fee is added to every total, so it is charged even when no product
            // is selected.
            ValueInfo registrationFee = new ValueInfo(PriceInfo.FromProductPrice(SpecialEventEntry?.Info.RegistrationFee));
            // Example: one product with gross 119 and VAT 19, plus a fee of gross 10 and VAT 0,
            // gives VAT 19 and gross 129.
            decimal vatAmount = priceItems.Sum(p => p.Amount.VatAmount) + registrationFee.Amount.VatAmount;
            decimal grossAmount = priceItems.Sum(p => p.Amount.GrossAmount) + registrationFee.Amount.GrossAmount;
            decimal netAmount = priceItems.Sum(p => p.Amount.NetAmount) + registrationFee.Amount.NetAmount;
            // The headline fee row follows UseNetPrices and falls back to 0 when the event has no
            // fee.
            decimal? registrationCost = UseNetPrices ? SpecialEventEntry?.Info.RegistrationFee?.Net : SpecialEventEntry?.Info.RegistrationFee?.Gross;
            return DOM.Div(SpecialEventStyles.EventContainer,
                DOM.H4(title: $"{Tr.Pricing}:"),
                DOM.Div(SpecialEventStyles.PricingContainer,
                    RenderInfoRow(title: T.RegistrationFee, registrationCost ?? 0, asHeadLine: true),
                    DOM.Fragment(selectedProducts.Select(ep => ep.RenderPricing(ToCurrencyString, UseNetPrices))),
                    DOM.Div(SpecialEventStyles.DividerSmall), 
                    UseNetPrices && !(vatAmount <= 0) ? RenderInfoRow(title: $"{T.NetAmount}:", netAmount) : null,
                    vatAmount <= 0 ? null : RenderInfoRow(title: $"{T.VatAmount}:", vatAmount),
                    RenderInfoRow(title: $"{T.Total}:", grossAmount)
                )
            );
        }
        
        protected virtual VNode RenderTos()
        {
            // Highlights the checkbox label only after a checkout attempt while the terms remain
            // unaccepted.
            ALBELOR.UI.React.Style tosErrorStyle = ShowErroneousState && !TosAccepted ? BasicStyles.DangerText : null;
            return DOM.Row(SpecialEventStyles.SelectionContainer,
                DOM.Col(SpecialEventStyles.TosText, DOM.Text(T.ShowTos2)),
                DOM.Col(SpecialEventStyles.TosContainer,
                    DOM.CheckBox(T.IReadAndAcceptedTos, () => TosAccepted, state => TosAccepted = state, labelStyle: tosErrorStyle, inputStyle: SpecialEventStyles.MarginZero),
                    DOM.Row(SpecialEventStyles.TosRow,
                        DOM.Text(T.ShowTos1, SpecialEventStyles.PreserveWhiteSpace),
                        DOM.Text(T.ShowTos2, SpecialEventStyles.TosLink, OpenTos),
                        DOM.Text(T.ShowTos3, SpecialEventStyles.PreserveWhiteSpace)
                    )
                )
            );
        }
        
        protected virtual VNode RenderContact() => Contact.Render();

        protected virtual VNode RenderApply()
        {
            // The button is hidden while the contact form has errors, or after an attempt while
            // the terms are unaccepted; ticking the box brings it back on the next render.
            if (Contact.HasErrors || (ShowErroneousState && !TosAccepted)) return null;
            return DOM.Div(SpecialEventStyles.CheckoutButton & SpecialEventStyles.ButtonBackground, Apply, 
                T.Checkout
            );
        }

        protected virtual CommandAction Apply()
        {
            // The first click only switches on the error display, so missing terms or invalid
            // fields show up on the next render. Checkout goes ahead only when the terms are
            // accepted and the whole form, including the product and contact subforms, has no errors.
            if (!ShowErroneousState) ShowErroneousState = true;
            // Returning null means the click triggers no command.
            if (HasErrors || !TosAccepted) return null;
            return new CommandAction();
        }
        
        private VNode RenderInfoRow(string title, decimal amount, bool asHeadLine = false)
        {
            return DOM.Row(SpecialEventStyles.PriceRow,
                asHeadLine ? DOM.H4(title, SpecialEventStyles.PriceRowTitle) : DOM.Text(title, SpecialEventStyles.PriceRowTitle),
                DOM.Text(ToCurrencyString(amount))
            );
        }

        /// <summary>
        /// Subclasses build the concrete form for each event product; it is called from the
        /// EventProductForms factory.
        /// </summary>
        protected abstract EventProductForm GetProductForm(EventProduct eventProduct);

        /// <summary>
        /// Used by every price row here and passed to each product's RenderPricing.
        /// </summary>
        protected abstract string ToCurrencyString(decimal value);

        /// <summary>
        /// Base form for one event product row: its selection checkbox, quantity, title,
        /// description and the prices derived from the order items that GetResultingOrderItems
        /// produces.
        /// </summary>
        protected abstract class EventProductForm : Form<EventProduct>
        {
            protected readonly ProductCatalogProjection.ProductEntry ProductEntry;
            
            protected readonly LocalizableString Title;
            
            protected readonly LocalizableString Description;

            protected readonly EditField<int> Quantity;
            
            public BoolEditField Selected { get; }

            public IncludeOption IncludeOption => Entry.IncludeOption;
            
            public abstract IEnumerable<OrderItem> GetResultingOrderItems();
            
            public EventProductForm(EventProduct eventProduct) : base(eventProduct, readOnly: false)
            {
                // The getter returns true for MandatoryIncluded, Recommended and
                // MandatorySelection and false for Optional, so only optional products start
                // unchecked.
                Selected = new BoolEditField(get: () => eventProduct.IncludeOption is IncludeOption.MandatoryIncluded or IncludeOption.Recommended or IncludeOption.MandatorySelection);

                // If the catalog has no entry for the ID, productInfo is null and title and
                // description fall back to null unless alternatives are set.
                ProductEntry = Projection<ProductCatalogProjection>.Instance[eventProduct.ProductID];
                ProductInfo productInfo = ProductEntry?.Product.ProductInfo;
                // An event-specific alternative title or description takes precedence over the
                // catalog text.
                Title = Entry.AlternativeTitle ?? productInfo?.Title;
                Description = Entry.AlternativeDesription ?? productInfo?.Description;

                // The field starts at the event product's configured quantity and parses user
                // input with int.Parse.
                Quantity = new EditField<int>(get: () => eventProduct.Quantity, parse: int.Parse);
            }

            /// <summary>
            /// An order item that is not an IValueOrderItem, or that has no ValueInfo, contributes
            /// ValueInfo.Default, so it still appears in sums and rows.
            /// </summary>
            public virtual IEnumerable<IValueInfo> GetCurrentPrices() => GetResultingOrderItems().Select(item => (item as IValueOrderItem)?.ValueInfo ?? ValueInfo.Default);
            
            public virtual VNode RenderAdditionalContent() => null;

            public virtual VNode Render()
            {
                // The quantity label is shown only when the quantity is not 1, e.g. 3 gives "-
                // Quantity: 3".
                string quantityText = Quantity.Value == 1 ? null : $"- {T.Quantity}: {Quantity.Value}";
                // Mandatory products get a spacer instead of the checkbox, so they cannot be
                // deselected from the page.
                return DOM.Row(BasicStyles.AlignItemsCenter,
                    IncludeOption switch
                    {
                        IncludeOption.MandatoryIncluded or IncludeOption.MandatorySelection => DOM.Div(SpecialEventStyles.Spacer),
                        _ => Selected.Render()
                    },
                    DOM.Div(SpecialEventStyles.OrderItemWrapper,
                        DOM.Row(BasicStyles.AlignItemsBaseline, DOM.H4(Title), (Entry.UsesFixedQuantity ? DOM.H4(quantityText, SpecialEventStyles.PaddingLeft) : Quantity.Render(T.Quantity, BasicStyles.W3C))), 
                        DOM.Text(Description, BasicStyles.TextOverflowMultiLine),
                        RenderAdditionalContent()
                    )
                );
            }

            /// <summary>
            /// Emits this product's price rows for the pricing section, using the caller's
            /// formatter and net/gross choice.
            /// </summary>
            public virtual VNode RenderPricing(Func<decimal, string> toCurrencyString, bool useNetPrices)
            {
                IEnumerable<IValueInfo> priceItems = GetCurrentPrices();
                // A value with more than one sub-amount renders one row per sub-amount under its
                // own title; otherwise a single row shows the product title with the whole amount,
                // e.g. two sub-amounts give two rows and one gives one titled row.
                return DOM.Div(DOM.Fragment(priceItems.Select(vi => vi.SubAmounts is { Length: > 1 } ? DOM.Fragment(vi?.SubAmounts?.Select(priceItem => RenderPriceRow(priceItem))) : RenderPriceRow(new PriceItem(Title, vi?.Amount)))));

                VNode RenderPriceRow(PriceItem priceItem)
                {
                    // Picks the net or gross figure of the row's price according to the caller's
                    // flag.
                    decimal amount = useNetPrices ? priceItem.PriceInfo.NetAmount : priceItem.PriceInfo.GrossAmount;
                    return DOM.Row(DOM.Text(priceItem.Title, SpecialEventStyles.PriceRowTitle), DOM.Text(toCurrencyString(amount)));
                }
            }
        }

        /// <summary>
        /// Collects the billing contact as four text fields checked by
        /// ErroneousState.NoWhiteSpaceString; its errors decide whether RenderApply shows the
        /// checkout button.
        /// </summary>
        protected class ContactForm : Form<ContactInfo>
        {
            private readonly EditField<string> FirstName;

            private readonly EditField<string> LastName;

            private readonly EditField<string> Email;

            private readonly EditField<string> PhoneNumber;
            
            private readonly Languages Language;

            public ContactForm(ContactInfo entry, Languages language) : base(entry, readOnly: true)
            {
                // The getter always returns null, so a field's value comes only from what the user
                // types.
                FirstName = new EditField<string>(get: () => null, s => s, validation: ErroneousState.NoWhiteSpaceString);
                LastName = new EditField<string>(get: () => null, s => s, validation: ErroneousState.NoWhiteSpaceString);
                Email = new EditField<string>(get: () => null, s => s, validation: ErroneousState.NoWhiteSpaceString);
                PhoneNumber = new EditField<string>(get: () => null, s => s, validation: ErroneousState.NoWhiteSpaceString);
                Language = language;
            }

            /// <summary>
            /// Builds the contact from the current field values and the page language passed to the
            /// constructor.
            /// </summary>
            public ContactInfo GetContactInfo() => ContactInfo.FromLimitedInfo(FirstName.Value, LastName.Value, Email.Value, PhoneNumber.Value, Language);
            
            public VNode Render()
            {
                return DOM.Col(SpecialEventStyles.ContactWrapper,
                    DOM.H4(title: T.BillingAddress),
                    FirstName.Render(T.FirstName, BasicStyles.W30C),
                    LastName.Render(T.LastName, BasicStyles.W30C),
                    Email.Render(T.Email, BasicStyles.W30C),
                    PhoneNumber.Render(T.PhoneNumber, BasicStyles.W30C)
                );
            }
        }
    }
}
