/*
 * Describes a product group by code, externalCode and description; routing steps refer to it for
 * their input and output groups.
 */
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductGroupObjectModel : IObjectModel
    {
        #region Constructors

        public ProductGroupObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string description { get; set; }

        #endregion
    }
}
