/*
 * Converts order rows between the UI item and the transfer object model. Decode copies only the
 * document number and date back. Encode opens its own database context on each call. Keyed by the
 * row's sales and production order row ids, it loads deliveries, the trips reached through their
 * trip rows, top-level routing statuses, product transaction rows, the currency, the BOM and the
 * customer, and encodes each through the matching parser. EncodeMany calls Encode once per item,
 * so every item costs its own context and its own set of queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using CyroNor.PRIVERIO.Serialization.Serializers;
using ERP.Database;
using ERP.Database.Utilities;
using ERP.Database.Views;
using ERP.Domain;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    /***************
     * !NOTE: it does not care about matching database entities: only object model property to C# entity property
     ***************/
    public class OrderRowSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for null input; every field of the new item other than the two copied keeps
        /// its default value.
        /// </summary>
        public static OrderRowItem Decode(OrderRowObjectModel orderRowObjectModel)
        {
            if (orderRowObjectModel == null)
                return null;

            return new OrderRowItem()
            {
                FormattedDocumentNumber = orderRowObjectModel.documentNumber,
                DocumentDate = orderRowObjectModel.documentDate,
            };
        }

        /// <summary>
        /// Returns null for null input. Every query below leaves out soft-deleted rows through
        /// IsDeleted.
        /// </summary>
        public static OrderRowObjectModel Encode(OrderRowItem entity)
        {
            if (entity == null)
                return null;

            // NOTE: `Deliveries` from `OrderRowItem` class is always empty, let's get it from database instead
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Lets navigation properties load on first access. All nested encoding runs inside
                // the using block, while the context is still open.
                dbContext.Configuration.LazyLoadingEnabled = true;
                List<Delivery> deliveries = dbContext.Deliveries.Where(x => x.SalesOrderRowId == entity.SalesOrderRowId && !x.IsDeleted).ToList();
                SalesOrderRow salesOrderRow = dbContext.SalesOrderRows.Where(x => !x.IsDeleted && x.Id == entity.SalesOrderRowId).FirstOrDefault();
                // These ids feed the trip query below. A trip is kept when any of its non-deleted
                // trip rows points at one of these deliveries, so with no deliveries the trip list
                // comes back empty.
                List<int> deliveriesIds = deliveries.Select(d => d.Id).ToList();

                // ToList runs the query in the database before Select, so the per-trip encoding
                // runs in memory instead of being translated to SQL.
                List<TripObjectModel> trips = dbContext.Trips
                    .Where(x => x.TripRows.Any(y => deliveriesIds.Contains(y.DeliveryId) && !y.IsDeleted) && !x.IsDeleted).ToList()
                    .Select(x => TripSolmelioIOParser.Encode(x)).ToList();

                // Only root statuses of the production order row are taken, that is, those whose
                // father status id is null.
                List<ProductionOrderRowRoutingStatusObjectModel> productionOrderRowRoutingStatus = dbContext.ProductionOrderRowRoutingStatus.Where(
                    x => x.ProductionOrderRowId == entity.ProductionOrderRowId &&
                    x.FatherProductionOrderRowRoutingStatusId == null &&
                    !x.IsDeleted)
                    .ToList()
                    .Select(x => ProductionOrderRowRoutingStatusSolmelioIOParser.Encode(x)).ToList();

                // Starts as an empty list so the field is never null. The query runs only when the
                // row has a sales order row, and it matches transaction rows through their
                // delivery's sales order row id.
                List<PlainProductTransactionRowObjectModel> productTransactionRows = new List<PlainProductTransactionRowObjectModel>();
                //!NOTE: By design, a production order row can only have one SalesOrderRow related.
                // Although, SalesOrderRow programmed to be allow to produce more than once (SalesOrderRow.IsMultipleProduction).
                if (entity.SalesOrderRowId != null)
                    productTransactionRows = dbContext.ProductTransactionRows.Where(x => x.Delivery.SalesOrderRowId == entity.SalesOrderRowId && !x.IsDeleted).ToList().
                       Select(x => PlainProductTransactionRowSolmelioIOParser.Encode(x)).ToList();

                // Uses the sales order row's currency when there is one. When the row is missing
                // or has no currency, it falls back to the first non-deleted currency flagged
                // IsDefault, which may itself be null.
                var defaultCurrency = salesOrderRow != null && salesOrderRow.Currency != null ? salesOrderRow.Currency :
                    dbContext.Currencies.Where(x => !x.IsDeleted && x.IsDefault).FirstOrDefault();

                // Nullable price and stock become 0, and shipped quantity is 0 when no live sales
                // order row was found. firstProductionLoad is the first non-deleted transaction
                // row of the production order row in the order the database returns it, since no
                // ordering is applied.
                return new OrderRowObjectModel()
                {
                    bom = BomSolmelioIOParser.Encode(dbContext.Boms.Where(x => x.Id == entity.BomId && !x.IsDeleted).FirstOrDefault()),
                    customer = CustomerSolmelioIOParser.Encode(dbContext.Customers.Where(x => x.Id == entity.CustomerId && !x.IsDeleted).FirstOrDefault()),
                    documentNumber = entity.FormattedDocumentNumber,
                    productionOrderRowRoutingStatuses = productionOrderRowRoutingStatus,
                    documentDate = entity.DocumentDate,
                    currency = CurrencySolmelioIOParser.Encode(defaultCurrency),
                    customerReference = entity.CustomerReference,
                    customerReferenceRow = entity.CustomerReferenceRow,
                    customerReferenceDate = entity.CustomerReferenceDate,
                    confirmationNumber = entity.ConfirmationNumber,
                    confirmationDate = entity.ConfirmationPrintDateTime,
                    orderedQuantity = entity.OrderedQuantity,
                    producedQuantity = entity.ProducedQuantity,
                    price = entity.Price ?? 0m,
                    productionOrderRowIsClosed = entity.ProductionOrderRowIsClosed,
                    salesOrderRowIsClosed = entity.SalesOrderRowIsClosed,
                    hasStatus = entity.HasStatus,
                    shippingDate = entity.ShippingDate,
                    shippedQuantity = salesOrderRow != null ? salesOrderRow.ShippedQuantity : 0,
                    measureUnitCode = entity.InvoiceMeasureUnitCode,
                    deliveries = deliveries.Select(x => DeliverySolmelioIOParser.Encode(x)).ToList(),
                    productionDate = entity.ProductionDate,
                    stockQuantity = entity.CurrentStock ?? 0m,
                    firstProductionLoad = PlainProductTransactionRowSolmelioIOParser.Encode(
                        dbContext.ProductTransactionRows
                        .Where(x => x.ProductionOrderRowId == entity.ProductionOrderRowId && !x.IsDeleted).FirstOrDefault()),
                    udcNumber = entity.PalletsCount,

                    trips = trips,
                    productTransactionRows = productTransactionRows
                };
            }
        }

        /// <summary>
        /// ui models to object models communication bridge
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public static List<OrderRowObjectModel> EncodeMany(List<OrderRowItem> entities)
        {
            // A null list and an empty list both return null, not an empty list.
            if (entities == null || (entities != null && !entities.Any()))
                return null;

            var ret = new List<OrderRowObjectModel>();
            // Each item is encoded on its own. An item whose Encode throws is dropped silently, so
            // 3 items in can give 2 out, while a null item adds a null entry.
            entities.ToList().ForEach(entity =>
            {
                try
                {
                    ret.Add(Encode(entity));
                }
                catch (Exception) { }
            });
            return ret;
        }
    }
}
