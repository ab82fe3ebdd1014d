/*
 * Carries a flat invoice-side view of a product transaction: document and invoice numbers and
 * dates, net amount, and the customer code and name as plain values rather than nested models.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class InvoiceProductTransactionObjectModel : IObjectModel
    {
        #region Constructors

        public InvoiceProductTransactionObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string documentNumber { get; set; }
        public DateTime documentDate { get; set; }
        public string invoiceNumber { get; set; }
        /// <summary>
        /// Nullable, so it can be absent, while documentDate is a plain DateTime that reads as
        /// DateTime.MinValue when unset.
        /// </summary>
        public DateTime? invoiceDate { get; set; }
        public decimal netAmount { get; set; }
        public string customerCode { get; set; }
        public string customerName { get; set; }
    }
    #endregion    
}
