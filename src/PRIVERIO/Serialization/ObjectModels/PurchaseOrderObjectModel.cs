/*
 * Holds a purchase order header, that is a supplier, a document number and a date, with both an
 * int dynaassemblyid and a string _id.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PurchaseOrderObjectModel : IObjectModel
    {
        #region Constructors

        public PurchaseOrderObjectModel()
        {
        }
        #endregion

        #region Properties
        [DefaultValue(0)]
        public int dynaassemblyid { get; set; }
        [DefaultValue(0)]
        public string _id { get; set; }
        /// <summary>
        /// These three use PascalCase names while the other models use camelCase, so any name-based
        /// mapping sees them exactly as written.
        /// </summary>
        public SupplierObjectModel Supplier { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime DocumentDate { get; set; }
        #endregion
    }
}
