using ALBELOR.ES;
using ALBELOR.MQ;

namespace ALBELOR.ContextComponents.Shop.BC.Order.Command;

/// <summary>Records an order; VoucherCodeLength and VoucherCodeProvider serve voucher items.</summary>
public record SubmitOrder(AggregateID<Order> ID, OrderInfo OrderInfo, OrderItem[] OrderItems, int VoucherCodeLength = 10, VoucherCodeProvider? VoucherCodeProvider = null) : ICommand;
