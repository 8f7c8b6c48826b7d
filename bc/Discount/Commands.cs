/*
 * Commands that open, change and close a discount; DiscountHandling applies them to the
 * DiscountProjection.
 */
using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Discount.Command;

public record OpenDiscount(AggregateID<Discount> DiscountID, DiscountInfo Info) : ICommand;

public record ChangeDiscount(AggregateID<Discount> DiscountID, DiscountInfo Info) : ICommand;

public record CloseDiscount(AggregateID<Discount> DiscountID) : ICommand;
