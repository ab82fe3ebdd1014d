/*
 * Payload and reply for a dispatch order: a header with customer, dates, warehouse and currencies,
 * plus product lines. The reply returns only a guid.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.DispatchOrder
{
    public class Body
    {
        public string? guid { get; set; }
        public string? jalvovikId { get; set; }
        public string? customerGuid { get; set; }
        public string? requestDate { get; set; }
        public string? deliveryDate { get; set; }
        public string? warehouseCode { get; set; }
        /// <summary>
        /// Company currency and exchange rate have defaults, "BOB" and the text "0", so they
        /// serialize even when unset. transactionCurrency and businessUnit have none.
        /// </summary>
        public string companyCurrency { get; set; } = "BOB";
        public string businessUnit { get; set; }
        public string? jalvovikRemissionNote { get; set; }
        public string? jalvovikSalesType { get; set; }
        public string transactionCurrency { get; set; }
        public string exchangeRate { get; set; } = "0";
        /// <summary>
        /// Unlike the egress bodies, this list is not created by a constructor and stays null until
        /// assigned.
        /// </summary>
        public List<DispatchOrderLine> lines { get; set; }
    }

    public class DispatchOrderLine
    {
        public string? productGuid { get; set; }
        public string? unitOfMeasureGuid { get; set; }
        /// <summary>
        /// Each line carries its price in both the transaction currency and the company currency.
        /// </summary>
        public decimal priceTransactionCurrency { get; set; }
        public decimal priceCompanyCurrency { get; set; }
        public decimal quantity { get; set; }
        public string? jalvovikSaleOrder { get; set; }
        public string? jalvovikPurchaseOrder { get; set; }
        public string? lotName { get; set; }
    }

    public class Response
    {
        public string? guid { get; set; }
    }
}
