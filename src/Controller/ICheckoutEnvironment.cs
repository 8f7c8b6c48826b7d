/*
 * Gives checkout code what it needs from its host: the cash register and account in use, the
 * amount to pay, a way to reset the payment form, and currency formatting.
 */
using ALBELOR.ContextComponents.Shop.BC.Account;
using ALBELOR.ContextComponents.Shop.BC.CashRegister;
using ALBELOR.ContextComponents.Shop.BC.Invoice;
using ALBELOR.ES;
using ALBELOR.UI.React;

namespace ALBELOR.ContextComponents.Shop.UI.Controller;

public interface ICheckoutEnvironment
{
    AggregateID<CashRegister> CashRegisterID { get; }
    AggregateID<Account> AccountID { get; }
    PriceInfo PayableAmount { get; }

    void ResetPaymentForm();
    string ToCurrencyString(decimal value);
}
