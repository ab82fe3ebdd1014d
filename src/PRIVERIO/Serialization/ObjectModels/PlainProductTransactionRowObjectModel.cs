/*
 * A flat product transaction row, as used inside OrderRowObjectModel: header data such as
 * customer, currency, document and destination sits beside the row's quantities, units, amounts
 * and invoice data on one object.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PlainProductTransactionRowObjectModel : IObjectModel
    {
        #region Constructors
        public PlainProductTransactionRowObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public CustomerObjectModel customer { get; set; }
        public CurrencyObjectModel currency { get; set; }
        public string documentNumber { get; set; }
        public DateTime documentDate { get; set; }        
        public DestinationObjectModel destination { get; set; }
        public string transactionTypeCode { get; set; }
        public string transactionTypeDescription { get; set; }
        /// <summary>
        /// Held alongside the destination object; this class does nothing to keep the two
        /// consistent.
        /// </summary>
        public string destinationCode { get; set; }
        public decimal mainQuantity { get; set; }
        /// <summary>
        /// Nullable, so a row with no invoice quantity differs from one with 0, while mainQuantity
        /// is non-nullable and defaults to 0.
        /// </summary>
        public decimal? invoiceQuantity { get; set; }
        /// <summary>
        /// Units are plain strings here, unlike the MeasureUnitObjectModel references on
        /// ProductTransactionRowObjectModel.
        /// </summary>
        public string mainMeasureUnit { get; set; }
        public string alternativeMeasureUnit { get; set; }
        public decimal? valuePerUnit { get; set; }
        public decimal? netAmount { get; set; }
        public string invoiceNumber { get; set; }
        public DateTime? invoiceDate { get; set; }
        public bool isClosed { get; set; }
        public decimal m2Unit { get; set; }
        public int udcNumber { get; set; }
        #endregion
    }
}
