/*
 * A command that records a payment under its ID, with its method-specific details.
 */
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Payment.Command;

public record RegisterPayment(AggregateID<Payment> PaymentID, PaymentInfo PaymentInfo) : ICommand;
