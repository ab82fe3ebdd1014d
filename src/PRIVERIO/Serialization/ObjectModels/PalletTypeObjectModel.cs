/*
 * Describes a pallet type by code, three description lines, integer width and length, and an
 * optional palletWeight.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PalletTypeObjectModel : IObjectModel
    {
        #region Constructors

        public PalletTypeObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description1 { get; set; }
        public string description2 { get; set; }
        public string description3 { get; set; }
        public int width { get; set; }
        public int length { get; set; }
        /// <summary>
        /// Nullable, so an unknown weight stays null rather than 0, whereas width and length
        /// default to 0.
        /// </summary>
        public decimal? palletWeight { get; set; }
        #endregion
    }
}
