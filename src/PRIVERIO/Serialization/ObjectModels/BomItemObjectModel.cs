/*
 * Holds a flattened bill-of-materials record for serialization. Nested models such as customer,
 * product, qualities, cutter, stereo and destination sit beside plain string fields for their
 * codes and descriptions, together with sizes, areas, pallet counts and text forms of the
 * dimensions. The class has no logic, so the nested objects and the loose strings are set
 * independently and nothing here keeps them consistent. Value-type fields fall back to their
 * defaults when unset, while the nullable ones can record absence.
 */
using ERP.Domain.Interfaces;
using System;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;
using static CyroNor.PRIVERIO.Serialization.Parsers.BomItemSolmelioIOParser;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class BomItemObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        /// <summary>
        /// customerCode and customerName1 below are separate strings and are not read from this
        /// nested customer.
        /// </summary>
        public CustomerObjectModel customer { get; set; }
        public DateTime versionDate { get; set; }
        public string customerCode { get; set; }
        public string customerName1 { get; set; }
        public string bomCode { get; set; }
        public int bomNumericCode { get; set; }
        public string productDescription1 { get; set; }
        public string productDescription2 { get; set; }
        public string productDescription3 { get; set; }
        public string cutterDescription { get; set; }
        public string stereoDescription { get; set; }
        /// <summary>
        /// Sizes are plain ints, so an unset size is 0 rather than null; boxDimensions through
        /// toolDimensions hold their own text forms and are not computed from these.
        /// </summary>
        public int boxWidth { get; set; }
        public int boxLength { get; set; }
        public int boxHeight { get; set; }
        public int boxInternalWidth { get; set; }
        public int boxInternalLength { get; set; }
        public int boxInternalHeight { get; set; }
        public int sheetWidth { get; set; }
        public int sheetLength { get; set; }
        public int pieceWidth { get; set; }
        public int pieceLength { get; set; }
        public int toolWidth { get; set; }
        public int toolLength { get; set; }
        /// <summary>
        /// m2Unit, m2Sheet, grossM2Unit and m2Tool are non-nullable decimals, so each reads 0 when
        /// unset.
        /// </summary>
        public decimal m2Unit { get; set; }
        public decimal m2Sheet { get; set; }
        public string bomStatusCode { get; set; }
        public string bomStatusDescription { get; set; }
        /// <summary>
        /// Unlike the same names on BomObjectModel, conaiWeight and m2Conai are nullable here, so a
        /// record can leave them empty instead of 0.
        /// </summary>
        public decimal? conaiWeight { get; set; }
        public decimal? m2Conai { get; set; }
        public decimal? numberOut { get; set; }
        public string requestFluteDefinitionCode { get; set; }
        public string productionFluteDefinitionCode { get; set; }
        /// <summary>
        /// Each quality appears twice, as a nested QualityObjectModel and as separate code and
        /// description strings, and the two forms are set independently.
        /// </summary>
        public QualityObjectModel productionQuality { get; set; }
        public string productionQualityCode { get; set; }
        public string productionQualityDescription { get; set; }
        public QualityObjectModel requestQuality { get; set; }
        public string requestQualityCode { get; set; }
        public string requestQualityDescription { get; set; }
        /// <summary>
        /// versionDate above is non-nullable and reads DateTime.MinValue when unset, while
        /// lastOrderDate can be null.
        /// </summary>
        public DateTime? lastOrderDate { get; set; }
        public string stereoProductGroupCode { get; set; }
        public string stereoCode { get; set; }
        public string stereoLocationCode { get; set; }
        public string cutterProductGroupCode { get; set; }
        public string cutterCode { get; set; }
        public string cutterLocationCode { get; set; }
        public string palletTypeCode { get; set; }
        public string palletTypeDescription { get; set; }
        /// <summary>
        /// Pallet packing counts and overall sizes are nullable, matching the same-named fields on
        /// BomRoutingObjectModel.
        /// </summary>
        public int? quantityPerBundle { get; set; }
        public int? bundlesPerLayer { get; set; }
        public int? layersPerPallet { get; set; }
        public int? quantityPerPallet { get; set; }
        public int? palletOverallWidth { get; set; }
        public int? palletOverallLength { get; set; }
        public int? palletOverallHeight { get; set; }
        public string routingCycle { get; set; }
        public string convertingScores { get; set; }
        public string corrugatorScores { get; set; }
        public string boxDimensions { get; set; }
        public string boxInternalDimensions { get; set; }
        public string sheetDimensions { get; set; }
        public string pieceDimensions { get; set; }
        public string toolDimensions { get; set; }
        public string palletDimensions { get; set; }
        public bool isEstimateBom { get; set; }
        public ProductObjectModel product { get; set; }
        /// <summary>
        /// cutter and stereo pair a product with a quantity through BomRoutingMaterialObjectModel;
        /// cutterCode, stereoCode and their group and location codes above are separate strings.
        /// </summary>
        public BomRoutingMaterialObjectModel cutter { get; set; }
        public BomRoutingMaterialObjectModel stereo { get; set; }
        public string customerReference { get; set; }
        /// <summary>
        /// Two sales agent slots here and three commercial slots below; each is an independent
        /// reference that stays null until set.
        /// </summary>
        public SalesAgentObjectModel salesAgent { get; set; }
        public SalesAgentObjectModel salesAgent2 { get; set; }
        public bool hasAnyMultiBom { get; set; }
        public string colorListCodes { get; set; }
        public string colorListDescriptions { get; set; }
        /// <summary>
        /// The meaning of this int's values is not defined in this class.
        /// </summary>
        public int type { get; set; }
        public decimal? qualityGrammage { get; set; }
        public decimal? sheetM3 { get; set; }
        public decimal? fluteThickness { get; set; }
        public string commercialDescription { get; set; }
        public CertificationObjectModel certification { get; set; }
        public string certificationCode { get; set; }
        public string certificationDescription { get; set; }
        public DeclarationObjectModel declaration { get; set; }
        public string declarationCode { get; set; }
        public string declarationDescription { get; set; }
        public string username { get; set; }
        public string machineProcessinCodes { get; set; }
        public decimal grossM2Unit { get; set; }
        public CommercialObjectModel commercial { get; set; }
        public CommercialObjectModel commercial2 { get; set; }
        public CommercialObjectModel commercial3 { get; set; }
        public FefcoBoxObjectModel fefcoBox { get; set; }
        public string fefcoBoxCode { get; set; }
        public DestinationObjectModel destination { get; set; }
        public string destinationCode { get; set; }
        public string destinationName1 { get; set; }
        public decimal m2Tool { get; set; }
    }
}
