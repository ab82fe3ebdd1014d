/*
 * Shape of a reception list read from the service: a header with name, time, warehouse and ERP
 * state, plus received lines with their quantities and costs.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.PurchaseOrder
{
    public class ReceptionList
    {
        public string? name { get; set; }
        public string? receptionDatetime { get; set; }
        public string? receptionWarehouseCode { get; set; }
        public string? erpState { get; set; }
        /// <summary>
        /// Nullable, so a reception list may arrive without lines.
        /// </summary>
        public List<ReceptionListLine>? receptionListLines { get; set; }
    }

    public class ReceptionListLine
    {
        /// <summary>
        /// default! marks these strings as non-nullable without giving them a value.
        /// </summary>
        public string status { get; set; } = default!;
        public string sku { get; set; } = default!;
        public string unitMeasure { get; set; } = default!;
        public decimal requestedQuantity { get; set; }
        public decimal receivedQuantity { get; set; }
        /// <summary>
        /// Costs appear in both the purchase order currency and the company currency, each as a
        /// unit price, a unit cost and a ppp figure.
        /// </summary>
        public decimal purchasePriceUnit { get; set; }
        public decimal purchaseOrderCurrencyUnitCost { get; set; }
        public decimal purchaseOrderCurrencyPpp { get; set; }
        public string companyCurrency { get; set; } = default!;
        public decimal companyCurrencyPurchasePriceUnit { get; set; }
        public decimal companyCurrencyUnitCost { get; set; }
        public decimal companyCurrencyPpp { get; set; }
    }
}
