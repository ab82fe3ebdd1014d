/*
 * Describes a bill of materials for serialization: versioning, box, sheet, piece and tool sizes,
 * surface areas, and references to status, quality, vat, category, conai, fefcoBox, certification
 * and declaration models. The constructor starts the routing and score lists empty, so code that
 * reads or appends to them after construction needs no null check unless a setter later assigns
 * null.
 */
using ERP.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class BomObjectModel : IObjectModel
    {
        /// <summary>
        /// Creating all three lists here lets callers add routings and scores straight away; a
        /// caller replacing a list through its setter takes over that guarantee.
        /// </summary>
        public BomObjectModel()
        {
            routings = new List<BomRoutingObjectModel>();
            horizontalScores = new List<BomScoreTypeObjectModel>();
            verticalScores = new List<BomScoreTypeObjectModel>();
        }

        [DefaultValue(0)]
        public string _id { get; set; }
        public int type { get; set; }
        public string code { get; set; }
        public CustomerObjectModel customer { get; set; }
        public CustomerObjectModel invoiceCustomer { get; set; }
        public string externalCode { get; set; }
        public DateTime versionDate { get; set; }
        public int versionNumber { get; set; }
        public bool isGeneric { get; set; }
        public bool isToAssembly { get; set; }
        public string description1 { get; set; }
        public string description2 { get; set; }
        public string description3 { get; set; }
        /// <summary>
        /// Non-nullable here, unlike BomItemObjectModel's conaiWeight, so an absent value becomes
        /// 0.
        /// </summary>
        public decimal conaiWeight { get; set; }
        public int sheetWidth { get; set; }
        public int sheetLength { get; set; }
        public int pieceWidth { get; set; }
        public int pieceLength { get; set; }
        public int toolWidth { get; set; }
        public int toolLength { get; set; }
        public int boxWidth { get; set; }
        public int boxLength { get; set; }
        public int boxHeight { get; set; }
        public int boxInternalWidth { get; set; }
        public int boxInternalLength { get; set; }
        public int boxInternalHeight { get; set; }
        /// <summary>
        /// These areas are stored values; nothing in this class derives them from the sheet, tool
        /// or box sizes.
        /// </summary>
        public decimal m2Sheet { get; set; }
        public decimal m2Tool { get; set; }
        public decimal m2Unit { get; set; }
        public decimal m2Conai { get; set; }
        public decimal grossM2Unit { get; set; }
        public ComboBoxItemObjectModel boxSizePrintingMode { get; set; }
        public BomStatusObjectModel bomStatus { get; set; }
        public ProductStatusObjectModel productStatus { get; set; }
        public QualityObjectModel productionQuality { get; set; }
        public QualityObjectModel requestQuality { get; set; }
        public VatObjectModel vat { get; set; }
        public ProductCategoryObjectModel productCategory { get; set; }
        public ConaiObjectModel conai { get; set; }
        public FefcoBoxObjectModel fefcoBox { get; set; }
        public CertificationObjectModel certification { get; set; }
        public DeclarationObjectModel declaration { get; set; }
        public List<BomRoutingObjectModel> routings { get; set; }
        /// <summary>
        /// Vertical and horizontal scores share one type, BomScoreTypeObjectModel, and are told
        /// apart only by which list holds them.
        /// </summary>
        public List<BomScoreTypeObjectModel> verticalScores { get; set; }
        public List<BomScoreTypeObjectModel> horizontalScores { get; set; }
        public string productCustomerReference { get; set; }
    }
}
