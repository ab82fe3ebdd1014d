/*
 * Serializable tray assembly cost that the TrayAssemblyCosts helper sends and receives. It holds
 * the supplier, product, customer, carriage type and tool family as nested models, along with
 * decimal assembly and transport amounts, effective and expiration dates, and a deleted flag.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class TrayAssemblyCostObjectModel : IObjectModel
    {
        public TrayAssemblyCostObjectModel() { }

        [DefaultValue(0)]
        public string _id { get; set; }
        public SupplierObjectModel supplier { get; set; }
        public ProductObjectModel product { get; set; }
        public decimal assemblyCost { get; set; }
        public decimal transportCost { get; set; }
        public DateTime effectiveDate { get; set; }
        public DateTime expirationDate { get; set; }
        public bool isDeleted { get; set; }
        public CustomerObjectModel customer { get; set; }
        public CarriageTypeObjectModel carriageType { get; set; }
        public ToolFamilyObjectModel toolFamily { get; set; }
    }
}
