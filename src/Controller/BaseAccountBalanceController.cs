/*
 * Shows an account owner's balance and its dated changes, and lets a user pay money out of that
 * account in cash. The date filter sets which changes the body lists. The back header adds a
 * pay-out button that puts a new form into CurrentPayOut, and the body shows it as a modal while
 * that field is set. Confirming the form sends one batch: it submits an order holding a withdrawal
 * item and registers a matching cash payment at the selected cash register. Derived classes supply
 * the order details and may add a transfer button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.Order.Command;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.BC.Payment.Command;
using ALBELOR.ContextComponents.Shop.BC.ProductCatalog;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Components;
using ALBELOR.MUI.Form;
using ALBELOR.UI.React;
using static ALBELOR.MUI.DOM;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public abstract class BaseAccountBalanceController
{
  private readonly IDateFilter Filter;
  private readonly CashRegisterModule CashRegisterModule;
  public IAccountOwner AccountOwner { get; }

  public BaseAccountBalanceController(IAccountOwner accountOwner, IDateFilter filter, CashRegisterModule cashRegisterModule)
  {
    AccountOwner = accountOwner;
    Filter       = filter;
    CashRegisterModule = cashRegisterModule;
  }

  /// <summary>
  /// Each click replaces any open form with a fresh one. If the owner has no account, the form
  /// falls back to a default account ID.
  /// </summary>
  public VNode RenderBackHeader()
    => Row(Filter.Render(), Button(Tr.PayOut, ButtonType.Outlined, () => CurrentPayOut = new PayOutForm(this, Projection<AccountProjection>.Instance[AccountOwner]?.AccountID ?? default, CashRegisterModule)), RenderTransferButton());

  public VNode RenderFrontHeader() => Filter.Render();

  /// <summary>
  /// When this returns null, GetPayOutCommand builds no order or payment.
  /// </summary>
  protected abstract OrderInfo? GetOrderInfo();

  protected virtual VNode? RenderTransferButton() => null;

  public VNode RenderBody()
  {
    var account = Projection<AccountProjection>.Instance[AccountOwner];
    // A missing account returns early, so the pay-out modal is not rendered either, even if a form
    // is held.
    if (account is null) return DangerText(Tr.NoAccountExists);

    // Materialised once so the pager gets the entries and their count from the same snapshot.
    var changes = account.GetChanges(Filter.From, Filter.To).ToArray();

    // The modal is open exactly while CurrentPayOut is set. The form's close callback resets it to
    // null, and the form's errors are joined with ", " into the modal's error text.
    return Div(Modal(CurrentPayOut is not null, Tr.PayOut, () => CurrentPayOut?.Render(), Tools.EmptyIfNull(CurrentPayOut?.RenderButtons(() => CurrentPayOut = null)).ToArray(),
                     string.Join(", ", Tools.EmptyIfNull(CurrentPayOut?.Errors))),
               H3(account.Balance.ToString("C2")),
               PagerComponent<AccountProjection.BalanceEntry>.Use(changes, changes.Length, 15, RenderChange, "key"));
  }

  /// <summary>
  /// Kept across renders. The back header button sets it and the form's close callback clears it.
  /// </summary>
  private PayOutForm? CurrentPayOut;

  /// <summary>
  /// One row per change: timestamp, translated type, comment and amount. Debits and credits get
  /// distinct amount styles; any other change type has no style and throws when its type is
  /// translated.
  /// </summary>
  private VNode RenderChange(AccountProjection.BalanceEntry change)
  {
    var abStyle = change.Change switch
                  {
                    DebitInfo => AbStyles.Debit,
                    CreditInfo => AbStyles.Credit,
                    _          => null
                  };

    return Row(BasicStyles.GoldenRodAlternating, Text(change.Timestamp.DateTime.ToString("f"), BasicStyles.W20C),
               Text((change.Change switch
                     {
                       DebitInfo  debit  => BalanceTypeTranslations.T(debit.Type),
                       CreditInfo credit => BalanceTypeTranslations.T(credit.Type),
                       _                 => throw new ArgumentOutOfRangeException(nameof(change))
                     }), BasicStyles.W20C),
               Text(change.Change.Comment,                                                                                BasicStyles.W20C),
               Text(change.Change.Amount.ToString("C2"),                                                                  AbStyles.BalanceChangeValue & abStyle));
  }

  private class PayOutForm : Form
  {
    private readonly BaseAccountBalanceController Controller;
    private readonly AggregateID<Account>         AccountID;
    private readonly CashRegisterModule           CashRegisterModule;
    private readonly EditField<decimal>           Amount;

    public PayOutForm(BaseAccountBalanceController controller, AggregateID<Account> accountID, CashRegisterModule cashRegisterModule) : base(false)
    {
      Controller         = controller;
      AccountID          = accountID;
      CashRegisterModule = cashRegisterModule;
      Amount = new EditField<decimal>(() => decimal.Zero,
                                      PriceInfo.MoneyRoundingFromString, CheckAmount);
    }

    private ErroneousState CheckAmount(decimal amount)
    {
      // Zero and negative amounts are rejected before the balance is looked at.
      if (amount <= decimal.Zero) return new ErroneousState(true, T.Select2(T.Amount));

      // The balance is read at validation time, and a missing account counts as zero. For example,
      // with a balance of 50.00 an amount of 60.00 fails and 50.00 passes.
      var bal = Projection<AccountProjection>.Instance[AccountID]?.Balance ?? decimal.Zero;

      if (amount > bal) return new ErroneousState(true, Tr.NotEnoughMoneyOnAccount);

      return ErroneousState.False;
    }

    public VNode Render()
      => Row(CashRegisterModule.Render(), Amount.Render(Tr.Amount));

    public IEnumerable<VNode> RenderButtons(Action closeForm)
    {
      yield return Button(BC.Tr.Cash, action: () => new CommandAction(GetPayOutCommand(), closeForm: closeForm));
      yield return Button(T.Cancel, ButtonType.Raised, closeForm);
    }

    private ICommand? GetPayOutCommand()
    {
      // Invalid input yields no command.
      if (HasErrors) return null;

      // Both the withdrawal item and the cash payment carry the negated value, so paying out 20.00
      // records -20.00.
      var amount = -Amount.Value;

      var orderInfo = Controller.GetOrderInfo();
      if (orderInfo is null) return null;

      var payOut = new AccountWithdrawalOrderItem(AggregateID<OrderItem>.Create(), BaseInvoiceProcessManager.TransformString(BC.Tr.AccountBalance), default, AccountID, amount);
      var orderID = AggregateID<Order>.Create();
      // The order and the payment are tied together by the same freshly created order ID and sent
      // together as one batch command.
      return new BatchCommand(new SubmitOrder(orderID, orderInfo, [payOut]),
                              new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, amount, amount, decimal.Zero, decimal.Zero, null, null, null,
                                                                                                     CashRegisterModule.SelectedCashRegisterID)));
    }
  }
}
