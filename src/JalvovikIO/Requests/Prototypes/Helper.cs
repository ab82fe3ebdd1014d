/*
 * Keeps local prototypes and their Bom in step with a remote API reached through JalvovikIOClient,
 * in both directions, with the remote uuid stored locally as a "jalvovikio_uuid" additional field
 * on the Prototype table. Outbound, CreateOrUpdate looks up that uuid, builds a PrototypeDTO from
 * the prototype, its Bom detail, latest validation log, additional fields and routed components,
 * posts it, and stores the uuid from the response. Inbound, SavePrototypeFrom resolves the uuid to
 * an existing prototype or builds a new one, then runs four setter helpers in a fixed order before
 * one SaveChanges and a separate uuid store. Each lookup and store helper opens its own database
 * context, so the uuid mapping is read and written apart from the context that saves the
 * prototype.
 */
using CyroNor.JalvovikIO.DTOs.Prototypes;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace CyroNor.JalvovikIO.Requests.Prototypes
{
    public class Helper
    {
        /// <summary>
        /// Read from AppSettings on every access and not cached. Nothing in this class checks it,
        /// so callers decide whether a sync runs.
        /// </summary>
        public static bool ShouldSyncPrototypes
        {
            get { return AppSettings.GetValue<bool>("CyroNor.JalvovikIO.ShouldSyncPrototypes"); }
        }

        public static async Task CreateOrUpdate(int prototypeId)
        {
            // Without a stored uuid the post goes to the base route. With one it goes to the
            // update route, for example uuid "abc" gives the base route plus "/update/uuid/abc".
            string uri = RoutesManager.Prototypes;

            string uuid = await _getUuidFromId(prototypeId);
            if (!string.IsNullOrEmpty(uuid))
            {
                uri = uri + "/update/uuid/" + uuid;
            }

            var request = new RestRequest(uri, Method.Post);

            PrototypeDTO body;
            // Any build failure, including First throwing when no prototype has this id, is
            // rethrown as "Error Building Body" with only the original message kept in the inner
            // exception.
            try
            {
                body = await _buildBody(prototypeId);
            }
            catch (Exception ex)
            {
                throw new Exception("Error Building Body", new Exception(ex.Message));
            }

            request.AddJsonBody(body);

            var response = await JalvovikIOClient.Get().ExecuteAsync<PrototypeDTOResponse>(request);

            // Conflict is accepted along with OK and Created, so a conflict response with a
            // parsable body still updates the stored uuid. Any other status throws with the status
            // code, raw content and description.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.Conflict)
            {
                throw new Exception("Api Error", new Exception($"{response.StatusCode} - {response.Content} {response.StatusDescription}"));
            }

            // The uuid is stored only when the body was parsed. A response without Data throws
            // "Response Data Error" even after OK or Created, and nothing is stored.
            if (response.Data != null)
            {
                await _storeUuid(prototypeId, response.Data.uuid);
            }

            if (response.Data == null)
            {
                throw new Exception("Response Data Error", new Exception($"{response.StatusCode}"));
            }
        }

        /// <summary>
        /// Returns the stored remote uuid, or null when there is no live field or its value is
        /// empty. CreateOrUpdate uses it to choose the route, and _buildBody uses it for the father
        /// link.
        /// </summary>
        public static async Task<string> _getUuidFromId(int prototypeId)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                // If several live fields match, FirstOrDefaultAsync takes one of them with no
                // ordering applied.
                string uuid = await dbContext.AdditionalFields.Where(x => x.AdditionalFieldDefinition.Name == "jalvovikio_uuid" && x.AdditionalFieldDefinition.Table.EntityName == "Prototype" && !x.IsDeleted && x.RecordId == prototypeId).Select(x => x.Value).FirstOrDefaultAsync();

                if (!string.IsNullOrEmpty(uuid))
                {
                    return uuid;
                }

                return null;
            }
        }

        /// <summary>
        /// Reverse of _getUuidFromId. It maps a remote uuid back to a local prototype id.
        /// </summary>
        public static async Task<int?> _getIdFromUuid(string uuid)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                int prototypeId = await dbContext.AdditionalFields.Where(x => x.AdditionalFieldDefinition.Name == "jalvovikio_uuid" && x.AdditionalFieldDefinition.Table.EntityName == "Prototype" && !x.IsDeleted && x.Value == uuid).Select(x => x.RecordId).FirstOrDefaultAsync();

                // FirstOrDefaultAsync yields 0 when no field matches, and 0 becomes null, so
                // callers see "not found". A record id of 0 would also read as not found.
                if (!((int?)prototypeId).IsNullOrZero())
                {
                    return prototypeId;
                }

                return null;
            }
        }

        /// <summary>
        /// Upserts the single "jalvovikio_uuid" additional field for a prototype. If the field
        /// definition for the Prototype table does not exist yet, it is created on first use.
        /// </summary>
        private static async Task _storeUuid(int prototypeId, string uuid)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                // When a live mapping field already exists, only its value is replaced below.
                var additionalField = dbContext.AdditionalFields.Where(x => x.AdditionalFieldDefinition.Name == "jalvovikio_uuid" && x.AdditionalFieldDefinition.Table.EntityName == "Prototype" && !x.IsDeleted && x.RecordId == prototypeId).FirstOrDefault();

                if (additionalField == null)
                {
                    var fieldDefinition = dbContext.AdditionalFieldDefinitions.Where(x => x.Name == "jalvovikio_uuid" && x.Table.EntityName == "Prototype" && !x.IsDeleted).FirstOrDefault();

                    if (fieldDefinition == null)
                    {
                        // FirstOrDefault gives 0 when no Prototype table row exists.
                        int tableId = dbContext.Tables.Where(x => x.EntityName == "Prototype").Select(x => x.Id).FirstOrDefault();
                        // The new definition goes after the highest Sequence among live Prototype
                        // definitions. DefaultIfEmpty(-1) makes the first one 0, and existing
                        // sequences 0, 1 and 4 give 5.
                        int nextSequenceNumber = dbContext.AdditionalFieldDefinitions.Where(x => x.Table.EntityName == "Prototype" && !x.IsDeleted).Select(x => x.Sequence).DefaultIfEmpty(-1).Max() + 1;

                        fieldDefinition = new AdditionalFieldDefinition
                        {
                            TableId = tableId,
                            Name = "jalvovikio_uuid",
                            Description = "jalvovikio_uuid",
                            FieldType = "nvarchar(200)",
                            Sequence = nextSequenceNumber,
                            ShouldSync = false
                        };
                    }

                    // The literal "uuid" value never reaches the database, because Value is
                    // overwritten with the real uuid before SaveChanges.
                    additionalField = new AdditionalField
                    {
                        RecordId = prototypeId,
                        Value = "uuid",
                    };

                    // An existing definition has a nonzero Id and is linked by foreign key. A
                    // definition built just above has Id 0, so it is linked through the navigation
                    // property, and adding the field makes Entity Framework insert the definition
                    // with it.
                    if (!((int?)fieldDefinition.Id).IsNullOrZero())
                    {
                        additionalField.AdditionalFieldDefinitionId = fieldDefinition.Id;
                    }
                    else
                    {
                        additionalField.AdditionalFieldDefinition = fieldDefinition;
                    }

                    dbContext.AdditionalFields.Add(additionalField);
                }

                additionalField.Value = uuid;

                // One SaveChanges writes the new definition, the new field or the changed value
                // together.
                dbContext.SaveChanges();
            }
        }

        private static async Task<PrototypeDTO> _buildBody(int id)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                // Bom, BomDetail, BomComponents, BomRouting and AdditionalFieldDefinition are
                // reached through navigation properties without Include. With lazy loading on,
                // each first access queries the database, so the whole DTO must be built before
                // the using block disposes the context.
                dbContext.Configuration.LazyLoadingEnabled = true;

                // First throws InvalidOperationException for an unknown id, and CreateOrUpdate
                // reports that as "Error Building Body".
                var prototype = dbContext.Prototypes.Where(x => x.Id == id).First();

                // Convert.ToInt32 on the decimal quantities rounds to the nearest integer with
                // ties to even, so 12.5 goes out as 12 and 13.5 as 14. The inbound path converts
                // these ints back to decimal exactly.
                var prototypeDTO = new PrototypeDTO()
                {
                    code = prototype.Code,
                    description1 = prototype.Description1,
                    customerId = prototype.CustomerId,
                    destinationId = prototype.Bom.BomDetail.DestinationId,
                    typeId = prototype.PrototypeTypeId,
                    businessUnitId = prototype.Bom.BomDetail.BusinessUnitId,
                    fluteDefinitionId = prototype.FluteDefinitionId,
                    orderQuantity = prototype.RequestedQuantity != null ? Convert.ToInt32(prototype.RequestedQuantity) : (int?)null,
                    testQuantity = prototype.SampleQuantity != null ? Convert.ToInt32(prototype.SampleQuantity) : (int?)null,
                    isDeleted = prototype.IsDeleted,
                    stateId = prototype.SampleStatusId,
                    stateDestinationId = prototype.DestinationId
                };

                // A null or zero FatherPrototypeId means no father. A father that has no stored
                // uuid leaves fatherUuid null.
                if (!prototype.FatherPrototypeId.IsNullOrZero())
                {
                    prototypeDTO.fatherUuid = await _getUuidFromId((int)prototype.FatherPrototypeId);
                }

                // Only the latest live validation log is read.
                var validationLog = dbContext.PrototypeValidationLogs.Where(x => x.PrototypeId == prototype.Id && !x.IsDeleted).OrderByDescending(x => x.Id).FirstOrDefault();

                if (validationLog != null)
                {
                    // Log status 2 maps to "draft", 3 to "validated" or "converted", 0 and 1 to
                    // "rejected", and any other value to "draft". Inbound, _setPrototypeProperties
                    // writes 3 for "validated" or "converted" and 1 for "rejected", so a log with
                    // status 0 comes back as 1.
                    switch (validationLog.Status)
                    {
                        case 2:
                            prototypeDTO.validationStatus = "draft";
                            break;
                        case 3:
                            prototypeDTO.validationStatus = "validated";
                            // "converted" means at least one live Bom has OriginalBomId equal to
                            // this prototype's BomId.
                            var hasRelatedBom = dbContext.Boms.Where(x => x.OriginalBomId == prototype.BomId && !x.IsDeleted).Any();
                            if (hasRelatedBom)
                            {
                                prototypeDTO.validationStatus = "converted";
                            }
                            break;
                        case 0:
                        case 1:
                            prototypeDTO.validationStatus = "rejected";
                            break;
                        default:
                            prototypeDTO.validationStatus = "draft";
                            break;
                    }
                    // The note is sent for every status. With no live log, both validationStatus
                    // and validationNote stay unset.
                    prototypeDTO.validationNote = validationLog.Note;
                }

                // Box, sheet, piece and pallet measures go out as stored. Inbound they are cast to
                // int, which drops any fraction.
                var row = new PrototypeRowDTO()
                {
                    requestedQuality = prototype.Bom.BomDetail.RequestQualityId,
                    productionQuality = prototype.Bom.BomDetail.ProductionQualityId,
                    fluteDefinitionId = prototype.FluteDefinitionId,
                    outerlinerId = prototype.OuterlinerId,
                    lastInnerlinerId = prototype.LastInnerlinerId,
                    isWaterproof = prototype.IsWaterproof,
                    boxWidth = prototype.Bom.BomDetail.BoxWidth,
                    boxLength = prototype.Bom.BomDetail.BoxLength,
                    boxHeight = prototype.Bom.BomDetail.BoxHeight,
                    boxInternalWidth = prototype.Bom.BomDetail.BoxInternalWidth,
                    boxInternalLength = prototype.Bom.BomDetail.BoxInternalLength,
                    boxInternalHeight = prototype.Bom.BomDetail.BoxInternalHeight,
                    sheetWidth = prototype.Bom.BomDetail.SheetWidth,
                    sheetLength = prototype.Bom.BomDetail.SheetLength,
                    toolWidth = prototype.Bom.BomDetail.ToolWidth,
                    toolLength = prototype.Bom.BomDetail.ToolLength,
                    pieceWidth = prototype.Bom.BomDetail.PieceWidth,
                    pieceLength = prototype.Bom.BomDetail.PieceLength,
                    bagFoldedHeight = prototype.Bom.BomDetail.BagFoldedHeight != null ? prototype.Bom.BomDetail.BagFoldedHeight : (decimal?)null,
                    finishingId = prototype.Bom.BomDetail.FinishingId,
                    isGeneric = prototype.Bom.IsGeneric,
                    certificationId = prototype.Bom.BomDetail.CertificationId,
                    declarationId = prototype.Bom.BomDetail.DeclarationId,
                    fefcoBoxId = prototype.Bom.BomDetail.FefcoBoxId,
                    productCategoryId = prototype.Bom.BomDetail.ProductCategoryId,
                    conaiId = prototype.Bom.BomDetail.ConaiId,
                    conaiWeight = prototype.Bom.BomDetail.ConaiWeight,
                    m2Conai = prototype.Bom.BomDetail.M2Conai,
                    ect = prototype.Bom.BomDetail.Ect,
                    flatCrush = prototype.Bom.BomDetail.FlatCrush,
                    bctStacksPerPallet = prototype.Bom.BomDetail.BctStacksPerPallet,
                    cobb = prototype.Bom.BomDetail.Cobb,
                    qualityCode = prototype.Bom.BomDetail.QualityCode,
                    recicledPercent = prototype.Bom.BomDetail.RecicledPercent,
                    contentWeightKg = prototype.Bom.BomDetail.ContentWeightKg,
                    bctMultiplier = prototype.Bom.BomDetail.BctMultiplier,
                    bct = prototype.Bom.BomDetail.Bct,
                    isCqNeeded = prototype.Bom.BomDetail.IsCqNeeded,
                    palletTypeId = prototype.PalletTypeId,
                    palletOverallWidth = prototype.PalletOverallWidth != null ? prototype.PalletOverallWidth : (decimal?)null,
                    palletOverallLength = prototype.PalletOverallLength != null ? prototype.PalletOverallLength : (decimal?)null,
                    palletOverallHeight = prototype.PalletOverallHeight != null ? prototype.PalletOverallHeight : (decimal?)null,
                    quantityPerBundle = prototype.QuantityPerBundle,
                    bundlesPerLayer = prototype.BundlesPerLayer,
                    layersPerPallet = prototype.LayersPerPallet,
                    quantityPerPallet = prototype.QuantityPerPallet,
                    wrappingTypeId = prototype.WrappingTypeId,
                    strappingTypeId = prototype.StrappingTypeId,
                    paintsNumber = prototype.Bom.BomDetail.PaintsNumber,
                    paintCoverage = prototype.Bom.BomDetail.PaintCoverage,
                    m2Paint = prototype.Bom.BomDetail.M2Paint,
                    inksNumber = prototype.Bom.BomDetail.InksNumber,
                    inkCoverage = prototype.Bom.BomDetail.InkCoverage,
                    m2Ink = prototype.Bom.BomDetail.M2Ink,
                    cutterPurchaseCost = prototype.Bom.BomDetail.CutterPurchaseCost,
                    cutterBudgetQuantity = prototype.Bom.BomDetail.CutterBudgetQuantity != null ? Convert.ToInt32(prototype.Bom.BomDetail.CutterBudgetQuantity) : (int?)null,
                    gluePoints = prototype.Bom.BomDetail.GluePoints,
                    stereoPurchaseCost = prototype.Bom.BomDetail.StereoPurchaseCost,
                    stereoBudgetQuantity = prototype.Bom.BomDetail.StereoBudgetQuantity != null ? Convert.ToInt32(prototype.Bom.BomDetail.StereoBudgetQuantity) : (int?)null,
                    productionCostPerUnit = prototype.Bom.BomDetail.ProductionCostPerUnit,
                    printingMode = prototype.PrintingMode,
                    isPalletWrapped = prototype.IsPalletWrapped,
                    isPalletStrapped = prototype.IsPalletStrapped,
                };

                // The DTO always carries exactly one row, and SavePrototypeFrom reads back only
                // the first row.
                prototypeDTO.rows = new List<PrototypeRowDTO> { row };

                // The uuid mapping field is left out so it never travels as ordinary data. Null
                // and empty values are skipped.
                var additionalFields = dbContext.AdditionalFields.Where(x => x.RecordId == prototype.Id && x.AdditionalFieldDefinition.Table.EntityName == "Prototype" && x.AdditionalFieldDefinition.Name != "jalvovikio_uuid" && !x.IsDeleted && x.Value != null && x.Value != "").ToList();

                // Keys are definition names. Two live fields with the same definition name make
                // ToDictionary throw ArgumentException.
                prototypeDTO.additionalFields = additionalFields.ToDictionary(x => x.AdditionalFieldDefinition.Name, x => (object)x.Value);

                var machinesDTO = new List<PrototypeRowMachineDTO>();
                // Only live components that have a routing become machine entries. Each entry's id
                // is the component id, and machineId comes from the routing.
                foreach (var bomComponent in prototype.Bom.BomComponents.Where(x => !x.IsDeleted && x.BomRoutingId != null))
                {
                    var machine = new PrototypeRowMachineDTO()
                    {
                        id = bomComponent.Id,
                        machineId = bomComponent.BomRouting.MachineId,
                        sequence = bomComponent.BomRouting.Sequence,
                        inValue = bomComponent.BomRouting.NumberIn,
                        outValue = bomComponent.BomRouting.NumberOut,
                    };
                    machinesDTO.Add(machine);
                }

                // The row is already in prototypeDTO.rows, and this assigns machines on that same
                // object, so the list sees it.
                row.machines = machinesDTO;

                return prototypeDTO;
            }
        }

        public static async Task<int> SavePrototypeFrom(PrototypeSocketDTO prototypeDTO)
        {
            // Only the first row is used. First throws InvalidOperationException when rows is
            // empty.
            var prototypeRowDTO = prototypeDTO.rows.First();

            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                Prototype prototype = null;
                // The uuid lookup uses its own context, and a null or zero result sends the save
                // down the new-prototype path.
                int? existentId = await _getIdFromUuid(prototypeDTO.uuid);
                if (!existentId.IsNullOrZero())
                {
                    // The includes load the Bom detail, score types, components and routings that
                    // the setters change or soft-delete. FirstAsync throws if the mapped prototype
                    // no longer exists.
                    prototype = await dbContext.Prototypes.Where(x => x.Id == existentId.Value).Include("Bom.BomDetail")
                               .Include("Bom.BomScoreTypes")
                               .Include("Bom.BomComponents.BomRouting")
                               .FirstAsync();
                }

                if (prototype == null)
                {
                    // A new prototype gets an empty Bom and BomDetail so the setters can assign
                    // nested properties without null checks.
                    prototype = new Prototype
                    {
                        Bom = new Bom()
                        {
                            BomDetail = new BomDetail()
                        }
                    };
                }

                // The order matters. The Bom step sets a default SheetAvailabilityId and ConaiId
                // for a new Bom, and the machines step may then replace SheetAvailabilityId. The
                // quality fields copied onto the prototype in the first step are the raw DTO
                // values, before the Bom step's fallback.
                await _setPrototypeProperties(dbContext, prototype, prototypeDTO, prototypeRowDTO);

                await _setPrototypeBomProperties(dbContext, prototype, prototypeDTO, prototypeRowDTO);

                await _setPrototypeBomMachinesProperties(dbContext, prototype, prototypeDTO, prototypeRowDTO);

                // Runs last. For a new prototype Id is still 0 at this point, so the
                // existing-field query finds nothing for it.
                await _setPrototypeAdditionalFields(dbContext, prototype, prototypeDTO);

                // A prototype loaded through this context is already tracked. Only a newly built
                // one is Detached, and adding it also adds its Bom graph.
                if (dbContext.Entry(prototype).State == System.Data.Entity.EntityState.Detached)
                {
                    dbContext.Prototypes.Add(prototype);
                }
                // After SaveChanges a new prototype carries its database-generated Id, which the
                // uuid store needs.
                if (dbContext.SaveChanges() != -1)
                {
                    // The mapping is written through a second context and a second SaveChanges,
                    // after the prototype is saved. If that store fails, the uuid stays unmapped,
                    // and the next sync with it takes the new-prototype path.
                    await _storeUuid(prototype.Id, prototypeDTO.uuid);
                }

                return prototype.Id;
            }
        }

        private static async Task _setPrototypeProperties(ErpDatabaseContainer dbContext, Prototype prototype, PrototypeDTO prototypeDTO, PrototypeRowDTO prototypeRowDTO)
        {
            // A null fatherUuid leaves the current father untouched. A uuid with no local mapping
            // sets FatherPrototypeId to null.
            if (prototypeDTO.fatherUuid != null)
            {
                prototype.FatherPrototypeId = await _getIdFromUuid(prototypeDTO.fatherUuid);
            }

            // The creation date is set only for new prototypes and is never changed by a later
            // sync.
            if (prototype.IsNew)
            {
                prototype.Date = DateTime.Today;
            }

            prototype.Code = prototypeDTO.code;
            prototype.Description1 = prototypeDTO.description1;
            // .Value throws InvalidOperationException when customerId or typeId is missing, which
            // aborts the save before anything is written.
            prototype.CustomerId = prototypeDTO.customerId.Value;
            prototype.PrototypeTypeId = prototypeDTO.typeId.Value;
            prototype.FluteDefinitionId = prototypeDTO.fluteDefinitionId;
            prototype.RequestedQuantity = prototypeDTO.orderQuantity != null ? (decimal)prototypeDTO.orderQuantity : (decimal?)null;
            prototype.SampleQuantity = prototypeDTO.testQuantity != null ? (decimal)prototypeDTO.testQuantity : (decimal?)null;
            // Missing booleans are stored as false.
            prototype.IsDeleted = prototypeDTO.isDeleted ?? false;
            prototype.SampleStatusId = prototypeDTO.stateId;
            prototype.DestinationId = prototypeDTO.stateDestinationId;
            prototype.PrintingMode = prototypeRowDTO.printingMode;
            // These quality ids are copied before the Bom step's fallback, so the prototype can
            // hold null or 0 while BomDetail gets the fallback quality.
            prototype.ProductionQualityId = prototypeRowDTO.productionQuality;
            prototype.QualityId = prototypeRowDTO.requestedQuality;
            prototype.OuterlinerId = prototypeRowDTO.outerlinerId;
            prototype.LastInnerlinerId = prototypeRowDTO.lastInnerlinerId;
            prototype.IsWaterproof = prototypeRowDTO.isWaterproof ?? false;
            prototype.PalletTypeId = prototypeRowDTO.palletTypeId;
            // The int cast truncates toward zero, so 1200.9 is stored as 1200.
            prototype.PalletOverallWidth = prototypeRowDTO.palletOverallWidth != null ? (int)prototypeRowDTO.palletOverallWidth : (int?)null;
            prototype.PalletOverallLength = prototypeRowDTO.palletOverallLength != null ? (int)prototypeRowDTO.palletOverallLength : (int?)null;
            prototype.PalletOverallHeight = prototypeRowDTO.palletOverallHeight != null ? (int)prototypeRowDTO.palletOverallHeight : (int?)null;
            prototype.BundlesPerLayer = prototypeRowDTO.bundlesPerLayer;
            prototype.LayersPerPallet = prototypeRowDTO.layersPerPallet;
            prototype.QuantityPerPallet = prototypeRowDTO.quantityPerPallet;
            prototype.QuantityPerBundle = prototypeRowDTO.quantityPerBundle;
            prototype.IsPalletStrapped = prototypeRowDTO.isPalletStrapped ?? false;
            prototype.StrappingTypeId = prototypeRowDTO.strappingTypeId;
            prototype.IsPalletWrapped = prototypeRowDTO.isPalletWrapped ?? false;
            prototype.WrappingTypeId = prototypeRowDTO.wrappingTypeId;

            // Each non-draft sync appends a new log entry and never edits an older one. A converted
            // prototype is a validated one whose Bom has been converted. Other statuses leave
            // Status at its default value.
            if (prototypeDTO.validationStatus != "draft")
            {
                var validationLog = new PrototypeValidationLog();
                switch (prototypeDTO.validationStatus)
                {
                    case "validated":
                    case "converted":
                        validationLog.Status = 3;
                        break;
                    case "rejected":
                        validationLog.Status = 1;
                        break;
                }

                // Stamped with local time and UserId 0, like the Bom status history entry made for
                // a new Bom.
                validationLog.Date = DateTime.Now;
                validationLog.Note = prototypeDTO.validationNote;
                validationLog.UserId = 0;
                // Added through the navigation collection, so it is saved with the prototype.
                // Because "draft" adds no entry, _buildBody keeps reporting the previous latest
                // log's status after a remote switch back to draft.
                prototype.PrototypeValidationLogs.Add(validationLog);
            }
        }

        private static async Task _setPrototypeBomProperties(ErpDatabaseContainer dbContext, Prototype prototype, PrototypeDTO prototypeDTO, PrototypeRowDTO prototypeRowDTO)
        {
            // Every synced Bom is linked to the product with code "SolmelioPrototype". If that product
            // does not exist, the link is null.
            prototype.Bom.Product = await dbContext.Products.Where(x => x.Code == "SolmelioPrototype").FirstOrDefaultAsync();
            prototype.Bom.Code = prototypeDTO.code;
            prototype.Bom.IsGeneric = prototypeRowDTO.isGeneric ?? false;
            prototype.Bom.BomDetail.BusinessUnitId = prototypeDTO.businessUnitId;
            // A missing value becomes 0 and a fraction is dropped, so 305.6 is stored as 305.
            prototype.Bom.BomDetail.BoxWidth = (int)(prototypeRowDTO.boxWidth ?? 0);
            prototype.Bom.BomDetail.BoxLength = (int)(prototypeRowDTO.boxLength ?? 0);
            prototype.Bom.BomDetail.BoxHeight = (int)(prototypeRowDTO.boxHeight ?? 0);
            prototype.Bom.BomDetail.BoxInternalWidth = (int)(prototypeRowDTO.boxInternalWidth ?? 0);
            prototype.Bom.BomDetail.BoxInternalLength = (int)(prototypeRowDTO.boxInternalLength ?? 0);
            prototype.Bom.BomDetail.BoxInternalHeight = (int)(prototypeRowDTO.boxInternalHeight ?? 0);
            prototype.Bom.BomDetail.SheetWidth = (int)(prototypeRowDTO.sheetWidth ?? 0);
            prototype.Bom.BomDetail.SheetLength = (int)(prototypeRowDTO.sheetLength ?? 0);
            // Computed from the truncated integer sides in decimal arithmetic, so 1200 and 800
            // give 1200 × 800 / 1000000 = 0.96.
            prototype.Bom.BomDetail.M2Sheet = (decimal)prototype.Bom.BomDetail.SheetWidth * (decimal)prototype.Bom.BomDetail.SheetLength / 1000000;
            prototype.Bom.BomDetail.PieceWidth = (int)(prototypeRowDTO.pieceWidth ?? 0);
            prototype.Bom.BomDetail.PieceLength = (int)(prototypeRowDTO.pieceLength ?? 0);
            // Same formula for the piece, so 400 and 250 give 0.1.
            prototype.Bom.BomDetail.M2Unit = (decimal)prototype.Bom.BomDetail.PieceWidth * (decimal)prototype.Bom.BomDetail.PieceLength / 1000000;
            prototype.Bom.BomDetail.CertificationId = prototypeRowDTO.certificationId;
            prototype.Bom.BomDetail.DeclarationId = prototypeRowDTO.declarationId;

            prototype.Bom.BomDetail.FefcoBoxId = prototypeRowDTO.fefcoBoxId;
            prototype.Bom.BomDetail.ProductCategoryId = prototypeRowDTO.productCategoryId;
            // Some numeric fields fall back to 0 when missing, while the others keep null.
            prototype.Bom.BomDetail.ContentWeightKg = prototypeRowDTO.contentWeightKg ?? 0;
            prototype.Bom.BomDetail.PaintsNumber = prototypeRowDTO.paintsNumber;
            prototype.Bom.BomDetail.PaintCoverage = prototypeRowDTO.paintCoverage;
            prototype.Bom.BomDetail.M2Paint = prototypeRowDTO.m2Paint;
            prototype.Bom.BomDetail.InksNumber = prototypeRowDTO.inksNumber;
            prototype.Bom.BomDetail.InkCoverage = prototypeRowDTO.inkCoverage;
            prototype.Bom.BomDetail.M2Ink = prototypeRowDTO.m2Ink;
            prototype.Bom.BomDetail.CutterPurchaseCost = prototypeRowDTO.cutterPurchaseCost;
            prototype.Bom.BomDetail.CutterBudgetQuantity = prototypeRowDTO.cutterBudgetQuantity != null ? (decimal)prototypeRowDTO.cutterBudgetQuantity : (decimal?)null;
            prototype.Bom.BomDetail.GluePoints = prototypeRowDTO.gluePoints;
            prototype.Bom.BomDetail.StereoPurchaseCost = prototypeRowDTO.stereoPurchaseCost;
            prototype.Bom.BomDetail.StereoBudgetQuantity = prototypeRowDTO.stereoBudgetQuantity != null ? (decimal)prototypeRowDTO.stereoBudgetQuantity : (decimal?)null;
            prototype.Bom.BomDetail.ProductionCostPerUnit = prototypeRowDTO.productionCostPerUnit;
            prototype.Bom.BomDetail.BctMultiplier = prototypeRowDTO.bctMultiplier;
            prototype.Bom.BomDetail.Bct = prototypeRowDTO.bct;
            prototype.Bom.BomDetail.Ect = prototypeRowDTO.ect;
            // For a new Bom this value is replaced further down by the default Conai codification.
            prototype.Bom.BomDetail.ConaiId = prototypeRowDTO.conaiId;
            prototype.Bom.BomDetail.M2Conai = prototypeRowDTO.m2Conai ?? 0;
            prototype.Bom.BomDetail.ConaiWeight = prototypeRowDTO.conaiWeight ?? 0;

            // An empty or zero quality falls back to the "SolmelioPrototype" quality. If that does not
            // exist either, FirstOrDefaultAsync gives 0. The DTO itself is changed as well.
            if (prototypeRowDTO.productionQuality.IsNullOrZero())
            {
                prototypeRowDTO.productionQuality = await dbContext.Qualities.Where(x => x.Description == "SolmelioPrototype").Select(x => x.Id).FirstOrDefaultAsync();
            }
            // After the fallback the value is never null, because FirstOrDefaultAsync on an int
            // projection returns 0 when nothing matches. That makes .Value safe here.
            prototype.Bom.BomDetail.ProductionQualityId = prototypeRowDTO.productionQuality.Value;

            if (prototypeRowDTO.requestedQuality.IsNullOrZero())
            {
                prototypeRowDTO.requestedQuality = await dbContext.Qualities.Where(x => x.Description == "SolmelioPrototype").Select(x => x.Id).FirstOrDefaultAsync();
            }
            prototype.Bom.BomDetail.RequestQualityId = prototypeRowDTO.requestedQuality.Value;

            // These defaults apply only when the Bom is new, and an existing Bom keeps its status,
            // VAT, Conai and printing mode.
            if (prototype.Bom.IsNew)
            {
                // _setPrototypeProperties has already required customerId, so the 0 fallback is
                // not reached from SavePrototypeFrom.
                prototype.Bom.CustomerId = prototypeDTO.customerId ?? 0;

                // Like the lookups below, this yields 0 when no matching row exists.
                var boxSizePrintingMode = await dbContext.ComboBoxItems.AsNoTracking().Where(x => x.Name == "Interne" && x.ComboBox.Description == "BoxSizePrintingModes").Select(x => x.Id).FirstOrDefaultAsync();

                var defaultConaiId = await dbContext.ConaiCodifications.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefaultAsync();

                prototype.Bom.VersionDate = DateTime.Now;

                prototype.Bom.BomDetail.ProductStatusId = await dbContext.ProductStatus.Where(x => x.IsDefault && !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();
                prototype.Bom.BomDetail.VatId = await dbContext.Vats.Where(x => x.IsDefault && !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();
                // Purchased is only the starting value, and the machines step may switch it to
                // produced internally.
                prototype.Bom.BomDetail.SheetAvailabilityId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:Purchased");
                prototype.Bom.BomDetail.BoxSizePrintingModeId = boxSizePrintingMode;
                prototype.Bom.BomDetail.ConaiId = defaultConaiId;

                var statusBom = await dbContext.BomStatus.Where(x => x.IsDefault && !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();

                prototype.Bom.BomDetail.BomStatusId = statusBom;

                // The first history entry records the same default status just assigned.
                prototype.Bom.BomDetail.BomStatusesHistory.Add(
                    new BomStatusHistory
                    {
                        BomStatusId = statusBom,
                        UserId = 0,
                        TimeStamp = DateTime.Now
                    }
                );
            }
        }

        /// <summary>
        /// Replaces the routing rather than merging it, and then derives sheet availability from
        /// the first machine.
        /// </summary>
        private static async Task _setPrototypeBomMachinesProperties(ErpDatabaseContainer dbContext, Prototype prototype, PrototypeDTO prototypeDTO, PrototypeRowDTO prototypeRowDTO)
        {
            // Every existing component is soft-deleted, not removed, including those without a
            // routing. Each sync therefore adds a fresh set of rows.
            foreach (var bomComponent in prototype.Bom.BomComponents)
            {
                bomComponent.IsDeleted = true;
                // A component without a routing has none to delete.
                if (bomComponent.BomRouting != null)
                {
                    bomComponent.BomRouting.IsDeleted = true;
                }
            }

            // A null machines list throws NullReferenceException here.
            foreach (var machine in prototypeRowDTO.machines)
            {
                // A missing sequence or machine becomes 0, and a missing in or out value becomes
                // 1. In and out values are truncated by the int cast.
                var newBomComponent = new BomComponent()
                {
                    BomRouting = new BomRouting()
                    {
                        Sequence = machine.sequence.GetValueOrDefault(0),
                        MachineId = machine.machineId.GetValueOrDefault(0),
                        NumberIn = (int)machine.inValue.GetValueOrDefault(1),
                        NumberOut = (int)machine.outValue.GetValueOrDefault(1)
                    }
                };

                // Takes the first live product group of any live input material of the machine,
                // with no ordering. FirstAsync throws when the machine has none, for example a
                // machineId that fell back to 0, and that aborts the whole save before
                // SaveChanges.
                if (((int?)newBomComponent.BomRouting.ProductGroupIdIn).IsNullOrZero())
                {
                    newBomComponent.BomRouting.ProductGroupIdIn = await dbContext.MachinesMaterials.Where(x => x.MachineId == newBomComponent.BomRouting.MachineId && x.IsInputMaterial && !x.IsDeleted).SelectMany(x => x.Material.ProductGroups).Where(x => !x.IsDeleted).Select(x => x.Id).FirstAsync();
                }
                // Same lookup over the machine's output materials, where IsInputMaterial is false.
                if (((int?)newBomComponent.BomRouting.ProductGroupIdOut).IsNullOrZero())
                {
                    newBomComponent.BomRouting.ProductGroupIdOut = await dbContext.MachinesMaterials.Where(x => x.MachineId == newBomComponent.BomRouting.MachineId && !x.IsInputMaterial && !x.IsDeleted).SelectMany(x => x.Material.ProductGroups).Where(x => !x.IsDeleted).Select(x => x.Id).FirstAsync();
                }

                prototype.Bom.BomComponents.Add(newBomComponent);
            }

            // The older components were all marked deleted above, so this picks a component added
            // from the DTO. It is the first in the collection's enumeration order and is not
            // sorted by Sequence.
            var firstBomComponent = prototype.Bom.BomComponents.Where(x => !x.IsDeleted && x.BomRouting != null).FirstOrDefault();
            if (firstBomComponent != null)
            {
                var machine = dbContext.Machines.Where(x => x.Id == firstBomComponent.BomRouting.MachineId).FirstOrDefault();
                if (machine != null)
                {
                    // A machine in any of the six configured groups means the sheet is produced
                    // internally, and any other group means it is purchased. With no routed
                    // component or an unknown machine, the earlier value stays.
                    if (machine.MachineGroupId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:Corrugator") ||
                        machine.MachineGroupId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:BagsCorrugator") ||
                        machine.MachineGroupId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:PaperRollCutter") ||
                        machine.MachineGroupId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:RollCorrugator") ||
                        machine.MachineGroupId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:PrePrint") ||
                        machine.MachineGroupId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:SingleCorrugator"))
                    {
                        prototype.Bom.BomDetail.SheetAvailabilityId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:ProducedInternally");
                    }
                    else
                    {
                        prototype.Bom.BomDetail.SheetAvailabilityId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:Purchased");
                    }
                }
            }

        }

        private static async Task _setPrototypeAdditionalFields(ErpDatabaseContainer dbContext, Prototype prototype, PrototypeDTO prototypeDTO)
        {
            // Loads this record's live fields except the uuid mapping, with their definitions, so
            // they can be matched by name.
            var additionalFields = await dbContext.AdditionalFields.Where(x => !x.IsDeleted && x.RecordId == prototype.Id && x.AdditionalFieldDefinition.Table.EntityName == "Prototype" && x.AdditionalFieldDefinition.Name != "jalvovikio_uuid").Include(x => x.AdditionalFieldDefinition).ToListAsync();

            // Only keys present in the DTO are touched. Fields missing from it keep their value,
            // and a null dictionary throws.
            foreach (var additionalFieldDTO in prototypeDTO.additionalFields)
            {
                var additionalField = additionalFields.Where(x => x.AdditionalFieldDefinition.Name == additionalFieldDTO.Key).FirstOrDefault();

                if (additionalField == null)
                {
                    // RecordId starts at -1 and the field is tied to the prototype through
                    // EntityObject. FirstAsync throws InvalidOperationException when no Prototype
                    // definition has this key, which aborts the whole save.
                    additionalField = new AdditionalField
                    {
                        RecordId = -1,
                        EntityObject = prototype,
                        AdditionalFieldDefinition = await dbContext.AdditionalFieldDefinitions.Where(x => x.Table.EntityName == "Prototype" && x.Name == additionalFieldDTO.Key).FirstAsync()
                    };

                    dbContext.AdditionalFields.Add(additionalField);
                }

                // A null value is stored as null, and any other value in its ToString form.
                additionalField.Value = additionalFieldDTO.Value?.ToString();
            }
        }
    }
}
