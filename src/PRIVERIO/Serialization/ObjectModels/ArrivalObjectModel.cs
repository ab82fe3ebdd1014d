/*
 * Carries one arrival for serialization: a shipped decimal quantity and date linked to a purchase
 * order row, with a string _id.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ArrivalObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public decimal ShippingQuantity { get; set; }
        public DateTime ShippingDate { get; set; }
        public PurchaseOrderRowObjectModel PurchaseOrderRow { get; set; }
    }
}
