/*
 * Data shapes for exchange rates, invoices and payment receipts; none of the nine classes declares
 * a member.
 */
namespace EvvaTix.SaaS.Shared.DTOs.Finance;

public class ExchangeRateListDto { }
public class ExchangeRateCreateDto { }
public class ExchangeRateUpdateDto { }
public class InvoiceDocumentModel { }
public class InvoiceListDto { }
public class InvoiceDto { }
public class PaymentReceiptDocumentListDto { }
public class PaymentReceiptListDto { }
public class PaymentReceiptDto { }
