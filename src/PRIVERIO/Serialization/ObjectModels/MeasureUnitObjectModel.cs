/*
 * Describes a measure unit by code, description and externalCode, plus an int type and a flag for
 * sheet catalog availability.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class MeasureUnitObjectModel : IObjectModel
    {
        #region Constructors

        public MeasureUnitObjectModel()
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
        /// A plain int with no enum or range check in this class, so any integer is accepted.
        /// </summary>
        public int type { get; set; }
        public bool isAvailableOnSheetsCatalog { get; set; }

        #endregion
    }
}
