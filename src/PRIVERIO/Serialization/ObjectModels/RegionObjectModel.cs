/*
 * Describes a region by code and name, with an optional deliveryDelay and its country.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class RegionObjectModel : IObjectModel
    {
        #region Constructors

        public RegionObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public decimal? deliveryDelay { get; set; }
        /// <summary>
        /// Declared virtual, unlike the other properties, so a derived class can override it.
        /// </summary>
        public virtual CountryObjectModel country { get; set; }
        #endregion
    }
}
