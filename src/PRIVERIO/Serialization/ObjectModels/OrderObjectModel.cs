/*
 * Represents an order header with its customer, invoice customer, reference data and type, and
 * owns two child lists of production and sales order rows. The constructor creates both lists so
 * rows can be added right after construction, and those rows can point back through their own
 * order property.
 */
using ERP.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class OrderObjectModel : IObjectModel
    {
        #region Constructors

        public OrderObjectModel()
        {
            // Starting both lists empty spares callers that append rows a null check, but a setter
            // or deserializer can still replace either list with null.
            productionOrderRows = new List<ProductionOrderRowObjectModel>();
            salesOrderRows = new List<SalesOrderRowObjectModel>();
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public bool isLocked { get; set; }
        public CustomerObjectModel customer { get; set; }
        public CustomerObjectModel invoiceCustomer { get; set; }
        public string documentNumber { get; set; }
        public DateTime date { get; set; }
        public string customerReference { get; set; }
        public int? customerReferenceRow { get; set; }
        public DateTime? customerReferenceDate { get; set; }
        public ComboBoxItemObjectModel type { get; set; }
        public List<ProductionOrderRowObjectModel> productionOrderRows { get; set; }
        public List<SalesOrderRowObjectModel> salesOrderRows { get; set; }

        #endregion
    }
}
