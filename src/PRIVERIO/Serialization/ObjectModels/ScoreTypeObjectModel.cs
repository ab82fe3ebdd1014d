/*
 * Describes a score type by code and description with an isDefault flag, as a property-only
 * IObjectModel.
 */
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ScoreTypeObjectModel : IObjectModel
    {
        #region Constructors

        public ScoreTypeObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public bool isDefault { get; set; }

        #endregion
    }
}
