/*
 * Turns BomItem entities into BomItemObjectModel instances for serialization, either one at a time
 * or as a list. Most fields are copied straight from the entity. Each related record is looked up
 * by its id in a fresh ErpDatabaseContainer and handed to the matching parser's Encode; these are
 * the certification, the three commercials, the customer, cutter, declaration, destination, FEFCO
 * box, product, both qualities, both sales agents and the stereo. EncodeMany calls Encode once per
 * item, so every item opens its own database context and runs one query per related record. Cutter
 * and stereo go through BomRoutingMaterialSolmelioIOParser, which opens a further context of its
 * own for each of them.
 */
using System;
using System.Data.Entity;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Database.Views;
using ERP.Domain;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class BomItemSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Keeps input order, so the n-th model in the result comes from the n-th entity. Callers
        /// must handle null even for a valid list, because a null or empty list yields null rather
        /// than an empty list.
        /// </summary>
        public static List<BomItemObjectModel> EncodeMany(List<BomItem> entities)
        {
            if (entities == null || (entities != null && !entities.Any()))
            {
                // For example, an input list with zero items returns null here, not a new empty
                // list.
                return null;
            }
            var bomItemObjectModels = new List<BomItemObjectModel>();
            // Iterates a copy made by ToList. A null element becomes a null entry in the result,
            // because Encode returns null for it.
            entities.ToList().ForEach((BomItem entity) =>
            {
                bomItemObjectModels.Add(Encode(entity));
            });
            return bomItemObjectModels;
        }

        /// <summary>
        /// Builds the whole model in one object initializer inside a using block, so every
        /// related-record query runs against the same context. A null entity returns null before
        /// any context is opened.
        /// </summary>
        public static BomItemObjectModel Encode(BomItem entity)
        {
            if (entity == null)
            {
                return null;
            }
            // Declared outside the using block so the model can still be returned after the
            // context has been disposed.
            BomItemObjectModel bomItemObjectModel;
            // A new context is created on every call from the currently selected connection
            // string, so the lookups read whichever database that string points to at call time.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Lazy loading is turned on only for this context. The lookups below query each
                // related table by id explicitly rather than reading the entity's navigation
                // properties.
                dbContext.Configuration.LazyLoadingEnabled = true;
                // Each related record is the first row whose Id equals the entity's matching id
                // field and whose IsDeleted is false. If no row matches, for example because the
                // record is soft-deleted, FirstOrDefault gives null and that null is what the
                // nested Encode receives. Cutter and stereo both come from BomRoutingMaterials,
                // and productionQuality and requestQuality both come from Qualities; within each
                // pair only the id used differs.
                bomItemObjectModel = new BomItemObjectModel()
                {
                    bomCode = entity.BomCode,
                    bomNumericCode = entity.BomNumericCode,
                    bomStatusCode = entity.BomStatusCode,
                    bomStatusDescription = entity.BomStatusDescription,
                    boxDimensions = entity.BoxDimensions,
                    boxInternalDimensions = entity.BoxInternalDimensions,
                    bundlesPerLayer = entity.BundlesPerLayer,
                    certificationCode = entity.CertificationCode,
                    certificationDescription = entity.CertificationDescription,
                    certification = CertificationSolmelioIOParser.Encode(dbContext.Certifications.Where(x => x.Id == entity.CertificationId && !x.IsDeleted).FirstOrDefault()),
                    colorListCodes = entity.ColorListCodes,
                    colorListDescriptions = entity.ColorListDescriptions,
                    commercial = CommercialSolmelioIOParser.Encode(dbContext.Commercials.Where(x => x.Id == entity.CommercialId && !x.IsDeleted).FirstOrDefault()),
                    commercial2 = CommercialSolmelioIOParser.Encode(dbContext.Commercials.Where(x => x.Id == entity.Commercial2Id && !x.IsDeleted).FirstOrDefault()),
                    commercial3 = CommercialSolmelioIOParser.Encode(dbContext.Commercials.Where(x => x.Id == entity.Commercial3Id && !x.IsDeleted).FirstOrDefault()),
                    commercialDescription = entity.CommercialDescription,
                    convertingScores = entity.ConvertingScores,
                    corrugatorScores = entity.CorrugatorScores,
                    customerCode = entity.CustomerCode,
                    customer = CustomerSolmelioIOParser.Encode(dbContext.Customers.Where(x => x.Id == entity.CustomerId && !x.IsDeleted).FirstOrDefault()),
                    customerName1 = entity.CustomerName1,
                    customerReference = entity.CustomerReference,
                    cutterCode = entity.CutterCode,
                    cutterDescription = entity.CutterDescription,
                    cutter = BomRoutingMaterialSolmelioIOParser.Encode(dbContext.BomRoutingMaterials.Where(x => x.Id == entity.CutterId && !x.IsDeleted).FirstOrDefault()),
                    cutterLocationCode = entity.CutterLocationCode,
                    cutterProductGroupCode = entity.CutterProductGroupCode,
                    declarationCode = entity.DeclarationCode,
                    declarationDescription = entity.DeclarationDescription,
                    declaration = DeclarationSolmelioIOParser.Encode(dbContext.Declarations.Where(x => x.Id == entity.DeclarationId && !x.IsDeleted).FirstOrDefault()),
                    destinationCode = entity.DestinationCode,
                    destination = DestinationSolmelioIOParser.Encode(dbContext.Destinations.Where(x => x.Id == entity.DestinationId && !x.IsDeleted).FirstOrDefault()),
                    destinationName1 = entity.DestinationName1,
                    fefcoBoxCode = entity.FefcoBoxCode,
                    fefcoBox = FefcoBoxSolmelioIOParser.Encode(dbContext.FefcoBoxes.Where(x => x.Id == entity.FefcoBoxId && !x.IsDeleted).FirstOrDefault()),
                    fluteThickness = entity.FluteThickness,
                    hasAnyMultiBom = entity.HasAnyMultiBom,
                    isEstimateBom = entity.IsEstimateBom,
                    lastOrderDate = entity.LastOrderDate,
                    layersPerPallet = entity.LayersPerPallet,
                    m2Conai = entity.M2Conai,
                    machineProcessinCodes = entity.MachineProcessingCodes,
                    numberOut = entity.NumberOut,
                    palletDimensions = entity.PalletDimensions,
                    palletOverallHeight = entity.PalletOverallHeight,
                    palletOverallLength = entity.PalletOverallLength,
                    palletOverallWidth = entity.PalletOverallWidth,
                    palletTypeCode = entity.PalletTypeCode,
                    palletTypeDescription = entity.PalletTypeDescription,
                    pieceDimensions = entity.PieceDimensions,
                    productDescription1 = entity.ProductDescription1,
                    productDescription2 = entity.ProductDescription2,
                    productDescription3 = entity.ProductDescription3,
                    product = ProductSolmelioIOParser.Encode(dbContext.Products.Where(x => x.Id == entity.ProductId && !x.IsDeleted).FirstOrDefault()),
                    productionFluteDefinitionCode = entity.ProductionFluteDefinitionCode,
                    productionQualityCode = entity.ProductionQualityCode,
                    productionQualityDescription = entity.ProductionQualityDescription,
                    productionQuality = QualitySolmelioIOParser.Encode(dbContext.Qualities.Where(x => x.Id == entity.ProductionQualityId && !x.IsDeleted).FirstOrDefault()),
                    qualityGrammage = entity.QualityGrammage,
                    quantityPerBundle = entity.QuantityPerBundle,
                    quantityPerPallet = entity.QuantityPerPallet,
                    requestFluteDefinitionCode = entity.RequestFluteDefinitionCode,
                    requestQualityCode = entity.RequestQualityCode,
                    requestQualityDescription = entity.RequestQualityDescription,
                    requestQuality = QualitySolmelioIOParser.Encode(dbContext.Qualities.Where(x => x.Id == entity.RequestQualityId && !x.IsDeleted).FirstOrDefault()),
                    routingCycle = entity.RoutingCycle,
                    salesAgent2 = SalesAgentSolmelioIOParser.Encode(dbContext.SalesAgents.Where(x => x.Id == entity.SalesAgent2Id && !x.IsDeleted).FirstOrDefault()),
                    salesAgent = SalesAgentSolmelioIOParser.Encode(dbContext.SalesAgents.Where(x => x.Id == entity.SalesAgentId && !x.IsDeleted).FirstOrDefault()),
                    sheetDimensions = entity.SheetDimensions,
                    sheetM3 = entity.SheetM3,
                    stereoCode = entity.StereoCode,
                    stereoDescription = entity.StereoDescription,
                    stereo = BomRoutingMaterialSolmelioIOParser.Encode(dbContext.BomRoutingMaterials.Where(x => x.Id == entity.StereoId && !x.IsDeleted).FirstOrDefault()),
                    stereoLocationCode = entity.StereoLocationCode,
                    stereoProductGroupCode = entity.StereoProductGroupCode,
                    toolDimensions = entity.ToolDimensions,
                    username = entity.Username,

                    _id = entity.Id.ToString(CultureInfo.CurrentCulture),
                    type = entity.Type,
                    versionDate = entity.VersionDate,
                    conaiWeight = entity.ConaiWeight,

                    sheetWidth = entity.SheetWidth,
                    sheetLength = entity.SheetLength,
                    pieceWidth = entity.PieceWidth,
                    pieceLength = entity.PieceLength,
                    toolWidth = entity.ToolWidth,
                    toolLength = entity.ToolLength,
                    boxWidth = entity.BoxWidth,
                    boxLength = entity.BoxLength,
                    boxHeight = entity.BoxHeight,
                    boxInternalWidth = entity.BoxInternalWidth,
                    boxInternalLength = entity.BoxInternalLength,
                    boxInternalHeight = entity.BoxInternalHeight,


                    m2Sheet = entity.M2Sheet,
                    m2Tool = entity.M2Tool,
                    m2Unit = entity.M2Unit,
                    grossM2Unit = entity.GrossM2Unit,
                };
            }
            // The context is already disposed when the caller gets this model. _id holds the
            // entity's integer Id formatted with the current culture, so Id 42 becomes "42".
            return bomItemObjectModel;
        }
    }
}
