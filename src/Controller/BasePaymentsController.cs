/*
 * Renders a newest-first list of payments with a total, plus a header row of filter controls whose
 * state the list reads. A payment is listed only if its state equals the chosen state, its date is
 * in the date filter's range and its order contact name matches the search. When enabled, its cash
 * register and payment method must also match the selections. RenderHeader edits the filter fields
 * and Render applies them on each render. Currency text and the date filter come from subclasses.
 */
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.Sys;
using ALBELOR.UI.React;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public abstract class BasePaymentsController
{
    /// <summary>
    /// Replaced by the search input's callback.
    /// </summary>
    private SearchQuery Search = SearchQuery.Empty;
    private readonly CashRegisterModule CurrentCashRegister = new();
    /// <summary>
    /// While false, the register filter is skipped and its picker hidden; FilterPaymentMethod works
    /// the same way for the method picker.
    /// </summary>
    private readonly BoolEditField FilterRegister = new(()=>false);
    private readonly EditField<PaymentState> PaymentStateFilter = new(() => PaymentState.Committed);
    private readonly BoolEditField FilterPaymentMethod = new(() => false);
    private readonly EditField<PaymentMethod> PaymentMethodFilter = new(() => PaymentMethod.cash);

    public VNode Render()
    {
        // The total is added up as a side effect of enumerating the matching payments. It only
        // holds the listed amounts once the list has been enumerated, and negative amounts lower
        // it.
        decimal sum = 0;
        
        var payments = PaymentProjection.Instance.Where(MatchesFilter).Select((p) =>
        {
            sum += p.PaymentInfo.Amount;
            return p;
        }).OrderByDescending(p => p.DateTimeOffset);
        return DOM.ScrollContainer(null, DOM.Fragment(payments.Select(p => DOM.Div(BasicStyles.GoldenRodAlternating, DOM.Row(
            DOM.Text(p.DateTimeOffset.ToString("g"), BasicStyles.W15C),
            DOM.Text(GetOrderPersonName(p.PaymentInfo.OrderID), BasicStyles.W20C),
            DOM.Text(RenderCashRegister(p.PaymentInfo.CashRegisterID), BasicStyles.W10C),
            DOM.Text($"{p.PaymentInfo.PaymentMethod.T()} {(p.PaymentInfo is CashPaymentInfo cashPaymentInfo ? RenderCurrency(cashPaymentInfo.CashGiven) : null)}", BasicStyles.W15C),
            DOM.Text(RenderCurrency(p.PaymentInfo.Amount), AbStyles.BalanceChangeValue & (p.PaymentInfo.Amount < 0 ? AbStyles.Credit : AbStyles.Debit)))))),
            DOM.Row(DOM.H2(T.Total, BasicStyles.W12C), DOM.Text(RenderCurrency(sum), PaymentStyles.TotalAmount)));
    }

    public VNode RenderHeader()
    {
        return DOM.Row(BasicStyles.AlignItemsBaseline,
            DateFilter.Render(),
            DOM.SearchInput(T.Search, Search.Query, s => Search = s, BasicStyles.W10C),
            FilterRegister.Render(Tr.FilterCashRegister),
            !FilterRegister.Value ? null : DOM.Div(CurrentCashRegister.Render()),
            DOM.EnumPicker(PaymentStateFilter, placement: PopperComponent.Placement.Top),
            FilterPaymentMethod.Render(Tr.FilterPaymentMethod),
            !FilterPaymentMethod.Value ? null : DOM.EnumPicker(PaymentMethodFilter, t => t.T(), placement: PopperComponent.Placement.Top));
    }

    /// <returns>Returns first name and last name of the contact person of the order according to <see cref="OrderProjection"/>.</returns>
    protected virtual string GetOrderPersonName(AggregateID<Order> orderID)
    {
        // An unknown order gives a null contact, and the result is then a single space.
        ContactInfo? contactInfo = OrderProjection.Instance[orderID]?.Order.Contact;
        return contactInfo?.FirstName + " " + contactInfo?.LastName;
    }

    /// <summary>
    /// Dates are compared by the offset's own clock date, without conversion to UTC. The search is
    /// matched against the contact name only.
    /// </summary>
    bool MatchesFilter(PaymentProjection.PaymentEntry e) => e.State == PaymentStateFilter.Value
                               && (!FilterRegister.Value || CurrentCashRegister.SelectedCashRegisterID == e.PaymentInfo.CashRegisterID)
                               && (!FilterPaymentMethod.Value || e.PaymentInfo.PaymentMethod == PaymentMethodFilter.Value)
                               && DateFilter.IsInRange(DateOnly.FromDateTime(e.DateTimeOffset.DateTime))
                               && Search.Matches(Tools.Yield(GetOrderPersonName(e.PaymentInfo.OrderID)));

    protected abstract string RenderCurrency(decimal value);
    
    string RenderCashRegister(AggregateID<CashRegister> cashRegisterID) =>
        cashRegisterID == default ? T.None : CashRegisterProjection.Instance[cashRegisterID]?.Info.Name ?? cashRegisterID.ID.ToString();
    
    protected abstract IDateFilter DateFilter { get; }
}
