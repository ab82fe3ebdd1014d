/*
 * Describes the JSON shapes of portal order requests. A request carries customer and requester
 * fields plus separate lists of sheet rows and box rows. Each row has its own confirmed, refused
 * and deleted flags, an optional motive and a destination. HistoryObjectModel records a quantity
 * change with both quantities as text. The wrapper pairs a request with ERP records for display.
 */
using ERP.Database;
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.JalvovikIO.Serialization.ObjectModels
{
    public class OrdersRequestsObjectModel : IObjectModel
    {
        [DefaultValue(0)]
        public string _id { get; set; }
        /// <summary>
        /// When read with the client's settings, which use DateTimeZoneHandling.Local, this value
        /// is converted to local time.
        /// </summary>
        public DateTime requestDate { get; set; }
        public string customerCode { get; set; }
        /// <summary>
        /// Nullable, so a request can come without a sales agent.
        /// </summary>
        public int? salesAgentId { get; set; }
        public string customCode { get; set; }
        public string customerName { get; set; }
        public string requestedBy { get; set; }
        public string role { get; set; }
        /// <summary>
        /// Neither list has an initializer, so either is null when the JSON omits it.
        /// </summary>
        public List<SheetOrderRow> sheets { get; set; }
        public List<Box> boxes { get; set; }
        public bool isDeleted { get; set; }
        public bool isClosed { get; set; }
    }

    public class SheetOrderRow
    {
        public string Id { get; set; }
        public bool IsSheet { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsRefused { get; set; }
        public string? Motive { get; set; }
        /// <summary>
        /// Both quality ids are plain ints, so a missing value reads as 0 rather than null.
        /// </summary>
        public int RequestQualityId { get; set; }
        public int ScoreTypeId { get; set; }
        public string RequestedQualityCode { get; set; }
        public string RequestedQualityDescription { get; set; }
        public int ProductionQualityId { get; set; }
        public string Scores { get; set; }
        public int SheetLength { get; set; }
        public int SheetWidth { get; set; }
        public int Quantity { get; set; }
        public DateTime ShippingDate { get; set; }
        public int? CertificationId { get; set; }
        public string? CertificationCode { get; set; }
        public string? CertificationDescription { get; set; }
        public int? DeclarationId { get; set; }
        public string? DeclarationCode { get; set; }
        public string? DeclarationDescription { get; set; }
        public int? DestinationId { get; set; }
        public string DestinationCode { get; set; }
        public string? DestinationName { get; set; }
        /// <summary>
        /// Both default to an empty string, so they stay non-null unless the JSON sends an explicit
        /// null.
        /// </summary>
        public string ProductionQualityCode { get; set; } = string.Empty;
        public string ProductionQualityDescription { get; set; } = string.Empty;
    }

    public class Box
    {
        public string Id { get; set; }
        /// <summary>
        /// BomId is a plain int, so a box without a BOM reads as 0.
        /// </summary>
        public int BomId { get; set; }
        public string BomCode { get; set; }
        public string BomDescription { get; set; }
        public int Quantity { get; set; }
        public DateTime ShippingDate { get; set; }
        public bool IsBox { get; set; }
        public bool IsConfirmed { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsRefused { get; set; }
        public string? Motive { get; set; }
        public string? CustomerReference { get; set; }
        public int? DestinationId { get; set; }
        public string? DestinationCode { get; set; }
        public string? DestinationName { get; set; }
    }

    /// <summary>
    /// Both quantities are strings, so they are not checked as numbers when read.
    /// </summary>
    public class HistoryObjectModel
    {
        public string? username { get; set; }
        public string? reason { get; set; }
        public string? oldQuantity { get; set; }
        public string? newQuantity { get; set; }
        public DateTime updatedAt { get; set; }
    }

    public class OrdersRequestsObjectModelWrapper
    {
        /// <summary>
        /// Sets only the wrapped request. The text fields and the three ERP records stay null until
        /// assigned.
        /// </summary>
        public OrdersRequestsObjectModelWrapper(OrdersRequestsObjectModel expectantOrderRowObjectModel)
        {
            this.expectantOrderRowObjectModel = expectantOrderRowObjectModel;
        }
        public OrdersRequestsObjectModel expectantOrderRowObjectModel { get; set; }
        public string bomDescription1 { get; set; }
        public string parsedName { get; set; }
        public SalesAgent? salesAgent { get; set; }
        public Customer? customer { get; set; }
        public Commercial? commercial { get; set; }
    }
}
