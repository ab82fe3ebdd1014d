/*
 * Represents a purchase order row: its header, a link to a production order row, the product with
 * descriptions and dimensions, and main, alternative and invoice quantities, each paired with a
 * MeasureUnitObjectModel.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PurchaseOrderRowObjectModel : IObjectModel
    {
        #region Constructors

        public PurchaseOrderRowObjectModel()
        {
        }
        #endregion

        #region Properties
        [DefaultValue(0)]
        public string _id { get; set; }
        public PurchaseOrderObjectModel purchaseOrder { get; set; }
        public ProductionOrderRowObjectModel productionOrderRow { get; set; }
        public ProductObjectModel product { get; set; }
        public string description1 { get; set; }
        public string description2 { get; set; }
        public string description3 { get; set; }
        public decimal dimension1 { get; set; }
        public decimal dimension2 { get; set; }
        public decimal dimension3 { get; set; }

        public decimal mainQuantity { get; set; }
        public MeasureUnitObjectModel mainMeasureUnit { get; set; }
        public decimal alternativeQuantity { get; set; }
        public MeasureUnitObjectModel alternativeMeasureUnit { get; set; }
        /// <summary>
        /// Non-nullable here, so an unset invoice quantity reads as 0, whereas
        /// ProductTransactionRowObjectModel keeps it nullable.
        /// </summary>
        public decimal invoiceQuantity { get; set; }
        public MeasureUnitObjectModel invoiceMeasureUnit { get; set; }
        #endregion
    }
}
