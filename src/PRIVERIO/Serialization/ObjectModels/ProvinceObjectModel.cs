/*
 * Describes a province by code and name, with an optional deliveryDelay and its RegionObjectModel,
 * which carries its own delay and a country.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProvinceObjectModel : IObjectModel
    {
        #region Constructors

        public ProvinceObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public decimal? deliveryDelay { get; set; }
        public RegionObjectModel region { get; set; }
        #endregion
    }
}
