/*
 * Describes one scheduled delivery: a whole-number shipped quantity and date, the sales and
 * production order rows it belongs to, its destination, delivery mode, optional price and customer
 * reference data.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class DeliveryObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        /// <summary>
        /// An int here, while ArrivalObjectModel keeps its shipping quantity as a decimal.
        /// </summary>
        public int shippingQuantity { get; set; }
        public DateTime shippingDate { get; set; }
        public string orderRowFullName { get; set; }
        public SalesOrderRowObjectModel salesOrderRow { get; set; }
        public ProductionOrderRowObjectModel productionOrderRow { get; set; }
        public DestinationObjectModel destination { get; set; }
        public DeliveryModeObjectModel deliveryMode { get; set; }
        public string customerReference { get; set; }
        public decimal? price { get; set; }
        public int? customerReferenceRow { get; set; }
        public DateTime? customerReferenceDate { get; set; }
    }
}
