/*
 * Edits one payment fee: a flat amount, a percentage, and the amount range (StartsAt to EndsAt)
 * the fee covers. Each EditField takes its starting text from the wrapped PaymentFee entry.
 * GetInfo builds a fresh PaymentFee from the current field values. Render calls GetInfo through
 * TestFee on every render, so the preview shows unsaved edits. The percentage is typed as whole
 * percent and stored as a fraction.
 */
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ContextComponents.Shop.BC.Payment;
using ALBELOR.ContextComponents.Shop.UI.Style;
using ALBELOR.UI.React;
using ALBELOR.MUI;
using ALBELOR.MUI.Form;
using static ALBELOR.MUI.DOM;
using static ALBELOR.ContextComponents.Shop.BC.Tr;
using static ALBELOR.MUI.T;
namespace ALBELOR.ContextComponents.Shop.UI.ConfigForms;

public class PaymentFeeConfigForm : Form<PaymentFee>
{
    private readonly IPaymentType FeeType;
    private readonly EditField<decimal> FlatFee;
    private readonly EditField<decimal> PercentFee;
    private readonly EditField<decimal> StartsAt;
    private readonly EditField<decimal> EndsAt;
    /// <summary>
    /// Rebuilt on each read from the live field values, so the preview changes as soon as a field
    /// is edited.
    /// </summary>
    private decimal TestFee => GetInfo().GetFeeAmount(TestAmount.Value);

    /// <summary>
    /// Starts a new fee for the given payment type with every amount and the percentage set to
    /// zero.
    /// </summary>
    public PaymentFeeConfigForm(IPaymentType feeType) : this(new PaymentFee(feeType, decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero))
    {
    }
    /// <summary>
    /// Only used for the preview. It starts at zero, has no validation and never goes into the
    /// PaymentFee that GetInfo returns.
    /// </summary>
    private readonly EditField<decimal> TestAmount =
        new EditField<decimal>(() => decimal.Zero, decimal.Parse, null);


    public PaymentFeeConfigForm(PaymentFee info) : base(info, false)
    {
        FeeType = info.PaymentType;
        FlatFee = new EditField<decimal>(() => Entry.Flat, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
        // Shows the stored fraction as a percent, for example 0.025 becomes 2.5. GetInfo divides
        // it back.
        PercentFee = new EditField<decimal>(() => Entry.Percent*100, decimal.Parse, ErroneousState.NoNegativeNumber);
        StartsAt = new EditField<decimal>(() => Entry.StartsAt, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
        EndsAt = new EditField<decimal>(() => Entry.EndsAt, PriceInfo.MoneyRoundingFromString, ErroneousState.NoNegativeNumber);
    }


    /// <summary>
    /// The heading picks its translation from the concrete payment type, and unknown types show
    /// MissingTranslation. removeFee runs when the remove button is pressed.
    /// </summary>
    public VNode Render(Action removeFee, Func<decimal, string> toCurrencyString)
    {
        return Div(
            BasicStyles.CardChild,
            H4(FeeType switch
            {
                CashPayment => Cash,
                ManualPaymentType t => PaymentHandlingTypeTranslations.T(t.Type),
                EnginePaymentType t => PaymentHandlingTypeTranslations.T(t.Type),
                _ => MissingTranslation
            }),
            Row(BasicStyles.AlignItemsBaseline,
                StartsAt.Render(Tr.FeeFrom, BasicStyles.W10C),
                EndsAt.Render(Tr.FeeTo, BasicStyles.W10C),
                FlatFee.Render(Tr.FlatFee, BasicStyles.W10C),
                PercentFee.Render(Tr.PercentFee, BasicStyles.W10C),
                Row(PaymentFeeStyles.TestFeeRow,
                    TestAmount.Render(Tr.TestAmount, BasicStyles.W10C),
                        Text($"{Fee}: {toCurrencyString(TestFee)}")),

                IconButton(IconButtonType.Remove, removeFee, PaymentFeeStyles.DeleteIconWrapper))
            );
    }

    public PaymentFee GetInfo()
    {
        // Reverses the display scaling of the percentage, so an entered 3 is stored as 0.03.
        return new PaymentFee(FeeType, FlatFee.Value, PercentFee.Value/100, StartsAt.Value, EndsAt.Value);
    }
}
