/*
 * Represents a production order row: product, job and row numbers, quantity, production date,
 * customer reference, quality data, sheet size, third-party customer text and a list of routing
 * steps. The constructor creates the routing list, and order points back to the header whose
 * productionOrderRows may hold this row, which forms a cycle when both are set.
 */
using ERP.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductionOrderRowObjectModel : IObjectModel
    {
        #region Constructors

        public ProductionOrderRowObjectModel()
        {
            routings = new List<ProductionOrderRowRoutingObjectModel>();
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public ProductObjectModel product { get; set; }
        public int jobNumber { get; set; }
        public int rowNumber { get; set; }
        public decimal quantity { get; set; }
        public DateTime productionDate { get; set; }
        public string customerReference { get; set; }
        public int? customerReferenceRow { get; set; }
        public DateTime? customerReferenceDate { get; set; }
        public bool isClosed { get; set; }
        public CertificationObjectModel certification { get; set; }
        public DeclarationObjectModel declaration { get; set; }
        public QualityObjectModel quality { get; set; }
        /// <summary>
        /// Integers, so an unset sheet size reads as 0 by 0.
        /// </summary>
        public int sheetWidth { get; set; }
        public int sheetLength { get; set; }
        public List<ProductionOrderRowRoutingObjectModel> routings { get; set; }
        public bool shouldSync { get; set; }
        public string thirdPartyCustomerName { get; set; }
        public string thirdPartyCustomerAddress { get; set; }
        public string thirdPartyCustomerLocation { get; set; }
        /// <summary>
        /// Picks a mode through a ComboBoxItemObjectModel; this class does not apply it to
        /// routings.
        /// </summary>
        public ComboBoxItemObjectModel productionOrderRowRoutingsMode { get; set; }
        public OrderObjectModel order { get; set; }
        #endregion
    }
}
