/*
 * Reads rows from SQL Server table-valued functions in the dbo schema and returns each result set
 * as a list of typed rows. Each function is exposed twice: once as an awaitable method and once as
 * a blocking one. Both build the same SELECT text and pass it to the context's raw SQL query API,
 * with the caller's values bound positionally as parameters. The class keeps no state: the caller
 * supplies and owns the database context, and each call runs one query and reads every row before
 * returning. Most functions take a single optional id; a few take a flag, two arguments, or none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ERP.Database;

namespace CyroNor.JalvovikIO.Functions
{
    /// <summary>
    /// Stateless holder of paired query wrappers. Nothing is cached, so repeated calls with the
    /// same arguments query the database each time and can return different rows if the data has
    /// changed in between.
    /// </summary>
    public static class JalvovikIOFunctions
    {
        /// <summary>
        /// The returned task completes only after ToListAsync has read the whole result set, so the
        /// list is fully loaded once awaited. The context is neither created nor disposed here; its
        /// lifetime stays with the caller.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetAdditionalFieldDefinitionsResult>> JALVOVIKIO_GetAdditionalFieldDefinitionsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            // The string has no interpolation holes, so the id never becomes part of the SQL text;
            // it reaches the database only as the p0 parameter named by the @p0 placeholder.
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAdditionalFieldDefinitions(@p0)";
            // SqlQuery fills each result object by matching returned column names to property
            // names on the result type. With SELECT *, the SQL function's column names and this
            // type's property names have to stay in step.
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetAdditionalFieldDefinitionsResult>(query, id).ToListAsync();
        }

        /// <summary>
        /// Blocking twin of the method above: same SQL text and same argument, but ToList holds the
        /// calling thread until every row has been read.
        /// </summary>
        public static List<JALVOVIKIO_GetAdditionalFieldDefinitionsResult> JALVOVIKIO_GetAdditionalFieldDefinitions(ErpDatabaseContainer dbContext, int? id = null)
        {
            // The SQL text is repeated in each sync/async pair rather than shared. Renaming the
            // function or changing its argument list means editing both methods.
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAdditionalFieldDefinitions(@p0)";
            // Whatever id holds, including its default null, is handed to SqlQuery as the only
            // argument. Which rows come back for a given id, or for null, is decided inside the
            // SQL function, not here.
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetAdditionalFieldDefinitionsResult>(query, id).ToList();
        }

        /// <summary>
        /// Returns the customer series rows; as with every wrapper here, a result set with no rows
        /// yields an empty list rather than null.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCustomerSeriesResult>> JALVOVIKIO_GetCustomerSeriesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCustomerSeries(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCustomerSeriesResult>(query, id, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCustomerSeriesResult> JALVOVIKIO_GetCustomerSeries(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCustomerSeries(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCustomerSeriesResult>(query, id, id).ToList();
        }

        /// <summary>
        /// Same shape as its neighbours. A single context does not support overlapping operations,
        /// so callers wanting to run several of these async wrappers in parallel need a separate
        /// context for each.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetVehicleTypesResult>> JALVOVIKIO_GetVehicleTypesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetVehicleTypes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetVehicleTypesResult>(query, id).ToListAsync();
        }

        /// <summary>
        /// Synchronous counterpart; the result type JALVOVIKIO_GetVehicleTypesResult must expose
        /// properties matching the function's columns for materialization to succeed.
        /// </summary>
        public static List<JALVOVIKIO_GetVehicleTypesResult> JALVOVIKIO_GetVehicleTypes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetVehicleTypes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetVehicleTypesResult>(query, id).ToList();
        }

        /// <summary>
        /// Queries a different SQL function from the one behind
        /// JALVOVIKIO_GetAdditionalFieldDefinitionsAsync, and returns its own result type; the two
        /// pairs share only the calling pattern.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetAdditionalFieldsResult>> JALVOVIKIO_GetAdditionalFieldsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAdditionalFields(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetAdditionalFieldsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetAdditionalFieldsResult> JALVOVIKIO_GetAdditionalFields(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAdditionalFields(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetAdditionalFieldsResult>(query, id).ToList();
        }

        /// <summary>
        /// Awaitable read of the address book rows, filtered by whatever the SQL function does with
        /// the id argument.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetAddressBooksResult>> JALVOVIKIO_GetAddressBooksAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAddressBooks(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetAddressBooksResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetAddressBooksResult> JALVOVIKIO_GetAddressBooks(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAddressBooks(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetAddressBooksResult>(query, id).ToList();
        }

        /// <summary>
        /// Unlike most wrappers, both arguments here are required, with no defaults. The id and the
        /// nullable JalvovikIOPdf value are forwarded as given.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetAttachmentsResult>> JALVOVIKIO_GetAttachmentsAsync(ErpDatabaseContainer dbContext, int? id, JalvovikIOPdf? type)
        {
            // Two placeholders, two values: the parameter names p0 and p1 follow the order of the
            // values passed to SqlQuery, so id feeds the function's first argument and type its
            // second.
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAttachments(@p0, @p1)";
            // Swapping id and type in this argument list would swap what the SQL function
            // receives, so their order has to match the placeholders in the query text.
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetAttachmentsResult>(query, id, type).ToListAsync();
        }

        /// <summary>
        /// Blocking version with the same two-argument binding; keep its argument order identical
        /// to the async method so both return the same rows for the same input.
        /// </summary>
        public static List<JALVOVIKIO_GetAttachmentsResult> JALVOVIKIO_GetAttachments(ErpDatabaseContainer dbContext, int? id, JalvovikIOPdf? type)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetAttachments(@p0, @p1)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetAttachmentsResult>(query, id, type).ToList();
        }

        /// <summary>
        /// Awaitable read of dbo.JALVOVIKIO_GetBoms; the optional id is passed through unchanged.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetBomsResult>> JALVOVIKIO_GetBomsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetBoms(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetBomsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetBomsResult> JALVOVIKIO_GetBoms(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetBoms(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetBomsResult>(query, id).ToList();
        }

        /// <summary>
        /// Reads business unit rows; like every async wrapper here, it takes no cancellation token,
        /// so once started the query runs until the database finishes or fails.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetBusinessUnitsResult>> JALVOVIKIO_GetBusinessUnitsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetBusinessUnits(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetBusinessUnitsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetBusinessUnitsResult> JALVOVIKIO_GetBusinessUnits(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetBusinessUnits(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetBusinessUnitsResult>(query, id).ToList();
        }

        /// <summary>
        /// Certification rows via the same single-parameter pattern; any database error surfaces as
        /// an exception from the awaited task rather than as an empty list.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCertificationsResult>> JALVOVIKIO_GetCertificationsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCertifications(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCertificationsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCertificationsResult> JALVOVIKIO_GetCertifications(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCertifications(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCertificationsResult>(query, id).ToList();
        }

        /// <summary>
        /// Awaitable city lookup; the list it returns is built from the data and is not tracked
        /// back to the database.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCitiesResult>> JALVOVIKIO_GetCitiesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCities(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCitiesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCitiesResult> JALVOVIKIO_GetCities(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCities(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCitiesResult>(query, id).ToList();
        }

        /// <summary>
        /// Closing code rows, read the same way as the neighbouring lookups.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetClosingCodesResult>> JALVOVIKIO_GetClosingCodesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetClosingCodes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetClosingCodesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetClosingCodesResult> JALVOVIKIO_GetClosingCodes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetClosingCodes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetClosingCodesResult>(query, id).ToList();
        }

        /// <summary>
        /// Awaitable read of dbo.JALVOVIKIO_GetComboBoxes with the optional id as its only
        /// argument.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetComboBoxesResult>> JALVOVIKIO_GetComboBoxesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetComboBoxes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetComboBoxesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetComboBoxesResult> JALVOVIKIO_GetComboBoxes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetComboBoxes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetComboBoxesResult>(query, id).ToList();
        }

        /// <summary>
        /// Commercials lookup, following the same SELECT * pattern, so any column added to the SQL
        /// function only reaches callers once the result type has a matching property.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCommercialsResult>> JALVOVIKIO_GetCommercialsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCommercials(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCommercialsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCommercialsResult> JALVOVIKIO_GetCommercials(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCommercials(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCommercialsResult>(query, id).ToList();
        }

        /// <summary>
        /// Reads the Conai codification rows; the method name, the SQL function name and the result
        /// type name all follow the same JALVOVIKIO_ naming.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetConaiCodificationsResult>> JALVOVIKIO_GetConaiCodificationsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetConaiCodifications(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetConaiCodificationsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetConaiCodificationsResult> JALVOVIKIO_GetConaiCodifications(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetConaiCodifications(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetConaiCodificationsResult>(query, id).ToList();
        }

        /// <summary>
        /// Currency rows; as elsewhere, the id filter is applied by the database function, not by
        /// LINQ after the fact.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCurrenciesResult>> JALVOVIKIO_GetCurrenciesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCurrencies(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCurrenciesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCurrenciesResult> JALVOVIKIO_GetCurrencies(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCurrencies(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCurrenciesResult>(query, id).ToList();
        }

        /// <summary>
        /// Awaitable customer read; the id value is forwarded to SqlQuery as given.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCustomersResult>> JALVOVIKIO_GetCustomersAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCustomers(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCustomersResult>(query, id, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCustomersResult> JALVOVIKIO_GetCustomers(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCustomers(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCustomersResult>(query, id, id).ToList();
        }

        /// <summary>
        /// Reads the customer statistical group rows with the optional id as the function's
        /// argument.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetCustomerStatisticalGroupResult>> JALVOVIKIO_GetCustomerStatisticalGroupAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCustomerStatisticalGroup(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetCustomerStatisticalGroupResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetCustomerStatisticalGroupResult> JALVOVIKIO_GetCustomerStatisticalGroup(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetCustomerStatisticalGroup(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetCustomerStatisticalGroupResult>(query, id).ToList();
        }

        /// <summary>
        /// Declaration rows, read with the same one-argument pattern as the surrounding lookups.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetDeclarationsResult>> JALVOVIKIO_GetDeclarationsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetDeclarations(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetDeclarationsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetDeclarationsResult> JALVOVIKIO_GetDeclarations(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetDeclarations(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetDeclarationsResult>(query, id).ToList();
        }

        /// <summary>
        /// Delivery rows; the whole result is buffered in memory, so a large result set is held in
        /// full by the returned list.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetDeliveriesResult>> JALVOVIKIO_GetDeliveriesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetDeliveries(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetDeliveriesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetDeliveriesResult> JALVOVIKIO_GetDeliveries(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetDeliveries(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetDeliveriesResult>(query, id).ToList();
        }

        /// <summary>
        /// Destination rows via dbo.JALVOVIKIO_GetDestinations with the optional id.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetDestinationsResult>> JALVOVIKIO_GetDestinationsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetDestinations(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetDestinationsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetDestinationsResult> JALVOVIKIO_GetDestinations(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetDestinations(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetDestinationsResult>(query, id).ToList();
        }

        /// <summary>
        /// Reads the Fefco box rows; the method adds no filtering of its own beyond what the SQL
        /// function applies.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetFefcoBoxesResult>> JALVOVIKIO_GetFefcoBoxesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetFefcoBoxes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetFefcoBoxesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetFefcoBoxesResult> JALVOVIKIO_GetFefcoBoxes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetFefcoBoxes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetFefcoBoxesResult>(query, id).ToList();
        }

        /// <summary>
        /// Finishing rows, read in the same way as the neighbouring lookups.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetFinishingsResult>> JALVOVIKIO_GetFinishingsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetFinishings(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetFinishingsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetFinishingsResult> JALVOVIKIO_GetFinishings(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetFinishings(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetFinishingsResult>(query, id).ToList();
        }

        /// <summary>
        /// Flute definition rows; the sync method below runs the identical query.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetFluteDefinitionsResult>> JALVOVIKIO_GetFluteDefinitionsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetFluteDefinitions(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetFluteDefinitionsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetFluteDefinitionsResult> JALVOVIKIO_GetFluteDefinitions(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetFluteDefinitions(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetFluteDefinitionsResult>(query, id).ToList();
        }

        /// <summary>
        /// Machine rows via the single optional-id pattern.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetMachinesResult>> JALVOVIKIO_GetMachinesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetMachines(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetMachinesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetMachinesResult> JALVOVIKIO_GetMachines(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetMachines(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetMachinesResult>(query, id).ToList();
        }

        public static async Task<List<JALVOVIKIO_GetOrderRowsResult>> JALVOVIKIO_GetOrderRowsAsync(ErpDatabaseContainer dbContext, bool getClosed)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetOrderRows(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetOrderRowsResult>(query, getClosed).ToListAsync();
        }

        /// <summary>
        /// Blocking counterpart; the only value passed to the SQL function is getClosed, bound
        /// exactly as in the async method above.
        /// </summary>
        public static List<JALVOVIKIO_GetOrderRowsResult> JALVOVIKIO_GetOrderRows(ErpDatabaseContainer dbContext, bool getClosed, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetOrderRows(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetOrderRowsResult>(query, getClosed).ToList();
        }

        /// <summary>
        /// Order status rows, selected by the same getClosed flag as the order row wrappers.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetOrderStatusResult>> JALVOVIKIO_GetOrderStatusAsync(ErpDatabaseContainer dbContext, bool getClosed)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetOrderStatus(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetOrderStatusResult>(query, getClosed).ToListAsync();
        }

        /// <summary>
        /// Synchronous order status read; its SQL call matches the async method's, taking only
        /// getClosed.
        /// </summary>
        public static List<JALVOVIKIO_GetOrderStatusResult> JALVOVIKIO_GetOrderStatus(ErpDatabaseContainer dbContext, bool getClosed, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetOrderStatus(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetOrderStatusResult>(query, getClosed).ToList();
        }

        /// <summary>
        /// The SQL function takes no arguments, so no parameters are passed. The empty parentheses
        /// are still needed, because SQL Server requires them when calling a table-valued function.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetOutboundProductTransactionRowsResult>> JALVOVIKIO_GetOutboundProductTransactionRowsAsync(ErpDatabaseContainer dbContext)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetOutboundProductTransactionRows()";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetOutboundProductTransactionRowsResult>(query).ToListAsync();
        }

        public static List<JALVOVIKIO_GetOutboundProductTransactionRowsResult> JALVOVIKIO_GetOutboundProductTransactionRows(ErpDatabaseContainer dbContext)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetOutboundProductTransactionRows()";
            // The explicit type argument on ToList only spells out the element type; the call
            // still materializes every row into a new list.
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetOutboundProductTransactionRowsResult>(query).ToList<JALVOVIKIO_GetOutboundProductTransactionRowsResult>();
        }

        /// <summary>
        /// Pallet type rows with the optional id as the function's argument.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetPalletTypesResult>> JALVOVIKIO_GetPalletTypesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetPalletTypes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetPalletTypesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetPalletTypesResult> JALVOVIKIO_GetPalletTypes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetPalletTypes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetPalletTypesResult>(query, id).ToList();
        }

        /// <summary>
        /// Paper type rows, read with the same pattern as the other lookups.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetPaperTypesResult>> JALVOVIKIO_GetPaperTypesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetPaperTypes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetPaperTypesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetPaperTypesResult> JALVOVIKIO_GetPaperTypes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetPaperTypes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetPaperTypesResult>(query, id).ToList();
        }

        /// <summary>
        /// Product category rows via dbo.JALVOVIKIO_GetProductCategories.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetProductCategoriesResult>> JALVOVIKIO_GetProductCategoriesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetProductCategories(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetProductCategoriesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetProductCategoriesResult> JALVOVIKIO_GetProductCategories(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetProductCategories(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetProductCategoriesResult>(query, id).ToList();
        }

        /// <summary>
        /// Prototype type rows; an empty list means the function returned no rows for the given id.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetPrototypeTypesResult>> JALVOVIKIO_GetPrototypeTypesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetPrototypeTypes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetPrototypeTypesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetPrototypeTypesResult> JALVOVIKIO_GetPrototypeTypes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetPrototypeTypes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetPrototypeTypesResult>(query, id).ToList();
        }

        /// <summary>
        /// Quality rows, read through the shared single-parameter pattern.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetQualitiesResult>> JALVOVIKIO_GetQualitiesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetQualities(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetQualitiesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetQualitiesResult> JALVOVIKIO_GetQualities(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetQualities(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetQualitiesResult>(query, id).ToList();
        }

        /// <summary>
        /// The result type is named in the singular (JALVOVIKIO_GetQuoteRowResult) while the method
        /// and the SQL function use the plural. Each list element is one row of the function's
        /// output.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetQuoteRowResult>> JALVOVIKIO_GetQuoteRowsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetQuoteRows(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetQuoteRowResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetQuoteRowResult> JALVOVIKIO_GetQuoteRows(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetQuoteRows(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetQuoteRowResult>(query, id).ToList();
        }

        /// <summary>
        /// Quote status rows with the optional id forwarded to the function.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetQuoteStatusesResult>> JALVOVIKIO_GetQuoteStatusesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetQuoteStatuses(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetQuoteStatusesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetQuoteStatusesResult> JALVOVIKIO_GetQuoteStatuses(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetQuoteStatuses(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetQuoteStatusesResult>(query, id).ToList();
        }

        /// <summary>
        /// Sales agent rows via the same one-argument query shape.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetSalesAgentsResult>> JALVOVIKIO_GetSalesAgentsAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetSalesAgents(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetSalesAgentsResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetSalesAgentsResult> JALVOVIKIO_GetSalesAgents(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetSalesAgents(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetSalesAgentsResult>(query, id).ToList();
        }

        /// <summary>
        /// No-argument function: the query carries no parameters, and the empty parentheses are
        /// required to call the table-valued function.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetSalesCatalogRowLotsResult>> JALVOVIKIO_GetSalesCatalogRowLotsAsync(ErpDatabaseContainer dbContext)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetSalesCatalogRowLots()";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetSalesCatalogRowLotsResult>(query).ToListAsync();
        }

        /// <summary>
        /// Blocking read of the same no-argument function; ToList again names the element type
        /// explicitly.
        /// </summary>
        public static List<JALVOVIKIO_GetSalesCatalogRowLotsResult> JALVOVIKIO_GetSalesCatalogRowLots(ErpDatabaseContainer dbContext)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetSalesCatalogRowLots()";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetSalesCatalogRowLotsResult>(query).ToList<JALVOVIKIO_GetSalesCatalogRowLotsResult>();
        }

        /// <summary>
        /// Sales catalog rows through another parameterless function. The method offers no filter,
        /// so callers get every row the function returns.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetSalesCatalogRowsResult>> JALVOVIKIO_GetSalesCatalogRowsAsync(ErpDatabaseContainer dbContext)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetSalesCatalogRows()";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetSalesCatalogRowsResult>(query).ToListAsync();
        }

        /// <summary>
        /// Synchronous version; identical SQL text to the async method, so both return the same
        /// rows at the same moment.
        /// </summary>
        public static List<JALVOVIKIO_GetSalesCatalogRowsResult> JALVOVIKIO_GetSalesCatalogRows(ErpDatabaseContainer dbContext)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetSalesCatalogRows()";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetSalesCatalogRowsResult>(query).ToList<JALVOVIKIO_GetSalesCatalogRowsResult>();
        }

        /// <summary>
        /// Score type rows with the optional id; like the rest of the class, the async method and
        /// its blocking twin differ only in how they wait for the rows.
        /// </summary>
        public static async Task<List<JALVOVIKIO_GetScoreTypesResult>> JALVOVIKIO_GetScoreTypesAsync(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetScoreTypes(@p0)";
            return await dbContext.Database.SqlQuery<JALVOVIKIO_GetScoreTypesResult>(query, id).ToListAsync();
        }

        public static List<JALVOVIKIO_GetScoreTypesResult> JALVOVIKIO_GetScoreTypes(ErpDatabaseContainer dbContext, int? id = null)
        {
            var query = $@"SELECT * FROM dbo.JALVOVIKIO_GetScoreTypes(@p0)";
            return dbContext.Database.SqlQuery<JALVOVIKIO_GetScoreTypesResult>(query, id).ToList();
        }
    }
}
