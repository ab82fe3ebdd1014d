/*
 * Builds every portal URL from one base: Domain joins the protocol, the host and the /v2 version.
 * Entity routes add a path to Domain. AddMany, DeleteMany, UpdateMany, Truncate and Revoke are
 * bare suffixes that callers append to an entity route, so VehicleTypes plus AddMany ends in
 * /v2/vehicle-types/addmany. Every member is expression-bodied and rebuilt on each access.
 */
namespace CyroNor.JalvovikIO.Requests
{
    public class RoutesManager
    {
        private static string _protocol => "https://";
        /// <summary>
        /// Public despite the underscore. Changing it moves every route built on Domain, including
        /// Login, but not SocketDomain.
        /// </summary>
        public static string _apiVersion => "/v2";

        /// <summary>
        /// Uses wss and the same host as Domain, but has no version segment.
        /// </summary>
        public static string SocketDomain => "wss://api.connector.example";
        public static string Domain => _protocol + "api.connector.example" + _apiVersion;

        /// <summary>
        /// These hold no host. Used alone they are only a path, so they must follow an entity
        /// route.
        /// </summary>
        public static string AddMany => $"/addmany";
        public static string DeleteMany => $"/deletemany";
        public static string UpdateMany => $"/updatemany";
        public static string Truncate => $"/truncate";

        public static string Login => $"{Domain}/auth/login";

        public static string QuoteRow => $"{Domain}/quote-row";
        public static string OrderRows => $"{Domain}/orderrows";
        public static string Boms => $"{Domain}/bomitems";
        public static string ClosingCodes => $"{Domain}/closing-codes";

        /// <summary>
        /// The Deca routes nest: Deca ends in /deca, DecaDocuments in /deca/documents, DecaUpload
        /// in /deca/documents/upload, and DecaEnabled in /deca-settings/enabled.
        /// </summary>
        public static string Deca => $"{Domain}/deca";
        public static string DecaDocuments => $"{Deca}/documents";
        public static string DecaUpload => $"{DecaDocuments}/upload";
        public static string DecaSettings => $"{Domain}/deca-settings";
        public static string DecaEnabled => $"{DecaSettings}/enabled";

        /// <summary>
        /// Like AddMany, this is a bare suffix for appending to another route.
        /// </summary>
        public static string Revoke => $"/revoke";

        public static string QuoteStatus => $"{Domain}/quote-statuses";
        public static string Currencies => $"{Domain}/currencies";
        public static string Qualities => $"{Domain}/qualities";
        public static string FefcoBoxes => $"{Domain}/fefcoboxes";
        public static string ScoreTypes => $"{Domain}/score-types";
        public static string Certifications => $"{Domain}/certifications";
        public static string Declarations => $"{Domain}/declarations";
        public static string Customers => $"{Domain}/customers";
        public static string CustomerSeries => $"{Domain}/customer-series";
        public static string CityEvent => $"{Domain}/cities";
        public static string SalesAgents => $"{Domain}/salesagents";
        public static string SalesCatalogRow => $"{Domain}/salescatalogrow";
        public static string SalesCatalogRowLot => $"{Domain}/salescatalogrowlot";
        public static string Commercials => $"{Domain}/commercials";
        public static string Deliveries => $"{Domain}/deliveries";
        public static string OutboundProductTransactionRows => $"{Domain}/outboundproducttransactionrows";
        public static string OrderStatus => $"{Domain}/orderstatus";
        public static string Prototypes => $"{Domain}/prototypes";
        public static string AdditionalFieldDefinitions => $"{Domain}/additional-field-definitions";
        public static string AdditionalFields => $"{Domain}/additional-fields";
        public static string PrototypeTypes => $"{Domain}/prototype-types";
        public static string BusinessUnits => $"{Domain}/business-units";
        public static string PalletTypes => $"{Domain}/pallet-types";
        public static string Machines => $"{Domain}/machines";
        public static string CustomerStatisticalGroup => $"{Domain}/customer-statistical-group";
        public static string OrdersRequests => $"{Domain}/orders-requests";
        public static string AddressBooks => $"{Domain}/address-book";
        public static string Attachments => $"{Domain}/attachments";
        public static string ComboBoxes => $"{Domain}/combo-boxes";
        public static string ConaiCodifications => $"{Domain}/conai-codifications";
        public static string Destinations => $"{Domain}/destinations";
        public static string Finishings => $"{Domain}/finishings";
        public static string FluteDefinitions => $"{Domain}/flute-definitions";
        public static string PaperTypes => $"{Domain}/paper-types";
        /// <summary>
        /// Unlike the other entity routes, this one sits under an extra jalvovik-server segment.
        /// </summary>
        public static string SyncStatus => $"{Domain}/jalvovik-server/sync-status";
        public static string ProductCategories => $"{Domain}/product-categories";
        public static string VehicleTypes => $"{Domain}/vehicle-types";
    }
}
