/*
 * Carries a flat purchase request: supplier, customer, job and machine names, information strings
 * for the granting, applicant and in-charge users, the product code and description, and
 * quantities, prices and amount as plain values.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PurchaseRequestObjectModel : IObjectModel
    {
        #region Constructors

        public PurchaseRequestObjectModel()
        {
            
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string supplierName { get; set; }
        public string customerName { get; set; }
        public string orderJobName { get; set; }
        public string machineName { get; set; }
        public string grantingUserInformations { get; set; }
        public string applicantUserInformations { get; set; }
        public string inChargeUserInformations { get; set; }
        public string productCode { get; set; }
        public string productDescription { get; set; }
        public decimal? valuePerUnit { get; set; }
        public decimal? invoiceValuePerUnit { get; set; }
        /// <summary>
        /// mainQuantity is a plain decimal that defaults to 0, while invoiceQuantity, both per-unit
        /// values and amount are nullable and can be absent.
        /// </summary>
        public decimal mainQuantity { get; set; }
        public decimal? invoiceQuantity { get; set; }
        public decimal? amount { get; set; }
        public string measureUnitCode { get; set; }
        #endregion        
    }
}
