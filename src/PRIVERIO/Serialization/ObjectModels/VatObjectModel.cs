/*
 * Serializable VAT rate record with an identifier, code, external code, description, decimal
 * percentage and default flag.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class VatObjectModel : IObjectModel
    {
        public VatObjectModel() {}
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string description { get; set; }
        /// <summary>
        /// As a decimal, a value such as 22.5 keeps its exact digits.
        /// </summary>
        public decimal percentage { get; set; }
        public bool isDefault { get; set; }
    }
}
