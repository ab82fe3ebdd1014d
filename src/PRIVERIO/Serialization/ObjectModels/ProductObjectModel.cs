/*
 * Describes a product with codes, three description lines, main and alternative measure units,
 * optional weight, dimensions and grammage, and references to its status, vat, quality, conai,
 * group and category models. It has no behaviour, and each reference starts null.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductObjectModel : IObjectModel
    {
        #region Constructors

        public ProductObjectModel()
        {
        }

        #endregion

        #region Properties

        [DefaultValue(0)]
        public int dynaassemblyid { get; set; }
        [DefaultValue(0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
        public string description1 { get; set; }
        public string description2 { get; set; }
        public string description3 { get; set; }
        public MeasureUnitObjectModel mainMeasureUnit { get; set; }
        public MeasureUnitObjectModel alternativeMeasureUnit { get; set; }

        /// <summary>
        /// Nullable numbers, so unknown values stay null, whereas ProductTransactionRowObjectModel
        /// holds dimension1 to dimension3 as non-nullable decimals.
        /// </summary>
        public decimal? conaiWeight { get; set; }
        public decimal? dimension1 { get; set; }
        public decimal? dimension2 { get; set; }
        public decimal? dimension3 { get; set; }
        public int? grammage { get; set; }

        public ProductStatusObjectModel status { get; set; }
        public VatObjectModel vat { get; set; }
        public QualityObjectModel quality { get; set; }
        public ConaiObjectModel conai { get; set; }
        public ProductGroupObjectModel productGroup { get; set; }
        public ProductCategoryObjectModel productCategory { get; set; }
        #endregion
    }
}
