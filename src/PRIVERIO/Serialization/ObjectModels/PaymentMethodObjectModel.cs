/*
 * Describes a payment method by code, externalCode and description, with two discount values.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PaymentMethodObjectModel : IObjectModel
    {
        #region Constructors

        public PaymentMethodObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public string externalCode { get; set; }
        /// <summary>
        /// Plain decimals, so a method without discounts carries 0 in both.
        /// </summary>
        public decimal discount1 { get; set; }
        public decimal discount2 { get; set; }
        #endregion        
    }
}
