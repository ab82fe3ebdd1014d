/*
 * Converts bills of materials between the exchange object model and the ERP entities, and writes
 * received bills into the database. Decode builds an entity graph of header, product, detail, one
 * component per routing and score types, and hands each lookup field to its own parser. Encode and
 * EncodeMany work the other way: they keep undeleted routings in Sequence order and split score
 * types into vertical (156) and horizontal (157) by orientation id. Store finds an undeleted bill
 * by code or creates one, then fills score types, detail, status and components in that order on a
 * single context. The component step finds or creates products that copy ids from the stored
 * detail, so it must run after the detail step.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Extensions;
using ERP.Domain.Helpers;
using ERP.Domain.Interfaces;
using ERP.Domain.Managers;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Utilities.String;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    /// <summary>
    /// All members are static and carry no state between calls; each Store call opens its own
    /// database context.
    /// </summary>
    public class BomSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model. Everything built here is new and unattached, and the only
        /// database reads are the routing product-group lookups. The routings, verticalScores and
        /// horizontalScores lists are enumerated without null checks, so the model must carry them;
        /// empty lists give a bill with no components or score types.
        /// </summary>
        public static Bom Decode(BomObjectModel bomObjectModel)
        {
            if (bomObjectModel == null)
            {
                return null;
            }

            Bom bom = new Bom
            {
                Code = bomObjectModel.code,
                VersionDate = bomObjectModel.versionDate,
                VersionNumber = bomObjectModel.versionNumber,
                IsToAssembly = bomObjectModel.isToAssembly,
                IsGeneric = bomObjectModel.isGeneric,
            };

            // Both customers are decoded into the bill, but Store takes the invoice customer only
            // from its own parameter, not from this property.
            bom.Customer = CustomerSolmelioIOParser.Decode(bomObjectModel.customer);
            bom.InvoiceCustomer = CustomerSolmelioIOParser.Decode(bomObjectModel.invoiceCustomer);

            // The product takes the bill code as its own code; Store later matches stored products
            // by this code together with a product group.
            bom.Product = new Product
            {
                Code = bomObjectModel.code,
                Description1 = bomObjectModel.description1,
                Description2 = bomObjectModel.description2,
                Description3 = bomObjectModel.description3,
                ProductStatus = ProductStatusSolmelioIOParser.Decode(bomObjectModel.productStatus),
            };

            // The detail is attached to the bill only after the routing loop, because that loop
            // may still set SheetAvailabilityId on it.
            BomDetail bomDetail = new BomDetail
            {
                ConaiWeight = bomObjectModel.conaiWeight,
                SheetWidth = bomObjectModel.sheetWidth,
                SheetLength = bomObjectModel.sheetLength,
                PieceWidth = bomObjectModel.pieceWidth,
                PieceLength = bomObjectModel.pieceLength,
                ToolWidth = bomObjectModel.toolWidth,
                ToolLength = bomObjectModel.toolLength,
                BoxWidth = bomObjectModel.boxWidth,
                BoxLength = bomObjectModel.boxLength,
                BoxHeight = bomObjectModel.boxHeight,
                BoxInternalWidth = bomObjectModel.boxInternalWidth,
                BoxInternalLength = bomObjectModel.boxInternalLength,
                BoxInternalHeight = bomObjectModel.boxInternalHeight,
                M2Sheet = bomObjectModel.m2Sheet,
                M2Tool = bomObjectModel.m2Tool,
                M2Unit = bomObjectModel.m2Unit,
                M2Conai = bomObjectModel.m2Conai,
                GrossM2Unit = bomObjectModel.grossM2Unit,
                BoxSizePrintingModeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(bomObjectModel.boxSizePrintingMode),
                BomStatus = BomStatusSolmelioIOParser.Decode(bomObjectModel.bomStatus),
                ProductionQuality = QualitySolmelioIOParser.Decode(bomObjectModel.productionQuality),
                RequestQuality = QualitySolmelioIOParser.Decode(bomObjectModel.requestQuality),
                Vat = VatSolmelioIOParser.Decode(bomObjectModel.vat),
                ProductCategory = ProductCategorySolmelioIOParser.Decode(bomObjectModel.productCategory),
                ConaiCodification = ConaiSolmelioIOParser.Decode(bomObjectModel.conai),
                FefcoBox = FefcoBoxSolmelioIOParser.Decode(bomObjectModel.fefcoBox),
                Certification = CertificationSolmelioIOParser.Decode(bomObjectModel.certification),
                Declaration = DeclarationSolmelioIOParser.Decode(bomObjectModel.declaration)
            };

            // Each routing becomes a separate component that holds only the routing; ProductId
            // stays unset here and Store resolves products later.
            foreach (BomRoutingObjectModel bomRoutingObjectModel in bomObjectModel.routings)
            {
                BomComponent bomComponent = new BomComponent();

                BomRouting bomRouting = BomRoutingSolmelioIOParser.Decode(bomRoutingObjectModel);

                //DEFAULT PRODUCT GROUP IN
                string defaultProductGroupIN = AppSettings.GetValue<string>("TrayAssembly.DefaultBomRoutingMachineProductGroupIN_Code");

                //DEFAULT PRODUCT GIUP OUT
                string defaultProductGroupOUT = AppSettings.GetValue<string>("TrayAssembly.DefaultBomRoutingMachineProductGroupOUT_Code");

                // The settings are read again on every routing. If either code is set, both group
                // ids are overwritten, and a code that matches no undeleted group gives 0.
                // Example: the IN code matches id 12 and the OUT code matches nothing, so In is
                // 12, Out is 0, and the comparison below marks the sheet as customer supplied.
                if (!string.IsNullOrWhiteSpace(defaultProductGroupOUT) || !string.IsNullOrWhiteSpace(defaultProductGroupIN))
                {
                    // A separate short-lived context is opened for each routing on the selected
                    // connection string and is disposed before the next one.
                    using (ErpDatabaseContainer db = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                    {
                        bomRouting.ProductGroupIdIn = (from pg in db.ProductGroups
                                                       where !pg.IsDeleted
                                                       where pg.Code == defaultProductGroupIN
                                                       select pg.Id).FirstOrDefault();

                        bomRouting.ProductGroupIdOut = (from pg in db.ProductGroups
                                                        where !pg.IsDeleted
                                                        where pg.Code == defaultProductGroupOUT
                                                        select pg.Id).FirstOrDefault();

                        // Differing in and out groups mark the sheet as customer supplied;
                        // _setBomDetails keeps this id and resets any other value.
                        if (bomRouting.ProductGroupIdIn != bomRouting.ProductGroupIdOut)
                        {
                            bomDetail.SheetAvailabilityId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:CustomerSupplied");
                        }
                    }
                }

                // The routing, with the default groups it may now carry, is attached to the new
                // component.
                bomComponent.BomRouting = bomRouting;

                bom.BomComponents.Add(bomComponent);
            }

            //VERTICAL SCORE
            foreach (BomScoreTypeObjectModel bomScoreTypeObjectModel in bomObjectModel.verticalScores)
            {
                BomScoreType bomScoreType = BomScoreTypeSolmelioIOParser.Decode(bomScoreTypeObjectModel);
                // 156 tags the score as vertical; Encode and EncodeMany filter on this same id to
                // rebuild verticalScores.
                bomScoreType.OrientationId = 156;

                bom.BomScoreTypes.Add(bomScoreType);
            }

            //HORISONTAL SCORE
            foreach (BomScoreTypeObjectModel bomScoreTypeObjectModel in bomObjectModel.horizontalScores)
            {
                BomScoreType bomScoreType = BomScoreTypeSolmelioIOParser.Decode(bomScoreTypeObjectModel);
                // 157 tags the score as horizontal, and the encoders filter on it for
                // horizontalScores.
                bomScoreType.OrientationId = 157;

                bom.BomScoreTypes.Add(bomScoreType);
            }

            // Attached last so that any SheetAvailabilityId set during the routing loop is
            // included.
            bom.BomDetail = bomDetail;

            return bom;
        }

        /// <summary>
        /// Returns null, not an empty list, for a null or empty input. Each bill is mapped like
        /// Encode, except that productCustomerReference is not filled and the lists are built
        /// locally and then assigned. Every bill must have a loaded Product and BomDetail, because
        /// their members are read without null checks.
        /// </summary>
        public static List<BomObjectModel> EncodeMany(List<Bom> entities)
        {
            // Put simply, the condition is "null or has no elements".
            if (entities == null || entities != null && !entities.Any())
            {
                return null;
            }

            List<BomObjectModel> bomsObjectModels = new List<BomObjectModel>();

            // The output follows the input order, one object model per bill.
            entities.ToList().ForEach(delegate (Bom entity)
            {
                List<BomRoutingObjectModel> routingObjectModels = new List<BomRoutingObjectModel>();
                List<BomScoreTypeObjectModel> verticalScoreObjectModels = new List<BomScoreTypeObjectModel>();
                List<BomScoreTypeObjectModel> horizontalScoreObjectModels = new List<BomScoreTypeObjectModel>();

                // Deleted components and components without a BomRoutingId, such as the
                // product-only raw-material components that Store adds, are skipped; the rest are
                // sorted by their routing's Sequence.
                foreach (BomRouting bomRouting in entity.BomComponents
                                                          .Where(x => !x.IsDeleted && x.BomRoutingId != null)
                                                          .OrderBy(x => x.BomRouting.Sequence)
                                                          .Select(x => x.BomRouting)
                                                          )
                {
                    routingObjectModels.Add(BomRoutingSolmelioIOParser.Encode(bomRouting));
                }

                // Only undeleted score types with orientation 156 go into the vertical list.
                foreach (BomScoreType verticalScore in entity.BomScoreTypes
                                                             .Where(x => !x.IsDeleted && x.OrientationId == 156)
                                                            )
                {
                    verticalScoreObjectModels.Add(BomScoreTypeSolmelioIOParser.Encode(verticalScore));
                }

                // Only undeleted score types with orientation 157 go into the horizontal list.
                foreach (BomScoreType horizontalScore in entity.BomScoreTypes
                                                               .Where(x => !x.IsDeleted && x.OrientationId == 157)
                                                              )
                {
                    horizontalScoreObjectModels.Add(BomScoreTypeSolmelioIOParser.Encode(horizontalScore));
                }

                // Every field of the object model is set in one initializer, including the three
                // lists built above.
                bomsObjectModels.Add(new BomObjectModel
                {
                    code = entity.Code,
                    type = entity.Type,
                    routings = routingObjectModels,
                    boxSizePrintingMode = ComboBoxItemSolmelioIOParser.Encode(entity.BomDetail.BoxSizePrintingModeIdComboBoxItem),
                    horizontalScores = horizontalScoreObjectModels,
                    verticalScores = verticalScoreObjectModels,
                    productStatus = ProductStatusSolmelioIOParser.Encode(entity.Product.ProductStatus),
                    customer = CustomerSolmelioIOParser.Encode(entity.Customer),
                    invoiceCustomer = CustomerSolmelioIOParser.Encode(entity.InvoiceCustomer),
                    bomStatus = BomStatusSolmelioIOParser.Encode(entity.BomDetail.BomStatus),
                    productionQuality = QualitySolmelioIOParser.Encode(entity.BomDetail.ProductionQuality),
                    requestQuality = QualitySolmelioIOParser.Encode(entity.BomDetail.RequestQuality),
                    vat = VatSolmelioIOParser.Encode(entity.BomDetail.Vat),
                    productCategory = ProductCategorySolmelioIOParser.Encode(entity.BomDetail.ProductCategory),
                    conai = ConaiSolmelioIOParser.Encode(entity.BomDetail.ConaiCodification),
                    fefcoBox = FefcoBoxSolmelioIOParser.Encode(entity.BomDetail.FefcoBox),
                    certification = CertificationSolmelioIOParser.Encode(entity.BomDetail.Certification),
                    declaration = DeclarationSolmelioIOParser.Encode(entity.BomDetail.Declaration),
                    versionDate = entity.VersionDate,
                    versionNumber = entity.VersionNumber,
                    isToAssembly = entity.IsToAssembly,
                    isGeneric = entity.IsGeneric,
                    externalCode = entity.Product.ExternalCode,
                    description1 = entity.Product.Description1,
                    description2 = entity.Product.Description2,
                    description3 = entity.Product.Description3,
                    conaiWeight = entity.BomDetail.ConaiWeight,
                    sheetWidth = entity.BomDetail.SheetWidth,
                    sheetLength = entity.BomDetail.SheetLength,
                    pieceWidth = entity.BomDetail.PieceWidth,
                    pieceLength = entity.BomDetail.PieceLength,
                    toolWidth = entity.BomDetail.ToolWidth,
                    toolLength = entity.BomDetail.ToolLength,
                    boxWidth = entity.BomDetail.BoxWidth,
                    boxLength = entity.BomDetail.BoxLength,
                    boxHeight = entity.BomDetail.BoxHeight,
                    boxInternalWidth = entity.BomDetail.BoxInternalWidth,
                    boxInternalLength = entity.BomDetail.BoxInternalLength,
                    boxInternalHeight = entity.BomDetail.BoxInternalHeight,
                    m2Sheet = entity.BomDetail.M2Sheet,
                    m2Tool = entity.BomDetail.M2Tool,
                    m2Unit = entity.BomDetail.M2Unit,
                    m2Conai = entity.BomDetail.M2Conai,
                    grossM2Unit = entity.BomDetail.GrossM2Unit,
                });
            }
            );

            return bomsObjectModels;
        }

        /// <summary>
        /// Returns null for a null bill. The bill must have a loaded Product and BomDetail.
        /// Routings and scores are appended to lists that already exist on the new object model, so
        /// BomObjectModel has to create routings, verticalScores and horizontalScores itself.
        /// </summary>
        public static BomObjectModel Encode(Bom entity)
        {
            if (entity == null)
            {
                return null;
            }

            // productCustomerReference is the Reference of the first undeleted customer reference
            // of the product whose CustomerId equals the bill's CustomerId, or null when there is
            // none.
            BomObjectModel bomObjectModel = new BomObjectModel
            {
                code = entity.Code,
                type = entity.Type,
                versionDate = entity.VersionDate,
                versionNumber = entity.VersionNumber,
                isToAssembly = entity.IsToAssembly,
                isGeneric = entity.IsGeneric,
                externalCode = entity.Product.ExternalCode,
                description1 = entity.Product.Description1,
                description2 = entity.Product.Description2,
                description3 = entity.Product.Description3,
                conaiWeight = entity.BomDetail.ConaiWeight,
                sheetWidth = entity.BomDetail.SheetWidth,
                sheetLength = entity.BomDetail.SheetLength,
                pieceWidth = entity.BomDetail.PieceWidth,
                pieceLength = entity.BomDetail.PieceLength,
                toolWidth = entity.BomDetail.ToolWidth,
                toolLength = entity.BomDetail.ToolLength,
                boxWidth = entity.BomDetail.BoxWidth,
                boxLength = entity.BomDetail.BoxLength,
                boxHeight = entity.BomDetail.BoxHeight,
                boxInternalWidth = entity.BomDetail.BoxInternalWidth,
                boxInternalLength = entity.BomDetail.BoxInternalLength,
                boxInternalHeight = entity.BomDetail.BoxInternalHeight,
                m2Sheet = entity.BomDetail.M2Sheet,
                m2Tool = entity.BomDetail.M2Tool,
                m2Unit = entity.BomDetail.M2Unit,
                m2Conai = entity.BomDetail.M2Conai,
                grossM2Unit = entity.BomDetail.GrossM2Unit,
                productCustomerReference = entity.Product.ProductCustomerReferences.Where(x => !x.IsDeleted && x.CustomerId == entity.CustomerId).FirstOrDefault()?.Reference,
            };

            // Each lookup field is encoded by its own parser after the plain fields.
            bomObjectModel.boxSizePrintingMode = ComboBoxItemSolmelioIOParser.Encode(entity.BomDetail.BoxSizePrintingModeIdComboBoxItem);
            bomObjectModel.productStatus = ProductStatusSolmelioIOParser.Encode(entity.Product.ProductStatus);
            bomObjectModel.customer = CustomerSolmelioIOParser.Encode(entity.Customer);
            bomObjectModel.invoiceCustomer = CustomerSolmelioIOParser.Encode(entity.InvoiceCustomer);
            bomObjectModel.bomStatus = BomStatusSolmelioIOParser.Encode(entity.BomDetail.BomStatus);
            bomObjectModel.productionQuality = QualitySolmelioIOParser.Encode(entity.BomDetail.ProductionQuality);
            bomObjectModel.requestQuality = QualitySolmelioIOParser.Encode(entity.BomDetail.RequestQuality);
            bomObjectModel.vat = VatSolmelioIOParser.Encode(entity.BomDetail.Vat);
            bomObjectModel.productCategory = ProductCategorySolmelioIOParser.Encode(entity.BomDetail.ProductCategory);
            bomObjectModel.conai = ConaiSolmelioIOParser.Encode(entity.BomDetail.ConaiCodification);
            bomObjectModel.fefcoBox = FefcoBoxSolmelioIOParser.Encode(entity.BomDetail.FefcoBox);
            bomObjectModel.certification = CertificationSolmelioIOParser.Encode(entity.BomDetail.Certification);
            bomObjectModel.declaration = DeclarationSolmelioIOParser.Encode(entity.BomDetail.Declaration);

            // Same filter and Sequence order as EncodeMany: deleted components and components
            // without a routing are left out.
            foreach (BomRouting bomRouting in entity.BomComponents
                                                    .Where(x => !x.IsDeleted && x.BomRoutingId != null)
                                                    .OrderBy(x => x.BomRouting.Sequence)
                                                    .Select(x => x.BomRouting)
                                                    )
            {
                bomObjectModel.routings.Add(BomRoutingSolmelioIOParser.Encode(bomRouting));
            }

            // Orientation 156 entries fill the vertical list.
            foreach (BomScoreType verticalScore in entity.BomScoreTypes
                                                         .Where(x => !x.IsDeleted && x.OrientationId == 156)
                                                         )
            {
                bomObjectModel.verticalScores.Add(BomScoreTypeSolmelioIOParser.Encode(verticalScore));
            }

            // Orientation 157 entries fill the horizontal list.
            foreach (BomScoreType horizontalScore in entity.BomScoreTypes
                                                           .Where(x => !x.IsDeleted && x.OrientationId == 157)
                                                          )
            {
                bomObjectModel.horizontalScores.Add(BomScoreTypeSolmelioIOParser.Encode(horizontalScore));
            }

            return bomObjectModel;
        }

        /// <summary>
        /// Encodes the whole bill, then reduces the routings to one: the last one in Sequence
        /// order, rewritten as a single step with one in and one out. The bill must be non-null and
        /// have at least one encoded routing with a machine, because Last throws on an empty list
        /// and the machine is written without a check.
        /// </summary>
        public static BomObjectModel EncodeForAssembly(Bom entity)
        {
            BomObjectModel bomObjectModel = Encode(entity);

            BomRoutingObjectModel lastBomRouting = bomObjectModel.routings.Last();

            // The machine code and description are both set to the same fixed string.
            lastBomRouting.machine.code = "DYNACDM";
            lastBomRouting.machine.description = "DYNACDM";

            lastBomRouting.sequence = 1;
            lastBomRouting.numberIn = 1;
            lastBomRouting.numberOut = 1;
            // With input group equal to output group, the single routing starts and ends in the
            // same product group.
            lastBomRouting.productGroupIn = lastBomRouting.productGroupOut;

            // lastBomRouting was taken before Clear, so the same instance is put back as the only
            // entry.
            bomObjectModel.routings.Clear();
            bomObjectModel.routings.Add(lastBomRouting);

            return bomObjectModel;
        }

        /// <summary>
        /// A null model decodes to null, and the other overload then returns null without opening a
        /// context.
        /// </summary>
        public static Bom Store(BomObjectModel bomObjectModel, Customer invoiceCustomer = null)
        {
            return Store(Decode(bomObjectModel), invoiceCustomer);
        }

        /// <summary>
        /// Inserts or updates by code. An existing undeleted bill keeps its code, customer, flags
        /// and version, and only a new bill takes them from receivedBom. The detail, score types
        /// and status are always overwritten. The invoice customer comes only from the parameter.
        /// Returns the stored bill, or null for a null input.
        /// </summary>
        public static Bom Store(Bom receivedBom, Customer invoiceCustomer = null)
        {
            if (receivedBom == null)
            {
                return null;
            }

            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Lazy loading lets an existing bill load BomDetail, BomScoreTypes and
                // BomComponents when the helpers below first touch them.
                dbContext.Configuration.LazyLoadingEnabled = true;

                Bom storedBom = dbContext.Boms
                                         .Where(x => x.Code == receivedBom.Code)
                                         .Where(x => !x.IsDeleted)
                                         .FirstOrDefault();

                if (storedBom == null)
                {
                    // A new bill gets an empty detail because _setBomDetails writes into
                    // storedBom.BomDetail and does not create it.
                    storedBom = new Bom { BomDetail = new BomDetail() };

                    storedBom.Code = receivedBom.Code;
                    // The customer id is resolved through the customer parser on this same
                    // context.
                    storedBom.CustomerId = CustomerSolmelioIOParser.GetId(receivedBom.Customer, dbContext, true);
                    storedBom.IsGeneric = receivedBom.IsGeneric;
                    storedBom.IsToAssembly = receivedBom.IsToAssembly;
                    storedBom.VersionDate = receivedBom.VersionDate;
                    storedBom.VersionNumber = receivedBom.VersionNumber;
                }

                // Without a parameter, a bill's existing InvoiceCustomerId stays as it is.
                if (invoiceCustomer != null)
                {
                    storedBom.InvoiceCustomerId = CustomerSolmelioIOParser.GetId(invoiceCustomer, dbContext, true);
                }

                // The order matters. Score types run first and save on their own. The detail step
                // then fills the ids that new products copy, and only after that can the component
                // step find or create products.
                _setBomScoreTypes(storedBom, receivedBom, dbContext);
                _setBomDetails(storedBom.BomDetail, receivedBom.BomDetail, dbContext);

                // The product status of the received product becomes the detail's ProductStatusId.
                storedBom.BomDetail.ProductStatusId = ProductStatusSolmelioIOParser.GetId(receivedBom.Product.ProductStatus, dbContext);

                _setBomComponents(storedBom, receivedBom, dbContext, invoiceCustomer);

                // A new bill may already be tracked through the score-type step; it is added
                // explicitly only when the tracker does not know it yet.
                if (dbContext.Entry(storedBom).State == EntityState.Detached)
                {
                    dbContext.Boms.Add(storedBom);
                }

                // Saves whatever is still pending; the helpers have already saved their own steps.
                dbContext.SaveChanges();

                return storedBom;
            }
        }

        /// <summary>
        /// Copies measures and flags from the received detail and turns each lookup object into a
        /// stored id. Decode never sets NoTrimRequired, so a bill stored from an object model gets
        /// whatever value a new BomDetail holds.
        /// </summary>
        private static void _setBomDetails(BomDetail storedBomDetail, BomDetail receivedBomDetail, ErpDatabaseContainer dbContext)
        {
            storedBomDetail.BoxHeight = receivedBomDetail.BoxHeight;
            storedBomDetail.BoxWidth = receivedBomDetail.BoxWidth;
            storedBomDetail.BoxLength = receivedBomDetail.BoxLength;

            storedBomDetail.BoxInternalHeight = receivedBomDetail.BoxInternalHeight;
            storedBomDetail.BoxInternalWidth = receivedBomDetail.BoxInternalWidth;
            storedBomDetail.BoxInternalLength = receivedBomDetail.BoxInternalLength;

            storedBomDetail.ToolLength = receivedBomDetail.ToolLength;
            storedBomDetail.ToolWidth = receivedBomDetail.ToolWidth;
            storedBomDetail.M2Tool = receivedBomDetail.M2Tool;

            storedBomDetail.PieceLength = receivedBomDetail.PieceLength;
            storedBomDetail.PieceWidth = receivedBomDetail.PieceWidth;
            storedBomDetail.M2Unit = receivedBomDetail.M2Unit;

            storedBomDetail.SheetLength = receivedBomDetail.SheetLength;
            storedBomDetail.SheetWidth = receivedBomDetail.SheetWidth;
            storedBomDetail.M2Sheet = receivedBomDetail.M2Sheet;

            storedBomDetail.GrossM2Unit = receivedBomDetail.GrossM2Unit;

            storedBomDetail.NoTrimRequired = receivedBomDetail.NoTrimRequired;
            storedBomDetail.ConaiWeight = receivedBomDetail.ConaiWeight;

            // Matches the printing mode by item name together with the description of its combo
            // box, among undeleted items, and gives 0 when nothing matches. The received item and
            // its ComboBox must both be non-null, because their members are read to build the
            // query.
            storedBomDetail.BoxSizePrintingModeId = (from x in dbContext.ComboBoxItems
                                                     where x.Name == receivedBomDetail.BoxSizePrintingModeIdComboBoxItem.Name
                                                     where !x.IsDeleted
                                                     where x.ComboBox.Description == receivedBomDetail.BoxSizePrintingModeIdComboBoxItem.ComboBox.Description
                                                     select x.Id)
                                                   .FirstOrDefault();

            // A sheet that Decode flagged customer supplied keeps the flag; any other is reset to
            // the configured not-managed id.
            storedBomDetail.SheetAvailabilityId = receivedBomDetail.SheetAvailabilityId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:CustomerSupplied") ? receivedBomDetail.SheetAvailabilityId : AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:NotManaged");
            // The request and production quality ids are resolved by the quality parser on this
            // context.
            storedBomDetail.RequestQualityId = QualitySolmelioIOParser.GetId(receivedBomDetail.RequestQuality, dbContext);
            storedBomDetail.ProductionQualityId = QualitySolmelioIOParser.GetId(receivedBomDetail.ProductionQuality, dbContext);
            // Each of these helpers returns null for a missing lookup object, so the matching
            // nullable id is cleared rather than left as it was.
            storedBomDetail.FefcoBoxId = _getFefcoBoxId(receivedBomDetail.FefcoBox, dbContext);
            storedBomDetail.ProductCategoryId = _getProductCategoryId(receivedBomDetail.ProductCategory, dbContext);
            storedBomDetail.VatId = _getVatId(receivedBomDetail.Vat, dbContext);
            storedBomDetail.CertificationId = _getCertificationId(receivedBomDetail.Certification, dbContext);
            storedBomDetail.DeclarationId = _getDeclarationId(receivedBomDetail.Declaration, dbContext);
            storedBomDetail.ConaiId = _getConaiCodificationId(receivedBomDetail.ConaiCodification, dbContext);

            // The status goes through ChangeStatus, which gets the resolved status id and the Json
            // property serialization mode, instead of a plain id assignment.
            storedBomDetail.ChangeStatus(BomStatusSolmelioIOParser.GetId(receivedBomDetail.BomStatus, dbContext), CyroNor.IO.Framework.ConnectorDiary.EntityPropertiesSerialization.Json);
        }

        /// <summary>
        /// Works in three phases. First it inserts or updates the ScoreType records named by the
        /// received scores and saves. Then it removes every score type currently on the stored
        /// bill. Last it adds one new entry per received score, linked by the id of the score-type
        /// code, and saves again.
        /// </summary>
        private static void _setBomScoreTypes(Bom storedBom, Bom receivedBom, ErpDatabaseContainer dbContext)
        {
            // Duplicates collapse by code, and the first occurrence supplies the values. Example:
            // received scores with codes A, A and B update A once, using the first A's Description
            // and IsDefault, and B once. Every received score must have a ScoreType.
            foreach (ScoreType receivedScoreType in receivedBom.BomScoreTypes.GroupBy(x => x.ScoreType.Code).Select(x => x.First().ScoreType).ToList())
            {
                ScoreType storedScoreType = dbContext.ScoreTypes
                                                     .Where(x => x.Code == receivedScoreType.Code)
                                                     .Where(x => !x.IsDeleted)
                                                     .FirstOrDefault();

                // A new record is added to the set before its fields are filled; since it is
                // already tracked, those values are saved too.
                if (storedScoreType == null)
                {
                    storedScoreType = new ScoreType();

                    dbContext.ScoreTypes.Add(storedScoreType);
                }

                storedScoreType.Code = receivedScoreType.Code;
                storedScoreType.Description = receivedScoreType.Description;
                storedScoreType.IsDefault = receivedScoreType.IsDefault;
            }

            // This save is needed because the id queries further down go to the database, and
            // records that are only added to the context would not be found there.
            dbContext.SaveChanges();

            // The loop runs over a copy because the collection is changed inside it.
            foreach (BomScoreType storedBomScoreType in storedBom.BomScoreTypes.ToList())
            {
                storedBom.BomScoreTypes.Remove(storedBomScoreType);

                // Entries that are still only added are just taken out of the collection; entries
                // already in the database are also deleted through the set.
                if (dbContext.Entry(storedBomScoreType).State != EntityState.Added)
                {
                    dbContext.BomsScoreTypes.Remove(storedBomScoreType);
                }
            }

            foreach (BomScoreType receivedBomScoreType in receivedBom.BomScoreTypes)
            {
                // Gives 0 when no undeleted score type has the code.
                int scoreTypeId = dbContext.ScoreTypes
                                           .Where(x => x.Code == receivedBomScoreType.ScoreType.Code)
                                           .Where(x => !x.IsDeleted)
                                           .Select(x => x.Id)
                                           .FirstOrDefault();

                storedBom.BomScoreTypes.Add(new BomScoreType
                {
                    Value = receivedBomScoreType.Value,
                    OrientationId = receivedBomScoreType.OrientationId,
                    ScoreTypeId = scoreTypeId,
                });
            }

            // Saves the replaced score types. For a new bill this can already attach the bill to
            // the context, which is why Store checks the entry state before adding it.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// For a bill with IsNew set, builds components from the received routings and finds or
        /// creates their products. Otherwise it leaves the components unchanged and only runs the
        /// product lookups again, which can refresh Description3. In both cases the bill's
        /// ProductId ends up as the product of the first routing component.
        /// </summary>
        private static void _setBomComponents(Bom storedBom, Bom receivedBom, ErpDatabaseContainer dbContext, Customer invoiceCustomer = null)
        {
            if (storedBom.IsNew)
            {
                foreach (BomComponent receivedBomComponent in receivedBom.BomComponents)
                {
                    // The received machine is resolved first. A configured default machine
                    // replaces it only when its code matches an undeleted machine.
                    int machineId = MachineSolmelioIOParser.GetId(receivedBomComponent.BomRouting.Machine, dbContext);

                    //MACHINE
                    string defaultMachineCode = AppSettings.GetValue<string>("TrayAssembly.DefaultMachineCode");

                    if (!string.IsNullOrWhiteSpace(defaultMachineCode))
                    {
                        int defaultMachineCodeId = (from m in dbContext.Machines
                                                    where !m.IsDeleted
                                                    where m.Code == defaultMachineCode
                                                    select m.Id)
                                                   .FirstOrDefault();

                        // The query gives 0 when nothing matches, so 0 means keep the received
                        // machine.
                        if (!MathExtensions.IsNullOrZero(defaultMachineCodeId))
                        {
                            machineId = defaultMachineCodeId;
                        }
                    }

                    // The received in and out product groups are resolved to stored ids; the
                    // configured defaults may override them below.
                    int storedProductGroupInId = ProductGroupSolmelioIOParser.GetId(receivedBomComponent.BomRouting.ProductGroupIn, dbContext);

                    int storedProductGroupOutId = ProductGroupSolmelioIOParser.GetId(receivedBomComponent.BomRouting.ProductGroupOut, dbContext);

                    // The routing copies the received counts, sequence, pallet layout and flags,
                    // with the resolved machine and groups.
                    BomComponent bomComponent = new BomComponent
                    {
                        BomRouting = new BomRouting
                        {
                            MachineId = machineId,
                            NumberIn = receivedBomComponent.BomRouting.NumberIn,
                            NumberOut = receivedBomComponent.BomRouting.NumberOut,
                            Sequence = receivedBomComponent.BomRouting.Sequence,
                            ProductGroupIdIn = storedProductGroupInId,
                            ProductGroupIdOut = storedProductGroupOutId,
                            IsPalletWrapped = receivedBomComponent.BomRouting.IsPalletWrapped,
                            IsPalletStrapped = receivedBomComponent.BomRouting.IsPalletStrapped,
                            PalletOverallWidth = receivedBomComponent.BomRouting.PalletOverallWidth,
                            PalletOverallLength = receivedBomComponent.BomRouting.PalletOverallLength,
                            PalletOverallHeight = receivedBomComponent.BomRouting.PalletOverallHeight,
                            PalletSchema = receivedBomComponent.BomRouting.PalletSchema,
                            QuantityPerBundle = receivedBomComponent.BomRouting.QuantityPerBundle,
                            BundlesPerLayer = receivedBomComponent.BomRouting.BundlesPerLayer,
                            LayersPerPallet = receivedBomComponent.BomRouting.LayersPerPallet,
                            QuantityPerPallet = receivedBomComponent.BomRouting.QuantityPerPallet,
                            PalletTypeId = _getPalletTypeId(receivedBomComponent.BomRouting.PalletType, dbContext),
                        },
                        BomRoutingId = 00
                    };

                    //DEFAULT PRODUCT GROUP IN
                    string defaultProductGroupIN = AppSettings.GetValue<string>("TrayAssembly.DefaultBomRoutingMachineProductGroupIN_Code");

                    //DEFAULT PRODUCT GIUP OUT
                    string defaultProductGroupOUT = AppSettings.GetValue<string>("TrayAssembly.DefaultBomRoutingMachineProductGroupOUT_Code");

                    // Each default replaces its group only when its code matches a group, unlike
                    // Decode, which assigns even a 0. Example: the IN code matches id 12 and the
                    // OUT code is unset, so In becomes 12 and Out stays at the received group's
                    // id.
                    if (!string.IsNullOrWhiteSpace(defaultProductGroupOUT) || !string.IsNullOrWhiteSpace(defaultProductGroupIN))
                    {
                        int defaultProductGroupINCodeId = (from pg in dbContext.ProductGroups
                                                           where !pg.IsDeleted
                                                           where pg.Code == defaultProductGroupIN
                                                           select pg.Id)
                                                       .FirstOrDefault();

                        if (!MathExtensions.IsNullOrZero(defaultProductGroupINCodeId))
                        {
                            bomComponent.BomRouting.ProductGroupIdIn = defaultProductGroupINCodeId;
                        }

                        int defaultProductGroupOUTCodeId = (from pg in dbContext.ProductGroups
                                                            where !pg.IsDeleted
                                                            where pg.Code == defaultProductGroupOUT
                                                            select pg.Id)
                                                       .FirstOrDefault();

                        if (!MathExtensions.IsNullOrZero(defaultProductGroupOUTCodeId))
                        {
                            bomComponent.BomRouting.ProductGroupIdOut = defaultProductGroupOUTCodeId;
                        }
                    }

                    //CREO IL CARTONE!
                    if (bomComponent.BomRouting.ProductGroupIdIn != bomComponent.BomRouting.ProductGroupIdOut)
                    {
                        // The raw-material product, found or created in the in group, gets its own
                        // component that holds only a ProductId. It is added before the routing
                        // component.
                        BomComponent rawMaterialComponent = new BomComponent { ProductId = _createRawMaterialProduct(dbContext, storedBom, receivedBom, bomComponent.BomRouting.ProductGroupIdIn) };

                        storedBom.BomComponents.Add(rawMaterialComponent);
                    }

                    // Uses the out group of the routing, with the default applied above, to find or
                    // create the finished product.
                    bomComponent.ProductId = _getProductId(storedBom, receivedBom, bomComponent.BomRouting.ProductGroupIdOut, dbContext, invoiceCustomer);

                    // The routing component always follows any raw-material component added for
                    // it.
                    storedBom.BomComponents.Add(bomComponent);
                }
            }
            else
            {
                // The returned ids are discarded here. The calls only find or create the products
                // and apply the Description3 rule to them.
                foreach (BomComponent componentBom in storedBom.BomComponents)
                {
                    if (componentBom.BomRouting != null)
                    {
                        _getProductId(storedBom, receivedBom, componentBom.BomRouting.ProductGroupIdOut, dbContext, invoiceCustomer);

                        _createRawMaterialProduct(dbContext, storedBom, receivedBom, componentBom.BomRouting.ProductGroupIdIn);
                    }
                }
            }

            // Takes the ProductId of the first component that has a BomRoutingId; when there is
            // none, or its ProductId is null, the bill's ProductId becomes 0.
            storedBom.ProductId = storedBom.BomComponents
                                           .Where(x => x.BomRoutingId != null)
                                           .Select(x => x.ProductId)
                                           .FirstOrDefault() ?? 00;
        }

        /// <summary>
        /// Finds the undeleted product with the bill's code in a group with the same code as the
        /// given group, or creates it through _generateProduct, then saves and returns its id. The
        /// group id must exist, because its Code is read to build the query.
        /// </summary>
        private static int _createRawMaterialProduct(ErpDatabaseContainer dbContext, Bom storedBom, Bom receivedBom, int productGroupIN)
        {
            ProductGroup storedProductGroup = dbContext.ProductGroups.Where(x => x.Id == productGroupIN).FirstOrDefault();

            Product storedProduct = _generateProduct(dbContext.Products
                                                              .Where(x => x.Code == storedBom.Code)
                                                              .Where(x => x.ProductGroup.Code == storedProductGroup.Code)
                                                              .Where(x => !x.IsDeleted)
                                                              .FirstOrDefault(), storedBom, receivedBom, storedProductGroup, dbContext);

            // A product matched only by group code is pinned to this exact group id.
            storedProduct.ProductGroupId = productGroupIN;

            // A product that is still detached was just created by _generateProduct; a product
            // that was found is already tracked.
            if (dbContext.Entry(storedProduct).State == EntityState.Detached)
            {
                dbContext.Products.Add(storedProduct);
            }

            // Saving here gives a new product its database Id before the method returns it.
            dbContext.SaveChanges();

            return storedProduct.Id;
        }

        /// <summary>
        /// A missing pallet type gives a null id; otherwise the pallet type parser resolves it.
        /// </summary>
        private static int? _getPalletTypeId(PalletType palletType, ErpDatabaseContainer dbContext)
        {
            if (palletType == null)
            {
                return null;
            }

            return PalletTypeSolmelioIOParser.GetId(palletType, dbContext);
        }

        /// <summary>
        /// Finds or creates the finished product with the bill's code in the given group, sets its
        /// invoice customer when one was passed, saves and returns its id. The group id must exist.
        /// Unlike the raw-material path, ProductGroupId is not set again on a found product.
        /// </summary>
        private static int _getProductId(Bom storedBom, Bom receivedBom, int storedProductGroupId, ErpDatabaseContainer dbContext, Customer invoiceCustomer = null)
        {
            ProductGroup storedProductGroup = dbContext.ProductGroups.Where(x => x.Id == storedProductGroupId).FirstOrDefault();

            Product storedProduct = dbContext.Products
                                             .Where(x => x.Code == storedBom.Code)
                                             .Where(x => x.ProductGroup.Code == storedProductGroup.Code)
                                             .Where(x => !x.IsDeleted)
                                             .FirstOrDefault();

            storedProduct = _generateProduct(storedProduct, storedBom, receivedBom, storedProductGroup, dbContext);

            // Without an invoice customer parameter, the product's InvoiceCustomerId is left
            // unchanged.
            if (invoiceCustomer != null)
            {
                // The id Store resolved, or created, for the invoice customer.
                storedProduct.InvoiceCustomerId = storedBom.InvoiceCustomerId;
            }

            // Only a newly created product needs to be added to the set before saving.
            if (dbContext.Entry(storedProduct).State == EntityState.Detached)
            {
                dbContext.Products.Add(storedProduct);
            }

            dbContext.SaveChanges();

            return storedProduct.Id;
        }

        /// <summary>
        /// Creates a new product from the stored bill and detail when none was found, and then, for
        /// new and found products alike, may rewrite Description3. The dimensions are worked out on
        /// every call but only applied to a new product. Because new products copy ids such as
        /// VatId and QualityId from the stored detail, _setBomDetails must have run first.
        /// </summary>
        private static Product _generateProduct(Product storedProduct, Bom storedBom, Bom receivedBom, ProductGroup storedProductGroup, ErpDatabaseContainer dbContext)
        {
            //Raccordo parametri bom e parametri product.
            int product_Dimension1 = 0;
            int product_Dimension2 = 0;
            int product_Dimension3 = 0;

            // For a scrap sale the dimensions come from the piece, falling back to the sheet, and
            // the third dimension is 0; any other type uses the box width, length and height.
            if (storedBom.Type == BomType.ScrapSale)
            {
                // Example: PieceWidth 0 and SheetWidth 1200 give Dimension1 = 1200; PieceWidth 300
                // gives 300.
                product_Dimension1 = !MathExtensions.IsNullOrZero(storedBom.BomDetail.PieceWidth) ? storedBom.BomDetail.PieceWidth : storedBom.BomDetail.SheetWidth;
                product_Dimension2 = !MathExtensions.IsNullOrZero(storedBom.BomDetail.PieceLength) ? storedBom.BomDetail.PieceLength : storedBom.BomDetail.SheetLength;
                product_Dimension3 = 0;
            }
            else
            {
                product_Dimension1 = storedBom.BomDetail.BoxWidth;
                product_Dimension2 = storedBom.BomDetail.BoxLength;
                product_Dimension3 = storedBom.BomDetail.BoxHeight;
            }

            //CREO IL PRODOTTO!
            if (storedProduct == null)
            {
                // The product takes its code and external code from the bill and its descriptions
                // from the received product, while grammage and standard price start at 0. The
                // measure units come from the product group, and the quality, CONAI,
                // certification, declaration, category and VAT ids come from the stored detail.
                storedProduct = new Product();
                storedProduct.ProductGroupId = storedProductGroup.Id;
                storedProduct.Code = storedBom.Code;
                storedProduct.ExternalCode = storedBom.Code;
                storedProduct.Description1 = receivedBom.Product.Description1;
                storedProduct.Description2 = receivedBom.Product.Description2;
                storedProduct.Description3 = receivedBom.Product.Description3;
                storedProduct.Dimension1 = product_Dimension1;
                storedProduct.Dimension2 = product_Dimension2;
                storedProduct.Dimension3 = product_Dimension3;
                storedProduct.VatId = storedBom.BomDetail.VatId;
                storedProduct.StatusId = ProductStatusSolmelioIOParser.GetId(receivedBom.Product.ProductStatus, dbContext);
                storedProduct.Grammage = 0;
                storedProduct.MainMeasureUnitId = storedProductGroup.MainMeasureUnitId;
                storedProduct.AlternativeMeasureUnitId = storedProductGroup.AlternativeMeasureUnitId;
                storedProduct.StandardPrice = 0;
                storedProduct.QualityId = storedBom.BomDetail.ProductionQualityId;
                storedProduct.RequestQualityId = storedBom.BomDetail.RequestQualityId;
                storedProduct.ConaiId = storedBom.BomDetail.ConaiId;
                storedProduct.ConaiWeight = storedBom.BomDetail.ConaiWeight;
                storedProduct.CertificationId = storedBom.BomDetail.CertificationId;
                storedProduct.DeclarationId = storedBom.BomDetail.DeclarationId;
                storedProduct.ProductCategoryId = storedBom.BomDetail.ProductCategoryId;
                storedProduct.MinimumProductionOrderQuantity = storedBom.BomDetail.MinimumProductionOrderQuantity;
                storedProduct.SalesRollSize = storedBom.BomDetail.SalesRollSize;

                // In tray assembly mode, when ShouldInheritProductDescription3 is off, a new
                // product gets a fixed placeholder as Description1 and an empty Description2.
                if (TrayAssemblyHelper.IsTrayAssembly && !AppSettings.GetValue<bool>("TrayAssembly.ShouldInheritProductDescription3"))
                {
                    storedProduct.Description1 = "Da Completare";
                    storedProduct.Description2 = string.Empty;
                }
            }

            // Under the same condition, every product, found ones included, gets Description3 set
            // to the received Description1, a space and Description2, cut to 100 characters.
            // Example: "Box" and "Brown" give "Box Brown"; a null Description2 counts as empty in
            // the concatenation and gives "Box ".
            if (TrayAssemblyHelper.IsTrayAssembly && !AppSettings.GetValue<bool>("TrayAssembly.ShouldInheritProductDescription3"))
            {
                storedProduct.Description3 = (receivedBom.Product.Description1 + " " + receivedBom.Product.Description2).Left(100);
            }

            return storedProduct;
        }

        /// <summary>
        /// A missing FEFCO box gives a null id; otherwise the FEFCO parser resolves it.
        /// </summary>
        private static int? _getFefcoBoxId(FefcoBox fefcoBox, ErpDatabaseContainer dbContext)
        {
            if (fefcoBox == null)
            {
                return null;
            }

            return FefcoBoxSolmelioIOParser.GetId(fefcoBox, dbContext);
        }

        /// <summary>
        /// A missing product category gives a null id; otherwise the category parser resolves it.
        /// </summary>
        private static int? _getProductCategoryId(ProductCategory productCategory, ErpDatabaseContainer dbContext)
        {
            if (productCategory == null)
            {
                return null;
            }

            return ProductCategorySolmelioIOParser.GetId(productCategory, dbContext);
        }

        /// <summary>
        /// A missing VAT gives a null id; otherwise the VAT parser resolves it.
        /// </summary>
        private static int? _getVatId(Vat vat, ErpDatabaseContainer dbContext)
        {
            if (vat == null)
            {
                return null;
            }

            return VatSolmelioIOParser.GetId(vat, dbContext);
        }

        /// <summary>
        /// A missing certification gives a null id; otherwise the certification parser resolves it.
        /// </summary>
        private static int? _getCertificationId(Certification certification, ErpDatabaseContainer dbContext)
        {
            if (certification == null)
            {
                return null;
            }

            return CertificationSolmelioIOParser.GetId(certification, dbContext);
        }

        /// <summary>
        /// A missing declaration gives a null id; otherwise the declaration parser resolves it.
        /// </summary>
        private static int? _getDeclarationId(Declaration declaration, ErpDatabaseContainer dbContext)
        {
            if (declaration == null)
            {
                return null;
            }

            return DeclarationSolmelioIOParser.GetId(declaration, dbContext);
        }

        /// <summary>
        /// A missing CONAI codification gives a null id; otherwise the CONAI parser resolves it.
        /// </summary>
        private static int? _getConaiCodificationId(ConaiCodification conaiCodification, ErpDatabaseContainer dbContext)
        {
            if (conaiCodification == null)
            {
                return null;
            }

            return ConaiSolmelioIOParser.GetId(conaiCodification, dbContext);
        }
    }
}
