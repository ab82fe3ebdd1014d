/*
 * Converts deliveries between the ERP.Database Delivery entity and the DeliveryObjectModel
 * exchange shape, and maps an incoming delivery onto a stored delivery id. Decode and Encode copy
 * scalar fields and pass the destination, the delivery mode and, when asked, the order rows to
 * their sibling parsers. TryGetId first calls GetId, which looks for an unused delivery of the
 * same sales order row at the same destination code. If that finds nothing and a destination is
 * given, TryGetId copies or builds a delivery for the received order row, inserts it and returns
 * the new id. All lookups and inserts run on the caller's dbContext, so the SaveChanges calls in
 * TryGetId also commit anything else that context is tracking.
 */
using System;
using System.Data.Entity;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DeliverySolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Builds an unsaved Delivery from a transfer model; the model's _id is not read, so the
        /// result carries no key. Destination takes the Destination member of what
        /// DestinationSolmelioIOParser.Decode returns, and stays null when that call returns null.
        /// </summary>
        public static Delivery Decode(DeliveryObjectModel DeliveryObjectModel, bool populateOrderRow = false)
        {
            if (DeliveryObjectModel == null)
                return null;

            Delivery Delivery = new Delivery()
            {
                CustomerReference = DeliveryObjectModel.customerReference,
                CustomerReferenceRow = DeliveryObjectModel.customerReferenceRow,
                CustomerReferenceDate = DeliveryObjectModel.customerReferenceDate,
                Price = DeliveryObjectModel.price,
                ShippingQuantity = DeliveryObjectModel.shippingQuantity,
                ShippingDate = DeliveryObjectModel.shippingDate,
                Destination = DestinationSolmelioIOParser.Decode(DeliveryObjectModel.destination)?.Destination,
                DeliveryMode = DeliveryModeSolmelioIOParser.Decode(DeliveryObjectModel.deliveryMode),
            };

            // Order rows are decoded only on request; the sales row decode is given false for its
            // own flag.
            if (populateOrderRow)
            {
                Delivery.SalesOrderRow = SalesOrderRowSolmelioIOParser.Decode(DeliveryObjectModel.salesOrderRow, false);
                Delivery.ProductionOrderRow = ProductionOrderRowSolmelioIOParser.Decode(DeliveryObjectModel.productionOrderRow);

            }

            return Delivery;
        }

        /// <summary>
        /// Returns null for a null entity; otherwise copies the entity's fields into a new model
        /// with the id written as a string.
        /// </summary>
        public static ObjectModels.DeliveryObjectModel Encode(Delivery entity, bool populateOrderRow = false)
        {
            if (entity == null)
            {
                return null;
            }

            // orderRowFullName joins the order document number and the row number with a dot, read
            // from the sales order row when one is set and from the production order row
            // otherwise; document 1042, row 3 gives "1042.3".
            DeliveryObjectModel model = new DeliveryObjectModel()
            {
                _id = entity.Id.ToString(),
                shippingQuantity = entity.ShippingQuantity,
                shippingDate = entity.ShippingDate,
                destination = DestinationSolmelioIOParser.Encode(entity.Destination),
                deliveryMode = DeliveryModeSolmelioIOParser.Encode(entity.DeliveryMode),
                customerReference = entity.CustomerReference,
                customerReferenceRow = entity.CustomerReferenceRow,
                customerReferenceDate = entity.CustomerReferenceDate,
                price = entity.Price,
                orderRowFullName = entity.SalesOrderRow != null ? string.Format("{0}.{1}", entity.SalesOrderRow.Order.DocumentNumber, entity.SalesOrderRow.RowNumber) : string.Format("{0}.{1}", entity.ProductionOrderRow.Order.DocumentNumber, entity.ProductionOrderRow.RowNumber),
            };
            // Nested order row models are filled only when populateOrderRow is true, the sales row
            // again with its own flag false.
            if (populateOrderRow)
            {
                model.salesOrderRow = SalesOrderRowSolmelioIOParser.Encode(entity.SalesOrderRow, false);
                model.productionOrderRow = ProductionOrderRowSolmelioIOParser.Encode(entity.ProductionOrderRow);
            }

            return model;
        }
        

        /// <summary>
        /// Returns the id of a stored delivery that the received one can be matched to, or 0 when
        /// there is none. A candidate must share the sales order row's row number and order
        /// document number, be not deleted, have a destination with the given code, and be unused:
        /// no non-deleted trip row points at it, and no non-deleted product transaction has a
        /// non-deleted row pointing at it.
        /// </summary>
        public static int GetId(ERP.Database.Delivery receivedDelivery, decimal receivedQuantity, ErpDatabaseContainer dbContext, ERP.Database.Destination destination)

        {
            if(receivedDelivery == null)
            {
                return 0;
            }
            // Only sales order rows with a destination are matched here; any other delivery always
            // yields 0, which sends TryGetId down its creation path.
            if (receivedDelivery.SalesOrderRow != null && destination != null)
            {

                // The first search also demands the exact received quantity, so a received 40
                // picks an unused delivery of 40 before any other unused delivery on that row.
                var delivery = dbContext.Deliveries
                   .FirstOrDefault(x =>
                       x.SalesOrderRow.RowNumber == receivedDelivery.SalesOrderRow.RowNumber
                       && x.SalesOrderRow.Order.DocumentNumber == receivedDelivery.SalesOrderRow.Order.DocumentNumber
                       && !x.IsDeleted
                       && x.Destination.Code == destination.Code
                       && x.ShippingQuantity == receivedQuantity
                       && !dbContext.TripRows.Where(y => y.DeliveryId == x.Id && !y.IsDeleted).Any()
                       && !dbContext.ProductTransactions.Where(k => !k.IsDeleted && k.ProductTransactionRows.Any(y => y.DeliveryId == x.Id && !y.IsDeleted)).Any()

                       );

                // The fallback search applies the same rules without the quantity, so an unused
                // delivery of 25 can take a received 40. FirstOrDefault has no ordering, so the
                // database decides which of several candidates is returned.
                if (delivery == null)
                {
                    delivery = dbContext.Deliveries
                       .FirstOrDefault(x =>
                           x.SalesOrderRow.RowNumber == receivedDelivery.SalesOrderRow.RowNumber
                           && x.SalesOrderRow.Order.DocumentNumber == receivedDelivery.SalesOrderRow.Order.DocumentNumber
                           && !x.IsDeleted
                           && x.Destination.Code == destination.Code
                           && !dbContext.TripRows.Where(y => y.DeliveryId == x.Id && !y.IsDeleted).Any()
                           && !dbContext.ProductTransactions.Where(k => !k.IsDeleted && k.ProductTransactionRows.Any(y => y.DeliveryId == x.Id && !y.IsDeleted)).Any()
                           );
                }
                

                if (delivery == null)
                {
                    return 0;
                }
                return delivery.Id;
            }
            return 0;
        }

        /// <summary>
        /// Returns the matched or newly created delivery id, or null when nothing could be matched
        /// or made; unlike GetId it never reports 0. Creation needs a non-null destination; without
        /// one, a failed match ends in null.
        /// </summary>
        public static int? TryGetId(ERP.Database.Delivery receivedDelivery, int? customerId, decimal receivedQuantity, DateTime transportDocumentDate, ErpDatabaseContainer dbContext, ERP.Database.Destination destination = null)
        {
            if (receivedDelivery == null)
                return null;

            // GetId only searches; the creation paths below run only when it returns 0.
            var id = GetId(receivedDelivery, receivedQuantity, dbContext, destination); 
                

            if(id == 0)
            {
                if (destination != null)
                {
                    // The production order row is checked first, so a received delivery carrying
                    // both rows follows this path.
                    if (receivedDelivery.ProductionOrderRow != null)
                    {
                        // Any non-deleted delivery of the same production order row is read
                        // untracked and used as a template; its quantity, dates and mode are kept,
                        // and the received quantity is not applied on this path.
                        var checkDelivery = dbContext.Deliveries
                       .AsNoTracking()
                       .FirstOrDefault(x =>
                           x.ProductionOrderRow.RowNumber == receivedDelivery.ProductionOrderRow.RowNumber
                           && x.ProductionOrderRow.Order.DocumentNumber == receivedDelivery.ProductionOrderRow.Order.DocumentNumber
                           && !x.IsDeleted
                       );

                        if (checkDelivery == null)
                        {
                            // FirstOrDefault over ids yields 0 when no matching row exists.
                            var productionOrderRowId = dbContext.ProductionOrderRows
                                .Where(x =>
                                x.RowNumber == receivedDelivery.ProductionOrderRow.RowNumber &&
                                x.Order.DocumentNumber == receivedDelivery.ProductionOrderRow.Order.DocumentNumber &&
                                !x.IsDeleted
                                ).Select(x => x.Id)
                                .FirstOrDefault();

                            // The default mode is tried first; DefaultIfEmpty(0) turns an empty
                            // result into 0, which the next check replaces with any non-deleted
                            // mode.
                            var deliveryModeId = dbContext.DeliveryModes
                                    .Where(x => x.IsDefault && !x.IsDeleted)
                                    .Select(x => x.Id)
                                    .DefaultIfEmpty(0)
                                    .FirstOrDefault();

                            if (deliveryModeId.IsNullOrZero())
                            {
                                deliveryModeId = dbContext.DeliveryModes
                                   .Where(x => !x.IsDeleted)
                                   .Select(x => x.Id)
                                   .DefaultIfEmpty(0)
                                   .FirstOrDefault();
                            }

                            // A fresh delivery takes its shipping date, original date and quantity
                            // from the received delivery, with Sequence 0.
                            checkDelivery = new Delivery()
                            {
                                ProductionOrderRowId = productionOrderRowId,
                                DeliveryModeId = deliveryModeId,
                                Sequence = 0,
                                ShippingDate = receivedDelivery.ShippingDate,
                                OriginalDate = receivedDelivery.ShippingDate,
                                ShippingQuantity = receivedDelivery.ShippingQuantity
                            };
                        }

                        // Resetting Id makes the untracked template be inserted as a new row
                        // rather than standing for the row it was read from; a fresh delivery
                        // already has 0.
                        checkDelivery.Id = 0;

                        // First throws when no destination has this code, so such a destination
                        // must already exist before this path runs.
                        checkDelivery.DestinationId = dbContext.Destinations
                            .Where(x => x.Code == destination.Code)
                            .First()
                            .Id;

                        dbContext.Deliveries.Add(checkDelivery);
                        dbContext.SaveChanges();
                        // After SaveChanges, Id holds the key assigned on insert.
                        return checkDelivery.Id;
                    }
                    if (receivedDelivery.SalesOrderRow != null)
                    {
                        // Any non-deleted delivery of the same sales order row serves as a
                        // template here, whatever its destination, quantity or trip and
                        // transaction links; only when none exists is a fresh one built below.
                        // Either way the new delivery takes the received quantity and the
                        // transport document date.
                        var checkDelivery = dbContext.Deliveries
                        .AsNoTracking()
                        .FirstOrDefault(x =>
                            x.SalesOrderRow.RowNumber == receivedDelivery.SalesOrderRow.RowNumber
                            && x.SalesOrderRow.Order.DocumentNumber == receivedDelivery.SalesOrderRow.Order.DocumentNumber
                            && !x.IsDeleted
                        );

                        if (checkDelivery == null)
                        {
                            // Yields 0 when no non-deleted sales order row matches.
                            var salesOrderRowId = dbContext.SalesOrderRows
                                .Where(x =>
                                x.RowNumber == receivedDelivery.SalesOrderRow.RowNumber &&
                                x.Order.DocumentNumber == receivedDelivery.SalesOrderRow.Order.DocumentNumber &&
                                !x.IsDeleted
                                ).Select(x => x.Id)
                                .FirstOrDefault();

                            var deliveryModeId = dbContext.DeliveryModes
                                    .Where(x => x.IsDefault && !x.IsDeleted)
                                    .Select(x => x.Id)
                                    .DefaultIfEmpty(0)
                                    .FirstOrDefault();

                            if (deliveryModeId.IsNullOrZero())
                            {
                                deliveryModeId = dbContext.DeliveryModes
                                   .Where(x => !x.IsDeleted)
                                   .Select(x => x.Id)
                                   .DefaultIfEmpty(0)
                                   .FirstOrDefault();
                            }

                            // On a fresh sales delivery, OriginalDate keeps the received
                            // delivery's shipping date while ShippingDate takes the transport
                            // document date.
                            checkDelivery = new Delivery()
                            {
                                SalesOrderRowId = salesOrderRowId,
                                DeliveryModeId = deliveryModeId,
                                Sequence = 0,
                                ShippingDate = transportDocumentDate.Date,
                                OriginalDate = receivedDelivery.ShippingDate,
                                ShippingQuantity = decimal.ToInt32(receivedQuantity)
                            };
                        }

                        checkDelivery.Id = 0;
                        // .Date drops the time of day.
                        checkDelivery.ShippingDate = transportDocumentDate.Date;
                        // decimal.ToInt32 truncates toward zero, so 12.7 becomes 12, and it throws
                        // OverflowException for values outside the int range.
                        checkDelivery.ShippingQuantity = decimal.ToInt32(receivedQuantity);

                        int? destinationId = null;
                        // When a customer id is given, a destination linked to that customer with
                        // the matching code is preferred.
                        if (customerId.HasValue)
                        {
                            destinationId = dbContext.CustomersDestinations
                           .Where(x => x.Destination.Code == destination.Code && x.CustomerId == customerId && !x.IsDeleted)
                           .Select(x => x.DestinationId)
                           .FirstOrDefault();
                        }

                        // Falls back to any destination with the code, whether or not it is linked
                        // to the customer.
                        if (destinationId.IsNullOrZero())
                        {
                            destinationId = dbContext.Destinations
                           .Where(x => x.Code == destination.Code)
                           .Select(x => x.Id)
                           .FirstOrDefault();
                        }

                        // If neither lookup finds an id, the template's DestinationId stays, or
                        // null for a fresh delivery.
                        if (!destinationId.IsNullOrZero())
                        {
                            checkDelivery.DestinationId = destinationId;
                        }
                        
                        dbContext.Deliveries.Add(checkDelivery);
                        dbContext.SaveChanges();
                        return checkDelivery.Id;
                    }
                }
                
               
            }

            // Reached when GetId matched, or when nothing was created because there was no
            // destination or neither order row was set; a 0 becomes null here.
            if (id.IsNullOrZero())
            {
                return null;
            }
            return id;
        }
    }
}
