/*
 * Keeps BomProject rows in the ERP database in step with the JalvovikIO prototypes API, in both
 * directions. Outbound, CreateOrUpdate looks up the remote uuid kept in the jalvovikio_uuid
 * additional field. It uses that uuid to pick the create or the update route, builds a
 * BomProjectDTO from the entity with _buildBody and POSTs it as JSON. Inbound, SaveBomProjectFrom
 * matches a received payload to a local row by code, copies its fields onto a new or existing
 * entity and saves it. Every database helper opens and disposes its own ErpDatabaseContainer on
 * the selected connection string, so no entity or context is shared between calls.
 */
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using RestSharp;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Components;

namespace CyroNor.JalvovikIO.Requests.BomProjects
{
    /// <summary>
    /// All members are static and hold no state of their own. The database helpers each open a
    /// fresh context, so they can be called in any order and from separate flows.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Read through AppSettings on every access, with no caching here. The setting key is the
        /// ShouldSyncPrototypes one, so that is the entry that must be configured to turn this on.
        /// </summary>
        public static bool ShouldSyncBomProjects => AppSettings.GetValue<bool>("CyroNor.JalvovikIO.ShouldSyncPrototypes");

        /// <summary>
        /// Turns every failure of CreateOrUpdate into false, whatever its cause. Those causes
        /// include a missing row, a body that cannot be built, an HTTP error status or an empty
        /// response. Callers that need the reason must call CreateOrUpdate directly.
        /// </summary>
        public static async Task<bool> TryCreateOrUpdate(int BomProjectId)
        {
            try
            {
                await CreateOrUpdate(BomProjectId);
                return true;
            } catch(Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Never returns false: any failure is thrown as an exception, so the bool only reports
        /// success. A stored uuid selects the update route; without one the base Prototypes route
        /// is used, which creates the record remotely. Both cases are sent as POST.
        /// </summary>
        public static async Task<bool> CreateOrUpdate(int BomProjectId)
        {
            string uri = RoutesManager.Prototypes;

            // _getUuidFromId returns null for a missing or blank field, so an empty stored value
            // also leads to the create route. With a uuid the request goes to the Prototypes route
            // followed by /update/uuid/ and that uuid.
            var Uuid = await _getUuidFromId(BomProjectId);
            if (!string.IsNullOrEmpty(Uuid))
                uri = $"{uri}/update/uuid/{Uuid}";

            RestRequest request = new RestRequest(uri, Method.Post);

            BomProjectDTO DTO;
            // When no BomProject has this id, the First() call in _buildBody throws. That error
            // surfaces here, and only its message is passed on inside a JalvovikIOExceptions.
            try { DTO = await _buildBody(BomProjectId); } catch (Exception e) { throw new JalvovikIOExceptions("Error Building Body", e.Message); }
            request.AddJsonBody(DTO);
            RestResponse<BomProjectDTOResponse> res = await JalvovikIOClient.Get().ExecuteAsync<BomProjectDTOResponse>(request);

            // Conflict (409) counts as a success alongside OK and Created. Every other status,
            // including other 2xx codes, is thrown with the status, body and description in the
            // message.
            if(res.StatusCode != System.Net.HttpStatusCode.OK && res.StatusCode != System.Net.HttpStatusCode.Created && res.StatusCode != System.Net.HttpStatusCode.Conflict)
                throw new JalvovikIOExceptions("Api Error", $"{res.StatusCode} - {res.Content} {res.StatusDescription}");

            // Data stays null when the body is empty or cannot be deserialized into
            // BomProjectDTOResponse. That is why even a 200, 201 or 409 fails at this point
            // without a readable response body.
            if (res.Data == null)
                throw new JalvovikIOExceptions("Response Data Error", $"{res.StatusCode}");


            return true;
        }

        /// <summary>
        /// Public despite the underscore prefix. It gives the lookup CreateOrUpdate uses to choose
        /// between the update and create routes.
        /// </summary>
        public static async Task<string> _getUuidFromId(int BomProjectId) {
            using(ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // The identifier lives in a generic additional field named jalvovikio_uuid on the
                // BomProject entity. Deleted rows are ignored, and if several match, whichever the
                // database returns first wins.
                string uuid = await dbContext.AdditionalFields
                    .Where(x => x.AdditionalFieldDefinition.Name == "jalvovikio_uuid"
                             && x.AdditionalFieldDefinition.Table.EntityName == "BomProject"
                             && !x.IsDeleted
                             && x.RecordId == BomProjectId
                        ).Select(x => x.Value).FirstOrDefaultAsync();

                if (!string.IsNullOrEmpty(uuid))
                    return uuid;

                return null;
            }
        }
        /// <summary>
        /// Reverse of _getUuidFromId. It uses the same field definition, entity and deletion
        /// filter, but matches on an exact Value equal to the given uuid.
        /// </summary>
        public static async Task<int?> _getIdFromUuid(string uuid) {
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                int id = await dbContext.AdditionalFields
                    .Where(x => x.AdditionalFieldDefinition.Name == "jalvovikio_uuid"
                             && x.AdditionalFieldDefinition.Table.EntityName == "BomProject"
                             && !x.IsDeleted
                             && x.Value == uuid
                    ).Select(x => x.RecordId).FirstOrDefaultAsync();

                // FirstOrDefaultAsync over an int projection yields 0 when no row matches. A 0 is
                // therefore treated as not found and becomes null; for example, an unknown uuid
                // gives 0 and then null.
                if(!MathExtensions.IsNullOrZero(id))
                    return id;

                return null;
            }
        }


        /// <summary>
        /// Declared async but contains no await, so the query and the mapping run synchronously
        /// before the returned task completes.
        /// </summary>
        private static async Task<BomProjectDTO> _buildBody(int id) {
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // The ComboBoxItem navigations read in the initializer are loaded on first access.
                // For that, lazy loading must be on and every access must happen before the using
                // block disposes the context.
                dbContext.Configuration.LazyLoadingEnabled = true;
                // First() throws InvalidOperationException when the id has no row. CreateOrUpdate
                // catches this and rethrows it as the Error Building Body exception.
                BomProject BomProject = dbContext.BomProjects.Where(x => x.Id == id).First();
                // Casting decimal OrderedQuantity and SampleQuantity to int? truncates toward
                // zero, so 12.7 is sent as 12. A value outside the int range throws
                // OverflowException. Box dimensions widen from int to decimal without loss.
                // fatherUuid, fatherId, destinationId, validationStatus, validationNote,
                // productCategoryId and isSequenceMandatory are not set, so they go out as null.
                BomProjectDTO DTO = new BomProjectDTO
                {
                    description1 = BomProject.Description1,
                    code = BomProject.Code,
                    typeId = BomProject.TypeId,
                    businessUnitId = BomProject.BusinessUnitId,
                    fluteDefinitionId = BomProject.FluteDefinitionId,
                    orderQuantity = (int?)BomProject.OrderedQuantity,
                    testQuantity = (int?)BomProject.SampleQuantity,
                    stateId = BomProject.SampleStatusId,
                    stateDestinationId = BomProject.DestinationId,
                    isDeleted = BomProject.IsDeleted,
                    customerId = BomProject.CustomerId,
                    name1 = BomProject.DestinationName1,
                    address = BomProject.DestinationAddress,
                    cap = BomProject.DestinationCap,
                    cityId = BomProject.DestinationCityId,
                    palletServiceId = BomProject.BomProjectsPalletServiceIdComboBoxItem?.Id.ToString(),
                    vehicleUnloadTypeId = BomProject.BomProjectsDestinationVehicleUnloadTypeIdComboBoxItem?.Id.ToString(),
                    vehicleTypeId = BomProject.BomProjectsDestinationVehicleUnloadTypeIdComboBoxItem?.Id,
                    sampleName1 = BomProject.SampleDestinationName1,
                    sampleAddress = BomProject.SampleDestinationAddress,
                    sampleCap = BomProject.SampleDestinationCap,
                    sampleCityId = BomProject.SampleDestinationCityId,
                    isSampleNeeded = BomProject.IsSampleNeeded,
                    isRenderNeeded = BomProject.IsRenderNeeded,
                    stereoDefinitionCostTypeId = BomProject.StereoDefinitionCostTypeId,
                    cutterCostTypeId = BomProject.CutterCostTypeId,
                    stereoDefinitionBudget = BomProject.StereoDefinitionBudget,
                    cutterBudget = BomProject.CutterBudget,
                    stereoDefinitionCost = BomProject.StereoDefinitionCost,
                    cutterCost = BomProject.CutterCost,
                    shippingDate = BomProject.RequestDate,
                    sampleShippingDate = BomProject.SampleShippingDate,
                    coveragePercent = BomProject.CoveragePercent,
                    sampleTransportTypeId = BomProject.SampleTransportTypeId?.ToString(),
                    lastInnerlinerColorId = BomProject.LastInnerlinerColorId?.ToString(),
                    outerlinerColorId = BomProject.OuterlinerColorId?.ToString(),
                    printingMode = (int?)BomProject.PrintingMode,
                    outerlinerColorNumber = BomProject.OuterlinerColorNumber,
                    lastInnerlinerColorNumber = BomProject.LastInnerlinerColorNumber,
                    shouldPrintBrand = BomProject.ShouldPrintBrand,
                    brandPositionId = BomProject.BrandPositionId?.ToString(),
                    loadCapacity = BomProject.LoadCapacity,
                    shouldTestLoadCapacity = BomProject.ShouldTestLoadCapacity,
                    budgetValuePerUnit = BomProject.BudgetValuePerUnit,
                    palletizationType = BomProject.PalletizationTypeId,
                    extraMaterialNote = BomProject.ExtraMaterialNote,
                    boxWidth = ((decimal?)BomProject.BoxWidth),
                    boxLength = ((decimal?)BomProject.BoxLength),
                    boxHeight = ((decimal?)BomProject.BoxHeight),
                    boxInternalWidth = ((decimal?)BomProject.BoxInternalWidth),
                    boxInternalLength = ((decimal?)BomProject.BoxInternalLength),
                    boxInternalHeight = ((decimal?)BomProject.BoxInternalHeight),
                    quoteLots = BomProject.QuoteLotsString,
                    sampleCarriageTypeId = BomProject.SampleCarriageTypeId,
                    laminationTypeId = BomProject.LaminationTypeId?.ToString(),
                    certificationId = BomProject.CertificationId,
                    declarationId = BomProject.DeclarationId,
                    palletizationTypeString = BomProject.PalletizationTypeString,
                    previousProjectReference = BomProject.PreviousProjectReference
                };

                return DTO;
            }
        }

