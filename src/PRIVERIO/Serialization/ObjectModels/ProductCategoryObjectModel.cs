/*
 * Describes a product category by code, externalCode and description, with isThirdParty and
 * excludeFromInventory flags that default to false when not set.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductCategoryObjectModel : IObjectModel
    {
        #region Constructors

        public ProductCategoryObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string description { get; set; }
        public bool isThirdParty { get; set; }
        public bool excludeFromInventory { get; set; }
        #endregion
    }
}
