/*
 * Holds a flute code with its takeUpFactor, as a property-only IObjectModel that
 * QualityObjectModel.flute refers to.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class FluteDefinitionObjectModel : IObjectModel
    {
        #region Constructors

        public FluteDefinitionObjectModel()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Unlike _id, this key is an int, so the DefaultValue of 0 matches its type and an unset
        /// value is also 0.
        /// </summary>
        [DefaultValue(0)]
        public int dynaassemblyid { get; set; }
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public decimal takeUpFactor { get; set; }
        #endregion
    }
}