        /// <summary>
        /// Matches by code, not by the uuid the payload carries. With duplicate codes, whichever
        /// row the database returns first is updated. The Includes load each project's versions and
        /// their BOM detail, score types and component routings into the same context before the
        /// update.
        /// </summary>
        public static async Task<int> SaveBomProjectFrom(BomProjectSocketDTO BomProjectDTO)
        {
            using(ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                BomProject bomProject = await dbContext.BomProjects.Where(x => x.Code == BomProjectDTO.code)
                    .Include(x => x.BomProjectVersions)
                    .Include(x => x.BomProjectVersions.Select(y => y.Bom.BomDetail))
                    .Include(x => x.BomProjectVersions.Select(y => y.Bom.BomScoreTypes))
                    .Include(x => x.BomProjectVersions.Select(y => y.Bom.BomComponents.Select(z => z.BomRouting))).FirstOrDefaultAsync();

                // A new entity has Id 0 and is unknown to the context until it is added below.
                if (bomProject == null)
                    bomProject = new BomProject();


                await _setBomProjectDTOProperties(dbContext, BomProjectDTO, bomProject);

                // An entity loaded by the query above is already tracked, so only the freshly
                // created one is Detached and gets added. Adding a tracked entity again is
                // therefore avoided.
                if (dbContext.Entry<BomProject>(bomProject).State == System.Data.Entity.EntityState.Detached)
                    dbContext.BomProjects.Add(bomProject);

                // Saved synchronously. For a new row, the Id returned below is the one EF sets
                // during this save.
                dbContext.SaveChanges();

                return bomProject.Id;
            }
        }

