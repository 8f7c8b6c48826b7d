/*
 * Builds the checkout payment screen, where the user sets a tip, adds cash, account-balance and
 * manual payments, and submits them all together. The amount owed is the environment's gross
 * amount plus the tip plus every payment's fee. The amount still open sets the validation messages
 * and the default amount of newly added account and manual payments. The cash sub-form reads
 * totals back from this parent, so its booked amount covers only what the non-cash payments leave,
 * and the rest becomes change. On submit the form is applied and, if it has no errors, an order
 * command, an invoice request and one payment command per entry are batched, with the tip booked
 * on the first payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.ContextComponents.Shop.BC;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.BC.Payment.Command;
using ALBELOR.ContextComponents.Shop.BC.Order;
using ALBELOR.ContextComponents.Shop.BC.Order.Command;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.ES;
using ALBELOR.MQ;
using ALBELOR.MUI;
using ALBELOR.MUI.Form;
using ALBELOR.Sys;
using ALBELOR.UI.React;
using Account = ALBELOR.ContextComponents.Shop.BC.Account.Account;
using AccountProjection = ALBELOR.ContextComponents.Shop.BC.Account.AccountProjection;
using CashRegister = ALBELOR.ContextComponents.Shop.BC.CashRegister;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public class PaymentForm : Form
{
	private readonly IPaymentSettingsProvider PaymentSettingsProvider;
	private readonly ICheckoutEnvironment CheckoutEnvironment;

	/// <summary>
	/// Positive means money is still missing, and negative means overpayment. Example: total 107,
	/// card 60 and manual 47 leave 0.
	/// </summary>
	private decimal PayableAmountRemaining => TotalPayableAmount - Payments.Sum(p => p.TotalPaymentAmount);
	/// <summary>
	/// Sums only non-cash payments, fees included. Cash uses this to work out how much it must
	/// cover.
	/// </summary>
	private decimal TotalPaymentWithoutCash => Payments.Where(p => !IsCashPayment(p)).Sum(p => p.TotalPaymentAmount);

	private readonly ALBELOR.MUI.Form.PriceEditField Tip;
	private readonly FormStateChecker PaymentAmountChecker;
	private string? ErrorMessage;

	/// <summary>
	/// Shared by both totals below. Example: gross 100, tip 5 and one payment fee of 2 give 107.
	/// The filter decides which payments' fees are counted.
	/// </summary>
	private decimal GetTotalPayable(Func<BasePaymentForm, bool> paymentFilter) => CheckoutEnvironment.PayableAmount.GrossAmount + Tip.Value + Payments.Where(paymentFilter).Sum(p => p.AdditionalPaymentAmount);
	private decimal TotalPayableAmount => GetTotalPayable(p => true);
	/// <summary>
	/// Leaves out the cash fee because that fee is computed from the cash share, which is itself
	/// derived from this total. Using TotalPayableAmount there would make the two properties call
	/// each other endlessly.
	/// </summary>
	private decimal TotalPayableAmountWithoutCashFee => GetTotalPayable(p => !IsCashPayment(p));

	/// <summary>
	/// Hides whether the order already exists or is submitted together with the payments. Apply
	/// reads its order command, OrderID and PayableOrderItems.
	/// </summary>
	private readonly OrderCreationStrategy OrderCreation;

	public PaymentForm(IPaymentSettingsProvider paymentSettingsProvider, ICheckoutEnvironment checkoutEnvironment, AggregateID<Order> orderID, Func<IEnumerable<AggregateID<OrderItem>>>? getPayableOrderItems = null) :
		this(paymentSettingsProvider, checkoutEnvironment, new OrderAlreadyCreatedStrategy(orderID, getPayableOrderItems))
	{
	}

	public PaymentForm(IPaymentSettingsProvider paymentSettingsProvider, ICheckoutEnvironment checkoutEnvironment, Func<SubmitOrder> getOrderCommand) :
		this(paymentSettingsProvider, checkoutEnvironment, new CreatingOrderStrategy(getOrderCommand))
	{
	}

	/// <summary>
	/// Field initializers run before the constructor body, so this list exists when RegisterForms
	/// is called, even though it is declared after the public constructors.
	/// </summary>
	private readonly FormList<BasePaymentForm> Payments = new(() => null);

	/// <summary>
	/// Both public constructors end here and differ only in the order strategy they pass in.
	/// </summary>
	private PaymentForm(IPaymentSettingsProvider paymentSettingsProvider, ICheckoutEnvironment checkoutEnvironment, OrderCreationStrategy order) : base(false)
	{
		PaymentSettingsProvider = paymentSettingsProvider;
		CheckoutEnvironment = checkoutEnvironment;
		OrderCreation = order;

		// The tip starts at 0 and may not be negative. It is added to every total and passed to
		// the first payment when submitting, so it is booked once.
		Tip = new PriceEditField(() => 0, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
		// Validation of the payment set as a whole, separate from each payment's own field checks.
		PaymentAmountChecker = new FormStateChecker(GetPaymentErrors);
		RegisterForms(Payments);
	}

	/// <summary>
	/// Checks run in order, and the first failing rule wins. Missing money is reported before
	/// overpayment, and overpayment before the one-per-kind limits.
	/// </summary>
	private ErroneousState GetPaymentErrors()
	{
		if (PayableAmountRemaining > 0)
			return new ErroneousState(true, Tr.NotEnoughMoneyGiven);

		// `&&` binds tighter than `||`, so this block is entered on overpayment or when cash
		// exists but the non-cash payments alone already cover the total.
		if (PayableAmountRemaining < 0 || Payments.Any(IsCashPayment) && TotalPayableAmount <= TotalPaymentWithoutCash)
		{
			// Cash overpayment is allowed, since CashPaymentForm clamps its booked amount and
			// turns the excess into change. It is refused only when cash is superfluous, for
			// example total 50 with card 50 and cash 10.
			if (Payments.Any(IsCashPayment))
			{
				if (TotalPayableAmount <= TotalPaymentWithoutCash)
					return new ErroneousState(true, Tr.TooMuchMoneyGiven);
			}
			else
				return new ErroneousState(true, Tr.TooMuchMoneyGiven);
		}

		if (Payments.Count(IsAccountBalancePayment) > 1)
			return new ErroneousState(true, "account payment only supported once at a time");

		if (Payments.Count(IsCashPayment) > 1)
			return new ErroneousState(true, "cash payment only supported once at a time");

		return ErroneousState.False;
	}

	private static bool IsAccountBalancePayment(BasePaymentForm form) => form is AccountBalancePaymentForm;
	private static bool IsCashPayment(BasePaymentForm form) => form is CashPaymentForm;

	public VNode Render()
	{
		// At most one cash payment can be added, so the first one is the only one.
		var cashPaymentForm = Payments.OfType<CashPaymentForm>().FirstOrDefault();

		return DOM.Div(
			PriceRowRender(MUI.T.SubTotal, CheckoutEnvironment.ToCurrencyString(CheckoutEnvironment.PayableAmount.GrossAmount)),
			DOM.Fragment(Payments.Select(p => p.AdditionalPaymentAmount == 0 ? null : PriceRowRender(ALBELOR.ContextComponents.Shop.BC.Tr.Fee, CheckoutEnvironment.ToCurrencyString(p.AdditionalPaymentAmount)))),
			DOM.Row(
				PaymentFormStyles.PaymentFormRow,
				DOM.Text($"{ALBELOR.ContextComponents.Shop.BC.Tr.Tip}: "),
				DOM.Div(
					PaymentFormStyles.PaymentFormPrice,
					Tip.Render(ALBELOR.ContextComponents.Shop.BC.Tr.Tip, BasicStyles.W5C, "N2")
				)
			),
			DivderRow(),
			PriceRowRender(MUI.T.Total, CheckoutEnvironment.ToCurrencyString(TotalPayableAmount)),
			DOM.Row(BasicStyles.FlexWrap, GetAddPaymentButtons()),
			DOM.Fragment(Payments.Select(p => DOM.Row(
				BasicStyles.AlignItemsBaseline,
				p.Render(CheckoutEnvironment.ToCurrencyString),
				DOM.IconButton(DOM.IconButtonType.Delete, () => Payments.Remove(p))
			))),
			cashPaymentForm == null ? null : PriceRowRender(MUI.T.Change_Money, CheckoutEnvironment.ToCurrencyString(cashPaymentForm.Change)),
			DOM.Row(
				DOM.Button(T.Submit, ()=>new CommandAction(Apply(), e => ErrorMessage = e.Message, CheckoutEnvironment.ResetPaymentForm)),
				DOM.Text(ErrorMessage, BasicStyles.DangerText)
			)
			);
	}
	public static VNode DivderRow() => DOM.Div(PaymentFormStyles.PaymentFormDivider);
	public static VNode PriceRowRender(string title , string amount) => DOM.Row(
			PaymentFormStyles.PaymentFormRow,
			DOM.Text(title + ": "),
			DOM.Text(amount, PaymentFormStyles.PaymentFormPrice)
		);

	/// <summary>
	/// Buttons are produced lazily with yield. Each add-callback reads PayableAmountRemaining when
	/// it is clicked, not when it is rendered.
	/// </summary>
	private IEnumerable<VNode> GetAddPaymentButtons()
	{
		// The cash fee is the first configured fee whose payment type is CashPayment, or null if
		// there is none.
		void AddCashPaymentForm() => Payments.Add(new CashPaymentForm(PaymentSettingsProvider, PaymentSettingsProvider.PaymentFees.FirstOrDefault(f => f.PaymentType is CashPayment), this));

		// The last argument passes CashPaymentForm.CanAdd, which is false once a cash payment
		// exists.
		yield return DOM.Button(PaymentHandlingTypeTranslations.T(PaymentMethod.cash), DOM.ButtonType.Separator, AddCashPaymentForm, CashPaymentForm.CanAdd(Payments));

		var accountID = CheckoutEnvironment.AccountID;
		// The account-balance button is offered only when the environment has a non-default
		// account ID.
		if (accountID != default)
		{
			// Account payments get no fee and start at the open amount, which the constructor caps
			// at the account balance.
			void AddAccountPaymentForm() => Payments.Add(new AccountBalancePaymentForm(PaymentSettingsProvider, accountID, null, PayableAmountRemaining));
			yield return DOM.Button(ALBELOR.ContextComponents.Shop.BC.Tr.AccountBalance, DOM.ButtonType.Separator, AddAccountPaymentForm, AccountBalancePaymentForm.CanAdd(Payments));
		}

		PaymentFee? GetManualPaymentFee(ManualPaymentHandlingType type) => PaymentSettingsProvider.PaymentFees.FirstOrDefault(f => f.PaymentType is ManualPaymentType mp && mp.Type == type);

		// Offers every manual handling type except the disabled ones (a null list counts as empty)
		// and the `zero` value.
		foreach (var type in Enum.GetValues<ManualPaymentHandlingType>().Except(PaymentSettingsProvider.DisabledManualTypes.EmptyIfNull().Append(ManualPaymentHandlingType.zero)))
		{
			// C# gives each foreach iteration its own `type`, so every button adds a payment of
			// its own type.
			void AddManualPaymentForm() => Payments.Add(new ManualPaymentForm(PaymentSettingsProvider, type, GetManualPaymentFee(type), PayableAmountRemaining));
			yield return DOM.Button(PaymentHandlingTypeTranslations.T(type), DOM.ButtonType.Separator, AddManualPaymentForm, ManualPaymentForm.CanAdd(Payments, type));
		}
	}

	/// <summary>
	/// ApplyForm must run first so that HasErrors reflects the current field and checker state.
	/// </summary>
	private ICommand? Apply()
	{
		base.ApplyForm();
		if (HasErrors)
		{
			ErrorMessage = string.Join(", ", Errors);
			return null;
		}

		// Commands are listed in this order: order command, invoice request, then the inner batch
		// of payments for the same OrderID.
		return new BatchCommand(
			false,
			OrderCreation.GetOrderCommand(),
			new RequestInvoice(OrderCreation.OrderID),
			new BatchCommand(true, Payments.Select((p, i) => p.Apply(OrderCreation.OrderID, i == 0 ? Tip.Value : 0, OrderCreation.PayableOrderItems, CheckoutEnvironment.CashRegisterID)).ToArray())
		);
	}

	/// <summary>
	/// Common base for one payment entry. It has an editable amount, an optional fee, and the Apply
	/// contract that turns the entry into a RegisterPayment command.
	/// </summary>
	private abstract class BasePaymentForm : Form
	{
		protected readonly IPaymentSettingsProvider PaymentSettingsProvider;
		protected readonly PaymentFee? Fee;

		protected abstract InternationalString Title { get; }
		private readonly PriceEditField Amount;

		public abstract ICommand Apply(AggregateID<Order> orderID, decimal tip, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister.CashRegister> cashRegisterID);

		/// <summary>
		/// By default the fee is computed from the entered amount. Cash overrides this.
		/// </summary>
		protected virtual decimal FeeAmount => Fee?.GetFeeAmount(Amount.Value) ?? 0;

		public decimal RegularPaymentAmount => Amount.Value;
		public decimal AdditionalPaymentAmount => FeeAmount;
		public virtual decimal TotalPaymentAmount => RegularPaymentAmount + AdditionalPaymentAmount;

		public BasePaymentForm(IPaymentSettingsProvider paymentSettingsProvider, PaymentFee? fee, decimal defaultAmount = 0) : base(false)
		{
			PaymentSettingsProvider = paymentSettingsProvider;
			Fee = fee;
			Amount = new PriceEditField(() => 0, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
			// Rounds the starting amount to money precision. Example: a remaining amount of 12.345
			// becomes whatever MoneyRounding yields for it.
			Amount.Value = PriceInfo.MoneyRounding(defaultAmount);
		}

		public VNode Render(Func<decimal, string> toCurrencyString)
		{
			return DOM.Row(
				Style.PaymentFormStyles.PaymentFormRow,
				Amount.Render(Title, BasicStyles.W7C, "N2"),
				FeeAmount == 0 ? null : DOM.Text($"{ALBELOR.ContextComponents.Shop.BC.Tr.Fee}: {toCurrencyString(FeeAmount)}", Style.PaymentFormStyles.PaymentFormPrice)
			);
		}

		protected PriceInfo? GetTipInfo(decimal tip) => GetPriceInfo(tip, PaymentSettingsProvider.TipTax);
		protected PriceInfo? GetPaymentFeeInfo() => GetPriceInfo(FeeAmount, PaymentSettingsProvider.PaymentFeeTax);
		/// <summary>
		/// Non-positive amounts give null, so a zero tip or fee carries no price info. Otherwise
		/// the gross amount is split with the given tax via PriceInfo.FromGross.
		/// </summary>
		private PriceInfo? GetPriceInfo(decimal gross, decimal tax)
		{
			if (gross <= 0)
				return null;
			return PriceInfo.FromGross(gross, tax);
		}
	}

	private class ManualPaymentForm : BasePaymentForm
	{
		public ManualPaymentHandlingType Type { get; }

		public ManualPaymentForm(IPaymentSettingsProvider paymentSettingsProvider, ManualPaymentHandlingType type, PaymentFee? fee, decimal defaultAmount = 0) : base(paymentSettingsProvider, fee, defaultAmount)
		{
			Type = type;
		}

		protected override InternationalString Title => PaymentHandlingTypeTranslations.T(Type);

		internal static bool CanAdd(IEnumerable<BasePaymentForm> payments, ManualPaymentHandlingType type)
		{
			return true;
		}

		public override ICommand Apply(AggregateID<Order> orderID, decimal tip, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister.CashRegister> cashRegisterID)
		{
			return new RegisterPayment(AggregateID<Payment>.Create(), new ManualPaymentInfo(orderID, TotalPaymentAmount, Type, default, 0, GetTipInfo(tip), GetPaymentFeeInfo(), orderItemIDs, cashRegisterID));
		}
	}

	/// <summary>
	/// Cash entry. The entered amount is what the customer hands over; the booked amount and the
	/// change are derived from the parent's totals.
	/// </summary>
	private class CashPaymentForm : BasePaymentForm
	{
		private readonly PaymentForm MainForm;

		/// <summary>
		/// The share cash must cover. Example: total without cash fee 50 and card 30 give 20.
		/// </summary>
		private decimal ActualPaymentAmount => MainForm.TotalPayableAmountWithoutCashFee - MainForm.TotalPaymentWithoutCash;
		/// <summary>
		/// Never negative. Example: handed over 40, share 20, fee 0 gives change 20.
		/// </summary>
		public decimal Change => Math.Max(0, RegularPaymentAmount - ActualPaymentAmount - FeeAmount);

		/// <summary>
		/// Books at most the share plus its fee, which is why cash overpayment does not make the
		/// parent's remaining amount negative. Example: min(40, 20) = 20.
		/// </summary>
		public override decimal TotalPaymentAmount => Math.Min(RegularPaymentAmount, ActualPaymentAmount + FeeAmount);
		/// <summary>
		/// The fee follows the cash share rather than the handed-over amount, so extra cash does
		/// not raise it.
		/// </summary>
		protected override decimal FeeAmount => Fee?.GetFeeAmount(ActualPaymentAmount) ?? 0;

		public CashPaymentForm(IPaymentSettingsProvider paymentSettingsProvider, PaymentFee? fee, PaymentForm mainForm) : base(paymentSettingsProvider, fee)
		{
			MainForm = mainForm;
		}

		protected override InternationalString Title => ALBELOR.ContextComponents.Shop.BC.Tr.Cash;

		public override ICommand Apply(AggregateID<Order> orderID, decimal tip, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister.CashRegister> cashRegisterID)
		{
			// Passes the clamped booked amount, the handed-over amount and the change separately.
			return new RegisterPayment(AggregateID<Payment>.Create(), new CashPaymentInfo(orderID, TotalPaymentAmount, RegularPaymentAmount, Change, 0, GetTipInfo(tip), GetPaymentFeeInfo(), orderItemIDs, cashRegisterID));
		}

		internal static bool CanAdd(IEnumerable<BasePaymentForm> payments)
		{
			return !payments.Any(IsCashPayment);
		}
	}

	/// <summary>
	/// Pays from a customer account. Its own checker rejects amounts above the current balance.
	/// </summary>
	private class AccountBalancePaymentForm : BasePaymentForm
	{
		private readonly AggregateID<Account> AccountID;
		private readonly FormStateChecker AccountBalanceChecker;

		private decimal AccountBalance => GetAccountBalance(AccountID);
		/// <summary>
		/// Reads the balance from the account projection on each call, so checks see the latest
		/// value. An unknown account counts as 0.
		/// </summary>
		private static decimal GetAccountBalance(AggregateID<Account> accountID) => Projection<AccountProjection>.Instance[accountID]?.Balance ?? 0;

		/// <summary>
		/// Caps the starting amount at the balance. Example: open 80 and balance 50 start at 50.
		/// </summary>
		public AccountBalancePaymentForm(IPaymentSettingsProvider paymentSettingsProvider, AggregateID<Account> accountID, PaymentFee? fee, decimal defaultAmount = 0) : base(paymentSettingsProvider, fee, Math.Min(GetAccountBalance(accountID), defaultAmount))
		{
			AccountID = accountID;
			AccountBalanceChecker = new FormStateChecker(CheckAccountBalance);
		}

		private ErroneousState CheckAccountBalance()
		{
			// Passes when the balance covers the booked total, fee included.
			if (AccountBalance >= TotalPaymentAmount)
				return ErroneousState.False;
			return new ErroneousState(true, Tr.NotEnoughMoneyOnAccount);
		}

		protected override InternationalString Title => ALBELOR.ContextComponents.Shop.BC.Tr.AccountBalance;

		public override ICommand Apply(AggregateID<Order> orderID, decimal tip, AggregateID<OrderItem>[] orderItemIDs, AggregateID<CashRegister.CashRegister> cashRegisterID)
		{
			return new RegisterPayment(AggregateID<Payment>.Create(),  new AccountBalancePaymentInfo(orderID, TotalPaymentAmount, AccountID, 0, GetTipInfo(tip), GetPaymentFeeInfo(), orderItemIDs, cashRegisterID));
		}

		/// <summary>
		/// Allows one account-balance payment, matching the parent's limit check.
		/// </summary>
		internal static bool CanAdd(IEnumerable<BasePaymentForm> payments)
		{
			return !payments.Any(IsAccountBalancePayment);
		}
	}
}
