/*
 * Describes a quality by code and description, its flute definition and up to seven paper layers:
 * an outer liner followed by up to three flute and inner liner pairs.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class QualityObjectModel : IObjectModel
    {
        #region Constructors

        public QualityObjectModel()
        {
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public FluteDefinitionObjectModel flute { get; set; }
        public PaperTypeObjectModel outerliner { get; set; }
        /// <summary>
        /// Layers that are not used can stay null; the class does not require flute2 or flute3 to
        /// be set only when the earlier layers are.
        /// </summary>
        public PaperTypeObjectModel flute1 { get; set; }
        public PaperTypeObjectModel innerliner1 { get; set; }
        public PaperTypeObjectModel flute2 { get; set; }
        public PaperTypeObjectModel innerliner2 { get; set; }
        public PaperTypeObjectModel flute3 { get; set; }
        public PaperTypeObjectModel innerliner3 { get; set; }
        #endregion


    }
}
