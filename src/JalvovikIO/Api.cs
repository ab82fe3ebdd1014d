/*
 * Gives one static entry point per portal entity, and each one awaits and returns the bool from
 * that entity's request helper. Authenticate passes the JalvovikIOManager credentials to the login
 * helper. Most methods take the ERP id and pass it on, and three take no id. For vehicle types, an
 * id of zero sends every row and a non-zero id sends only that row. A failure there is thrown as
 * JalvovikIOExceptions, not returned as false.
 */
namespace CyroNor.JalvovikIO
{
    public class Api
    {
        /// <summary>
        /// Succeeds when the login helper returns a non-null result, using the credentials from
        /// JalvovikIOManager.
        /// </summary>
        public static async Task<bool> Authenticate() => await Requests.Authentication.Helper.Authenticate(JalvovikIOManager.Username, JalvovikIOManager.Password, JalvovikIOManager.CompanyCode) != null;
        /// <summary>
        /// Quotes are forwarded to the QuoteRows helper.
        /// </summary>
        public static async Task<bool> CreateOrUpdateQuote(int id) => await Requests.QuoteRows.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateAdditionalFieldDefinitions(int id) => await Requests.AdditionalFieldDefinitions.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateAdditionalFields(int id) => await Requests.AdditionalFields.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateBom(int id) => await Requests.Boms.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateCertification(int id) => await Requests.Certifications.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateCities(int id) => await Requests.Cities.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateClosingCodes(int id) => await Requests.ClosingCodes.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateCommercials(int id) => await Requests.Commercials.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateCurrencies(int id) => await Requests.Currencies.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateCustomers(int id) => await Requests.Customers.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateDeclarations(int id) => await Requests.Declarations.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateDeliveries(int id) => await Requests.Deliveries.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateFefcoBoxes(int id) => await Requests.FefcoBoxes.Helper.Create(id);
        /// <summary>
        /// This method and the two sales catalog methods pass no id to their helpers.
        /// </summary>
        public static async Task<bool> CreateOrUpdateOutboundProductTransactionRows() => await Requests.OutboundProductTransactionRows.Helper.Create();
        public static async Task<bool> CreateOrUpdateQualities(int id) => await Requests.Qualities.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateScoreTypes(int id) => await Requests.ScoreTypes.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateQuoteStatuses(int id) => await Requests.QuoteStatuses.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateSalesAgents(int id) => await Requests.SalesAgents.Helper.Create(id);
        public static async Task<bool> CreateOrUpdateSalesCatalogRows() => await Requests.SalesCatalogRows.Helper.Create();
        public static async Task<bool> CreateOrUpdateSalesCatalogRowLots() => await Requests.SalesCatalogRowLots.Helper.Create();
        /// <summary>
        /// Returns true once every chunk of vehicle types has been posted with a 200 reply, and
        /// also when there is nothing to post.
        /// </summary>
        public static async Task<bool> CreateOrUpdateVehicleTypes(int id) => await Requests.VehicleTypes.Helper.Create(id);

        /**
         * BOM PROJECTS
         */
        public static async Task<bool> CreateOrUpdateBomProjects(int id) => await Requests.BomProjects.Helper.CreateOrUpdate(id);
    }
}
