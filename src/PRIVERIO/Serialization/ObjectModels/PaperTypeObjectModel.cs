/*
 * Describes a paper type by codes, description, grammage, actualGrammage, sct and a color picked
 * from a ComboBoxItemObjectModel; QualityObjectModel uses it for each liner and flute layer.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class PaperTypeObjectModel : IObjectModel
    {
        #region Constructors

        public PaperTypeObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string description { get; set; }
        public int grammage { get; set; }
        /// <summary>
        /// Held apart from grammage; nothing in this class relates the two values.
        /// </summary>
        public int actualGrammage { get; set; }
        public decimal sct { get; set; }
        public ComboBoxItemObjectModel color { get; set; }
        #endregion
    }
}
