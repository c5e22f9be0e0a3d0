/*
 * Credit card, payment message and callback data shapes without members.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Payments;

public class CreateCreditCardDto { }
public class CreditCardDto { }
public class CreatePaymentMessageDto { }
public class PayTRCallbackDto { }
