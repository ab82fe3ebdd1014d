/*
 * Flattens one order row: its bom and customer, reference and confirmation data, ordered,
 * produced, stock and shipped quantities, and the related deliveries, routing statuses, trips and
 * transaction rows. Unlike OrderObjectModel, its constructor creates no lists, so every collection
 * starts null.
 */
using ERP.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class OrderRowObjectModel : IObjectModel
    {
        #region Constructors

        public OrderRowObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public BomObjectModel bom { get; set; }
        public CustomerObjectModel customer { get; set; }
        public string documentNumber { get; set; }
        public DateTime documentDate { get; set; }
        public string customerReference { get; set; }
        public int? customerReferenceRow { get; set; }
        public DateTime? customerReferenceDate { get; set; }
        public string confirmationNumber { get; set; }
        public DateTime? confirmationDate { get; set; }
        /// <summary>
        /// The four quantities are plain decimals, so a missing value reads as 0 and cannot be told
        /// apart from a real zero.
        /// </summary>
        public decimal orderedQuantity { get; set; }
        public decimal producedQuantity { get; set; }
        public decimal stockQuantity { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// A nullable bool has three states: true, false, or null when no value was supplied;
        /// hasStatus and salesOrderRowIsClosed work the same way.
        /// </summary>
        public bool? productionOrderRowIsClosed { get; set; }
        /// <summary>
        /// Only the unit code string is carried here, not a MeasureUnitObjectModel as on the
        /// product transaction rows.
        /// </summary>
        public string measureUnitCode { get; set; }
        public decimal shippedQuantity { get; set; }
        public List<DeliveryObjectModel> deliveries { get; set; }
        public List<ProductionOrderRowRoutingStatusObjectModel> productionOrderRowRoutingStatuses { get; set; }
        public List<TripObjectModel> trips { get; set; }
        public List<PlainProductTransactionRowObjectModel> productTransactionRows { get; set; }
        public DateTime? productionDate { get; set; }
        /// <summary>
        /// A single transaction row held apart from productTransactionRows; nothing in this class
        /// keeps it in step with that list.
        /// </summary>
        public PlainProductTransactionRowObjectModel firstProductionLoad { get; set; }
        public bool isDeleted { get; set; }
        public int udcNumber { get; set; }
        public CurrencyObjectModel currency { get; set; }
        public bool? hasStatus { get; set; }
        public bool? salesOrderRowIsClosed { get; set; }
        public DateTime? transportDateTime { get; set; }
        public DateTime? lastPlannedDateTime { get; set; }
        public DateTime? shippingDate { get; set; }
        #endregion
    }
}
