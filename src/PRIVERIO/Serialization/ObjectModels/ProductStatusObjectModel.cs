/*
 * Describes a product status by code and description, with an isDefault flag and both an int
 * dynaassemblyid and a string _id.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductStatusObjectModel : IObjectModel
    {
        #region Constructors

        public ProductStatusObjectModel()
        {
        }
        #endregion

        #region Properties
        [DefaultValue(0)]
        public int dynaassemblyid { get; set; }
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Nothing in this class ensures that only one status has isDefault set.
        /// </summary>
        public bool isDefault { get; set; }
        #endregion
    }
}