        /// <summary>
        /// Copies the payload onto the entity field by field; the dbContext argument is not read.
        /// Several DTO fields are sent out by _buildBody but not copied back: palletServiceId,
        /// vehicleUnloadTypeId, sampleTransportTypeId, the colour ids, brandPositionId and
        /// laminationTypeId. On an existing row those keep their stored values.
        /// </summary>
        private static async Task _setBomProjectDTOProperties(
            ErpDatabaseContainer dbContext, 
            BomProjectDTO BomProjectDTO,
            BomProject BomProject)
        {
            BomProject.TypeId = BomProjectDTO.typeId;
            BomProject.Description1 = BomProjectDTO.description1;
            BomProject.Code = BomProjectDTO.code;
            // A missing shipping date is stored as the current UTC time rather than null.
            BomProject.RequestDate = BomProjectDTO.shippingDate ?? DateTime.UtcNow;
            BomProject.BusinessUnitId = BomProjectDTO.businessUnitId;
            BomProject.FluteDefinitionId = BomProjectDTO.fluteDefinitionId;
            // Widening int to decimal loses nothing here; only null maps to null.
            BomProject.OrderedQuantity = BomProjectDTO.orderQuantity != null ? (decimal)BomProjectDTO.orderQuantity : (decimal?)null;
            BomProject.SampleQuantity = BomProjectDTO.testQuantity != null ? (decimal)BomProjectDTO.testQuantity : (decimal?)null;
            BomProject.SampleStatusId = BomProjectDTO.stateId;
            BomProject.DestinationId = BomProjectDTO.stateDestinationId;
            // Every nullable bool in the payload falls back to false when absent. This holds for
            // isDeleted, isSampleNeeded, isRenderNeeded, shouldPrintBrand and
            // shouldTestLoadCapacity.
            BomProject.IsDeleted = BomProjectDTO.isDeleted ?? false;
            BomProject.CustomerId = BomProjectDTO.customerId;
            BomProject.DestinationName1 = BomProjectDTO.name1;
            BomProject.DestinationAddress = BomProjectDTO.address;
            BomProject.DestinationCap = BomProjectDTO.cap;
            BomProject.DestinationCityId = BomProjectDTO.cityId;
            BomProject.SampleDestinationName1 = BomProjectDTO.sampleName1;
            BomProject.SampleDestinationAddress = BomProjectDTO.sampleAddress;
            BomProject.SampleDestinationCap = BomProjectDTO.sampleCap;
            BomProject.SampleDestinationCityId = BomProjectDTO.sampleCityId;
            BomProject.IsSampleNeeded = BomProjectDTO.isSampleNeeded ?? false;
            BomProject.IsRenderNeeded = BomProjectDTO.isRenderNeeded ?? false;
            BomProject.StereoDefinitionCostTypeId = BomProjectDTO.stereoDefinitionCostTypeId;
            BomProject.CutterCostTypeId = BomProjectDTO.cutterCostTypeId;
            BomProject.StereoDefinitionBudget = BomProjectDTO.stereoDefinitionBudget;
            BomProject.CutterBudget = BomProjectDTO.cutterBudget;
            BomProject.StereoDefinitionCost = BomProjectDTO.stereoDefinitionCost;
            BomProject.CutterCost = BomProjectDTO.cutterCost;
            BomProject.SampleShippingDate = BomProjectDTO.sampleShippingDate;
            BomProject.CoveragePercent = BomProjectDTO.coveragePercent;
            // The int is cast straight to the enum without a range check. Any number is accepted,
            // even one that matches no defined PrintingMode member.
            BomProject.PrintingMode = (PrintingMode?)BomProjectDTO.printingMode;
            BomProject.OuterlinerColorNumber = BomProjectDTO.outerlinerColorNumber;
            BomProject.LastInnerlinerColorNumber = BomProjectDTO.lastInnerlinerColorNumber;
            BomProject.ShouldPrintBrand = BomProjectDTO.shouldPrintBrand ?? false;
            BomProject.LoadCapacity = BomProjectDTO.loadCapacity;
            BomProject.ShouldTestLoadCapacity = BomProjectDTO.shouldTestLoadCapacity ?? false;
            BomProject.BudgetValuePerUnit = BomProjectDTO.budgetValuePerUnit;
            BomProject.PalletizationTypeId = BomProjectDTO.palletizationType;
            BomProject.ExtraMaterialNote = BomProjectDTO.extraMaterialNote;
            // Decimal to int truncates toward zero, so a boxWidth of 30.9 is stored as 30. A value
            // beyond the int range throws OverflowException. The same applies to the five
            // dimensions below.
            BomProject.BoxWidth = BomProjectDTO.boxWidth != null ? (int)BomProjectDTO.boxWidth : (int?)null;
            BomProject.BoxLength = BomProjectDTO.boxLength != null ? (int)BomProjectDTO.boxLength : (int?)null;
            BomProject.BoxHeight = BomProjectDTO.boxHeight != null ? (int)BomProjectDTO.boxHeight : (int?)null;
            BomProject.BoxInternalWidth = BomProjectDTO.boxInternalWidth != null ? (int)BomProjectDTO.boxInternalWidth : (int?)null;
            BomProject.BoxInternalLength = BomProjectDTO.boxInternalLength != null ? (int)BomProjectDTO.boxInternalLength : (int?)null;
            BomProject.BoxInternalHeight = BomProjectDTO.boxInternalHeight != null ? (int)BomProjectDTO.boxInternalHeight : (int?)null;
            BomProject.QuoteLotsString = BomProjectDTO.quoteLots;
            BomProject.SampleCarriageTypeId = BomProjectDTO.sampleCarriageTypeId;
            BomProject.CertificationId = BomProjectDTO.certificationId;
            BomProject.DeclarationId = BomProjectDTO.declarationId;
            BomProject.PalletizationTypeString = BomProjectDTO.palletizationTypeString;
            BomProject.PreviousProjectReference = BomProjectDTO.previousProjectReference;
            // .Value throws InvalidOperationException when productCategoryId is null. Because this
            // is the last assignment, the other fields are already changed on the entity. The
            // exception still leaves SaveBomProjectFrom before SaveChanges, so nothing is written.
            BomProject.ProductCategoryId = BomProjectDTO.productCategoryId.Value;
        }
    }

    /// <summary>
    /// Shape expected in the API response. CreateOrUpdate only requires it to deserialize to a
    /// non-null object.
    /// </summary>
    public class BomProjectDTOResponse {
        public string uuid { get; set; }
    }
    /// <summary>
    /// Inbound payload: all outbound fields plus the record's uuid. SaveBomProjectFrom accepts it
    /// but locates the row by code.
    /// </summary>
    public class BomProjectSocketDTO : BomProjectDTO
    {
        public string uuid { get; set; }
    }
    /// <summary>
    /// Serves as both the outbound request body and the base of the inbound payload. customerId and
    /// typeId are non-nullable, so a payload that omits them yields 0, and
    /// _setBomProjectDTOProperties stores that 0 unchanged.
    /// </summary>
    public class BomProjectDTO
    {
        public string fatherUuid { get; set; }
        public string code { get; set; }
        public string description1 { get; set; }
        public int customerId { get; set; }
        public int? destinationId { get; set; }
        public int typeId { get; set; }
        public int? businessUnitId { get; set; }
        public int? fluteDefinitionId { get; set; }
        public int? orderQuantity { get; set; }
        public int? testQuantity { get; set; }
        public int? stateId { get; set; }
        public int? stateDestinationId { get; set; }
        public bool? isDeleted { get; set; }
        public int? fatherId { get; set; }
        public string validationStatus { get; set; }
        public string validationNote { get; set; }
        public string name1 { get; set; }
        public string address { get; set; }
        public string cap { get; set; }
        public int? cityId { get; set; }
        public string palletServiceId { get; set; }
        public string vehicleUnloadTypeId { get; set; }
        public int? vehicleTypeId { get; set; }
        public string sampleName1 { get; set; }
        public string sampleAddress { get; set; }
        public string sampleCap { get; set; }
        public int? sampleCityId { get; set; }
        public bool? isSampleNeeded { get; set; }
        public bool? isRenderNeeded { get; set; }
        public int? stereoDefinitionCostTypeId { get; set; }
        public int? cutterCostTypeId { get; set; }
        public decimal? stereoDefinitionBudget { get; set; }
        public decimal? cutterBudget { get; set; }
        public decimal? stereoDefinitionCost { get; set; }
        public decimal? cutterCost { get; set; }
        public DateTime? shippingDate { get; set; }
        public DateTime? sampleShippingDate { get; set; }
        public decimal? coveragePercent { get; set; }
        public string sampleTransportTypeId { get; set; }
        public string lastInnerlinerColorId { get; set; }
        public string outerlinerColorId { get; set; }
        public int? printingMode { get; set; }
        public int? outerlinerColorNumber { get; set; }
        public int? lastInnerlinerColorNumber { get; set; }
        public bool? shouldPrintBrand { get; set; }
        public string brandPositionId { get; set; }
        public decimal? loadCapacity { get; set; }
        public bool? shouldTestLoadCapacity { get; set; }
        public decimal? budgetValuePerUnit { get; set; }
        public int? palletizationType { get; set; }
        public string extraMaterialNote { get; set; }
        public decimal? boxWidth { get; set; }
        public decimal? boxLength { get; set; }
        public decimal? boxHeight { get; set; }
        public decimal? boxInternalWidth { get; set; }
        public decimal? boxInternalLength { get; set; }
        public decimal? boxInternalHeight { get; set; }
        public string quoteLots { get; set; }
        public int? sampleCarriageTypeId { get; set; }
        public string laminationTypeId { get; set; }
        public int? certificationId { get; set; }
        public int? declarationId { get; set; }
        public string palletizationTypeString { get; set; }
        public string previousProjectReference { get; set; }
        public int? productCategoryId { get; set; }
        public bool? isSequenceMandatory { get; set; }
    }
    /// <summary>
    /// validationStatus is an int? here, whereas BomProjectDTO carries it as a string. The id,
    /// isDeleted and timestamp fields are non-nullable and take their defaults when absent from a
    /// payload.
    /// </summary>
    public class BomProjectVersionDTO
    {
        public int id { get; set; }
        public int bomProjectId { get; set; }
        public int? fatherBomProjectVersionId { get; set; }
        public int? bomId { get; set; }
        public int? multiBomId { get; set; }
        public bool isDeleted { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public int? validationStatus { get; set; }
        public int? validationReasonId { get; set; }
        public string validationNote { get; set;}
    }
}
