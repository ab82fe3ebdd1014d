/*
 * Represents one row of a product transaction: links to a production order row and a purchase
 * order row, the product with its descriptions and dimensions, main, alternative and invoice
 * quantities with their units, tax, delivery, certification, and per-unit cost and value amounts.
 */
using System;
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductTransactionRowObjectModel : IObjectModel
    {
        #region Constructors

        public ProductTransactionRowObjectModel()
        {
        }
        #endregion

        #region Properties
        [DefaultValue(0)]
        public string _id { get; set; }
        public int rowNumber { get; set; }
        /// <summary>
        /// Both order-row links can be set or null; the class does not require exactly one of them.
        /// </summary>
        public ProductionOrderRowObjectModel productionOrderRow { get; set; }
        public PurchaseOrderRowObjectModel purchaseOrderRow { get; set; }
        public bool isClosed { get; set; }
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
        /// Nullable, unlike mainQuantity and alternativeQuantity, so an invoice quantity can be
        /// left unset.
        /// </summary>
        public decimal? invoiceQuantity { get; set; }
        public MeasureUnitObjectModel invoiceMeasureUnit { get; set; }
        public int udcNumber { get; set; }
        public decimal? discount1 { get; set; }
        public decimal? discount2 { get; set; }

        public int? grammage { get; set; }

        public ProductCategoryObjectModel productCategory { get; set; }
        public VatObjectModel vat { get; set; }
        public DeliveryObjectModel delivery { get; set; }
        public ConaiObjectModel conai { get; set; }
        public decimal? conaiWeight { get; set; }
        public CertificationObjectModel certification { get; set; }

        public bool isPalletMovement { get; set; }

        /// <summary>
        /// Nullable per-unit amounts, so an unknown cost or value stays null rather than reading as
        /// 0.
        /// </summary>
        public decimal? costPerUnit { get; set; }
        public decimal? expensePerUnit { get; set; }
        public decimal? preExpensePerUnit { get; set; }
        public decimal? valuePerUnit { get; set; }
        public decimal? invoiceValuePerUnit { get; set; }

        public bool isAssembled { get; set; }
        public DateTime? conaiPriceDate { get; set; }
        public DateTime? expirationDate { get; set; }

        /// <summary>
        /// Points back to the owning header; when it is set to a transaction whose
        /// productTransactionRows holds this row, the graph is cyclic, and a serializer walking it
        /// needs reference or loop handling.
        /// </summary>
        public ProductTransactionObjectModel productTransaction { get; set; }
        #endregion

    }
}
