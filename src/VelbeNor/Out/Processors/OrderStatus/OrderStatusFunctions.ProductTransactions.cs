/*
 * Turns a machine's order status into stock movement documents: ProductTransaction headers, each
 * with ProductTransactionRows. The consumption, OUT and TOSTOCK builders share dbContext and get
 * their header through _getProductTransaction, which reuses the non-deleted header for the same
 * day, machine, transaction type and deposit, or builds a new one. Rows are added to that header
 * by _getProductTransactionRow, so repeated calls for one day pile up on one document. Order
 * status checks that fail go to orderStatus.AddError, and the builder returns null.
 * _getWasteQuantities turns reported waste into WasteQuantity items, and
 * _returnWasteQuantityToStock writes one as an extra row and saves it.
 */
using CyroNor.VelbeNor.Out.Classes;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.ComboBoxItems;
using ERP.Domain.Helpers;
using ERP.Domain.Utilities.MathExtensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;


namespace CyroNor.VelbeNor.Out.Processors.OrderStatus
{
    public static partial class OrderStatusFunctions
    {

        /// <summary>
        /// Appends one row for the waste quantity to the header that productTransactionRow belongs
        /// to, copying that row's product, descriptions, dimensions, units, category, lot and
        /// links. It then saves, so the new row is stored on its own.
        /// </summary>
        private static async Task _returnWasteQuantityToStock(ErpDatabaseContainer dbContext, WasteQuantity wasteQuantity, ProductTransactionRow productTransactionRow)
        {
            // Saves every change still pending in the context before the new row is built, so that
            // work is stored before this method touches the header's rows.
            await dbContext.SaveChangesAsync();
            var wasteToStockProductTransactionRow = new ProductTransactionRow();
            wasteToStockProductTransactionRow.ProductTransaction = productTransactionRow.ProductTransaction;
            // Pallet movement rows are not counted. With three product rows and one pallet row,
            // the new row gets RowNumber 4. The count is taken before the row is added to the
            // collection.
            wasteToStockProductTransactionRow.RowNumber = productTransactionRow.ProductTransaction.ProductTransactionRows.Where(x => !x.IsPalletMovement).Count() + 1;
            wasteToStockProductTransactionRow.ProductId = productTransactionRow.ProductId;
            wasteToStockProductTransactionRow.Description1 = productTransactionRow.Description1;
            wasteToStockProductTransactionRow.Description2 = productTransactionRow.Description2;
            // Description3 carries the waste reason's text, which tells this row apart from the
            // row it was copied from.
            wasteToStockProductTransactionRow.Description3 = wasteQuantity.WasteReason.Description;
            wasteToStockProductTransactionRow.Dimension1 = productTransactionRow.Dimension1;
            wasteToStockProductTransactionRow.Dimension2 = productTransactionRow.Dimension2;
            wasteToStockProductTransactionRow.Dimension3 = productTransactionRow.Dimension3;
            wasteToStockProductTransactionRow.MainMeasureUnitId = productTransactionRow.MainMeasureUnitId;
            wasteToStockProductTransactionRow.AlternativeMeasureUnitId = productTransactionRow.AlternativeMeasureUnitId;
            wasteToStockProductTransactionRow.MainQuantity = wasteQuantity.Quantity;
            wasteToStockProductTransactionRow.Grammage = productTransactionRow.Grammage;
            // The boolean result of TryConvert is not checked, so AlternativeQuantity is whatever
            // the out value holds after the call.
            MeasureUnitsHelpers.TryConvert(wasteToStockProductTransactionRow.ProductId, wasteToStockProductTransactionRow.MainMeasureUnitId, wasteToStockProductTransactionRow.AlternativeMeasureUnitId, wasteToStockProductTransactionRow.Dimension1, wasteToStockProductTransactionRow.Dimension2, wasteToStockProductTransactionRow.Grammage ?? 0, wasteToStockProductTransactionRow.MainQuantity, out var alternativeQuantity);
            // First throws if no product matches the id; DecimalsNumber comes from the product's
            // group.
            var decimalsNumber = dbContext.Products.Where(x => x.Id == wasteToStockProductTransactionRow.ProductId).Select(x => x.ProductGroup.DecimalsNumber).First();
            wasteToStockProductTransactionRow.AlternativeQuantity = Math.Round(alternativeQuantity, decimalsNumber);
            wasteToStockProductTransactionRow.ProductCategoryId = productTransactionRow.ProductCategoryId;
            wasteToStockProductTransactionRow.ConaiId = productTransactionRow.ConaiId;
            wasteToStockProductTransactionRow.ProductionOrderRowId = productTransactionRow.ProductionOrderRowId;
            wasteToStockProductTransactionRow.ExternalEventId = productTransactionRow.ExternalEventId;
            wasteToStockProductTransactionRow.CreationDate = productTransactionRow.CreationDate;
            wasteToStockProductTransactionRow.SupplierLot = productTransactionRow.SupplierLot;
            // The row is attached through the header's collection only, so the SaveChangesAsync
            // below stores it through that relation.
            wasteToStockProductTransactionRow.ProductTransaction.ProductTransactionRows.Add(wasteToStockProductTransactionRow);

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Builds one WasteQuantity for each reported waste reason that can be matched to a stored
        /// WasteReason. The reported amount is divided by scale, so it is expressed in the same
        /// unit as the other order status quantities. Reasons with no match are left out of the
        /// list without an error.
        /// </summary>
        private static async Task<List<WasteQuantity>> _getWasteQuantities(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus, decimal scale)
        {
            var wasteQuantities = new List<WasteQuantity>();
            foreach (var velbeNorWasteReason in orderStatus.ProductionData.WasteReasons)
            {
                // An exact match needs both the description and the type, and only non-deleted
                // reasons count.
                var wasteReason = await dbContext.WasteReasons.Where(x => x.Description == velbeNorWasteReason.Reason && x.Type == velbeNorWasteReason.Type && !x.IsDeleted).FirstOrDefaultAsync();
                if (wasteReason == null)
                {
                    // Fallback: any non-deleted reason of the same type, with the description
                    // ignored.
                    wasteReason = await dbContext.WasteReasons.Where(x => x.Type == velbeNorWasteReason.Type && !x.IsDeleted).FirstOrDefaultAsync();
                }
                if (wasteReason != null)
                {
                    // Rounds up, so 7 reported with scale 2 gives 3.5, which becomes 4. A decimal
                    // scale of 0 makes this division throw.
                    var quantity = Math.Ceiling(velbeNorWasteReason.Quantity / scale);
                    wasteQuantities.Add(new WasteQuantity { WasteReason = wasteReason, Quantity = quantity });
                }
            }

            return wasteQuantities;
        }

        /// <summary>
        /// Writes automatic consumption rows, as negative quantities, for the reservation rows of
        /// this production order row at this sequence. All rows go on a header at the machine's
        /// deposit that uses the configured consumption transaction type. The returned list gets
        /// the header once for every row written.
        /// </summary>
        private static async Task<List<ProductTransaction>> _createConsumptionProductTransactions(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus, ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, int sequence, int productionOrderRowRoutingStatusId)
        {
            var productTransactions = new List<ProductTransaction>();

            var preMachineId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.DepositLocationTypes:PreMachine");
            var postMachineId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.DepositLocationTypes:PostMachine");
            var transactionTypeCode = AppSettings.GetValue<string>("Advanced.Serialization.VelbeNor.Interfaces.DrOutput.OrderStatus.AutomaticConsumptionTransactionTypeCode");
            // With no consumption type code configured, nothing is consumed and an empty list is
            // returned.
            if (string.IsNullOrWhiteSpace(transactionTypeCode))
            {
                return productTransactions;
            }

            // A code that matches no transaction type gives 0, which _getProductTransaction
            // handles through the same IsNullOrZero check as a missing custom type.
            var transactionTypeId = await dbContext.TransactionTypes.Where(x => !x.IsDeleted && x.Code == transactionTypeCode).Select(x => x.Id).FirstOrDefaultAsync();

            // Only products whose group enables order status unloads are consumed.
            // Product.ProductGroup is loaded here because the rounding below reads DecimalsNumber.
            var reservationRows = dbContext.ReservationRows.Where(x => !x.IsDeleted).Where(x => x.ProductionOrderRowId == productionOrderRowRoutingStatus.ProductionOrderRowId).Where(x => x.Sequence == sequence).Where(x => x.Product.ProductGroup.EnableOrderStatusUnloads).Include("Product.ProductGroup").ToList();
            foreach (var reservationRow in reservationRows)
            {
                // The deposit does not depend on the reservation row: it is the first non-deleted
                // pre-machine or post-machine location on the machine. A reservation row is
                // skipped when no such location exists.
                var depositId = await dbContext.DepositLocations.Where(x => x.MachineId == productionOrderRowRoutingStatus.MachineId).Where(x => x.LocationTypeId == preMachineId || x.LocationTypeId == postMachineId).Where(x => !x.IsDeleted).Select(x => x.DepositId).FirstOrDefaultAsync();
                if (!depositId.IsNullOrZero())
                {
                    var productTransaction = await _getProductTransaction(productionOrderRowRoutingStatus, null, false, dbContext, depositId, transactionTypeId);
                    if (productTransaction != null)
                    {
                        var productionOrderRowQuantity = dbContext.ProductionOrderRows.Where(x => x.Id == productionOrderRowRoutingStatus.ProductionOrderRowId).Select(x => x.Quantity).FirstOrDefault();
                        // The reported good quantity is converted to an int before it is used.
                        var goodQuantity = (decimal)Convert.ToInt32(orderStatus.ProductionData.GoodQuantity);
                        // Consumption is proportional to good output and made negative. Reserved
                        // 50 for an order row of 200 with 120 good gives 50 / 200 * 120 = 30,
                        // stored as -30.
                        var quantityToUnload = Math.Round(reservationRow.MainQuantity / productionOrderRowQuantity * goodQuantity, reservationRow.Product.ProductGroup.DecimalsNumber, MidpointRounding.AwayFromZero) * -1;
                        var stockItems = new List<GetStockPerDepositResult>();
                        var isSupplierLotNeeded = false;
                        // Lot-based unloading happens only when this setting is on and the product
                        // group requires supplier lots.
                        var useStockAndSupplierLots = AppSettings.GetValue<bool>("Advanced.Serialization.VelbeNor.Interfaces.DrOutput.OrderStatus.AutomaticConsumptionUseStockAndSupplierLots");
                        if (useStockAndSupplierLots)
                        {
                            isSupplierLotNeeded = await dbContext.Products.Where(x => x.Id == reservationRow.ProductId).Select(x => x.ProductGroup.IsSupplierLotNeeded).FirstOrDefaultAsync();
                        }
                        if (isSupplierLotNeeded)
                        {
                            // Each item returned holds the stock of one supplier lot in this
                            // deposit.
                            stockItems = await _getReservationLotStock(reservationRow.ProductId, depositId, dbContext);
                        }
                        else
                        {
                            // Without lots there is a single item holding exactly the amount to
                            // unload, so the loop below writes one row for the full quantity.
                            stockItems.Add(new GetStockPerDepositResult { Stock = -quantityToUnload, SupplierLot = null });
                        }
                        foreach (var stockItem in stockItems)
                        {
                            // In lot mode, the loop stops once the lots seen so far cover the
                            // whole amount.
                            if (useStockAndSupplierLots && quantityToUnload == 0)
                            {
                                break;
                            }
                            // Takes no more than the lot holds. Needing 30 with lots of 20 and 15
                            // writes -20, then min(15, 10) = 10 gives -10, and the loop then
                            // breaks. If the lots hold less in total, the rest is not written.
                            var quantity = Math.Round(Math.Min(stockItem.Stock, -quantityToUnload), reservationRow.Product.ProductGroup.DecimalsNumber, MidpointRounding.AwayFromZero);
                            quantityToUnload += quantity;
                            var transactionQuantity = -quantity;
                            await _getProductTransactionRow(productTransaction, reservationRow.Product, productionOrderRowRoutingStatus, transactionQuantity, stockItem.SupplierLot, orderStatus, dbContext);
                            productTransactions.Add(productTransaction);
                        }
                    }
                }
            }
            return productTransactions;
        }

        /// <summary>
        /// Builds the OUT movement for the product this machine produces at this routing sequence,
        /// or for the order row's own product on the last machine. Before any row is written, the
        /// product must exist, must not be a finished good unless this is the last machine, and
        /// must be set up on the machine as an output material with the order status treatment.
        /// </summary>
        private static async Task<ProductTransaction> _createOrderStatusOUTProductTransaction(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus,
            ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, int sequence, int productionOrderRowRoutingStatusId)
        {
            var orderStatusId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus");
            var bom = productionOrderRowRoutingStatus.ProductionOrderRow.Product.Boms.FirstOrDefault(x => !x.IsDeleted);
            // Only components with a routing are kept, ordered by the routing sequence. _getScale
            // uses them to find the divisor for this sequence.
            var bomComponents = bom?.BomComponents.Where(x => !x.IsDeleted && x.BomRoutingId.HasValue).OrderBy(x => x.BomRouting.Sequence).ToList();
            var productId = await _getBomProductBySequence(productionOrderRowRoutingStatusId, sequence, dbContext);
            if (orderStatus.IsLastMachine)
            {
                // On the last machine the finished order row product replaces the product found
                // for the sequence.
                productId = productionOrderRowRoutingStatus.ProductionOrderRow.ProductId;
            }
            if (productId == 0)
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: OUTProductTransaction missing Product, smoe machine got added in VelbeNor");
                return null;
            }
            var product = await dbContext.Products.Include("ProductGroup.Material").Where(x => x.Id == productId).FirstOrDefaultAsync();
            if (!orderStatus.IsLastMachine && product.ProductGroup.Material.ProductTypeId == ProductGroupProductTypes.FinishedGood)
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: OUTProductTransaction product is finished good and is not last machine");
                return null;
            }

            // IsInputMaterial is false here because the material must be one the machine outputs.
            if (!await dbContext.MachinesMaterials.Where(x => x.MachineId == productionOrderRowRoutingStatus.MachineId && x.MaterialId == product.ProductGroup.MaterialId && x.MovementTreatmentId == orderStatusId && !x.IsInputMaterial && !x.IsDeleted).AnyAsync())
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: OUTProductTransaction machine not producing such material");
                return null;
            }

            // Passing false makes the header look up the machine's pre-machine location when it
            // picks a deposit.
            var productTransaction = await _getProductTransaction(productionOrderRowRoutingStatus, product, false, dbContext);
            if (productTransaction == null)
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: OUTProductTransaction missing deposit");
                return null;
            }

            var scale = _getScale(orderStatus, bomComponents, sequence);
            // Rounds up after scaling: 250 good pieces with scale 100 gives 2.5, which becomes 3.
            var goodQuantity = Math.Ceiling((decimal)Convert.ToInt32(orderStatus.ProductionData.GoodQuantity) / scale);
            await _getProductTransactionRow(productTransaction, product, productionOrderRowRoutingStatus, goodQuantity, null, orderStatus, dbContext);

            return productTransaction;
        }

        /// <summary>
        /// Builds the TOSTOCK movement for the product that fed this machine, which is the BOM
        /// product of the previous sequence. Its row is written only when there is a positive
        /// to-stock quantity to record. The header is returned even when no row is added.
        /// </summary>
        private static async Task<ProductTransaction> _createOrderStatusTOSTOCKProductTransaction(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus,
            ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, int sequence, int productionOrderRowRoutingStatusId)
        {
            var orderStatusId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus");
            // The input comes from the step before this one, so sequence 3 reads the product of
            // sequence 2.
            var inputSequence = sequence - 1;
            var bom = productionOrderRowRoutingStatus.ProductionOrderRow.Product.Boms.FirstOrDefault(x => !x.IsDeleted);
            // Unlike the OUT case, components without a routing are kept here and sort first, as
            // sequence 0.
            var bomComponents = bom?.BomComponents.Where(x => !x.IsDeleted).OrderBy(x => x.BomRouting?.Sequence ?? 0).ToList();
            var productId = await _getBomProductBySequence(productionOrderRowRoutingStatusId, inputSequence, dbContext);
            if (productId == 0)
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: TOSTOCKProductTransaction missing Product, smoe machine got added in VelbeNor");
                return null;
            }
            var product = await dbContext.Products.Include("ProductGroup.Material").Where(x => x.Id == productId).FirstOrDefaultAsync();
            if (!orderStatus.IsLastMachine && product.ProductGroup.Material.ProductTypeId == ProductGroupProductTypes.FinishedGood)
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: OUTProductTransaction product is finished good and is not last machine");
                return null;
            }

            // The material must be configured as an input material of the machine, the opposite of
            // the OUT check.
            if (!await dbContext.MachinesMaterials.Where(x => x.MachineId == productionOrderRowRoutingStatus.MachineId && x.MaterialId == product.ProductGroup.MaterialId && x.MovementTreatmentId == orderStatusId && x.IsInputMaterial && !x.IsDeleted).AnyAsync())
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: TOSTOCKProductTransaction machine not producing such material");
                return null;
            }

            var productTransaction = await _getProductTransaction(productionOrderRowRoutingStatus, product, false, dbContext);
            if (productTransaction == null)
            {
                orderStatus.AddError($"{nameof(OrderStatusProductTransactions)}: TOSTOCKProductTransaction missing deposit");
                return null;
            }

            // When this returns false, the reported to-stock quantity is treated as 0 and no row
            // is written.
            var shouldConsiderToStockQuantity = await _shouldConsiderToStockQuantity(dbContext, product, inputSequence, productionOrderRowRoutingStatus, productTransaction.DepositId);

            var scale = _getScale(orderStatus, bomComponents, sequence, true);
            // Rounds up after scaling, the same way as the OUT good quantity: 130 with scale 100
            // gives 2.
            var toStockQuantity = Math.Ceiling((decimal)(shouldConsiderToStockQuantity ? Convert.ToInt32(orderStatus.ProductionData.ToStockQuantity) : 0) / scale);
            if (toStockQuantity > 0)
            {
                var productTransactionRow = await _getProductTransactionRow(productTransaction, product, productionOrderRowRoutingStatus, toStockQuantity, null, orderStatus, dbContext);
                // Description3 marks this row as a to-stock movement.
                productTransactionRow.Description3 = _toStockMovementsDescription3;
            }

            return productTransaction;
        }

        //Crea testata se non esiste
        private static async Task<ProductTransaction> _getProductTransaction(ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, Product product, bool isProductMachineOutput,
            ErpDatabaseContainer dbContext, int? depositId = 0, int? customTransactionTypeId = null)
        {
            // Resolves the transaction type and the deposit, then returns an existing header for
            // that key or a new header that is not attached to the context. It returns null only
            // when no deposit can be found.
            var preMachineId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.DepositLocationTypes:PreMachine");
            var postMachineId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.DepositLocationTypes:PostMachine");

            var productTransaction = new ProductTransaction();
            var transactionTypeId = customTransactionTypeId ?? 0;
            // A null or zero custom type falls back to the order status type that
            // TransformationHelpers gives for output or non-output movements.
            if (transactionTypeId.IsNullOrZero())
            {
                transactionTypeId = await TransformationHelpers.GetOrderStatusTransactionTypeId(dbContext, isProductMachineOutput);
            }
            if (depositId.IsNullOrZero())
            {
                if (depositId.IsNullOrZero())
                {
                    // Output movements use the machine's post-machine location and all others use
                    // the pre-machine location. A deposit passed in by the caller skips this
                    // lookup.
                    var locationTypeId = isProductMachineOutput ? postMachineId : preMachineId;
                    depositId = await dbContext.DepositLocations.Where(x => x.MachineId == productionOrderRowRoutingStatus.MachineId && x.LocationTypeId == locationTypeId && !x.IsDeleted).Select(x => x.DepositId).FirstOrDefaultAsync();
                }
                if (depositId.IsNullOrZero())
                {
                    return null;
                }
            }

            var endDate = productionOrderRowRoutingStatus.ProductionDataEndTime ?? productionOrderRowRoutingStatus.EndTime;
            // The document date is the day of the production data end time, or of EndTime when
            // that is missing. An end at 14:37 becomes midnight of the same day, so every status
            // from that day shares one header.
            var date = new DateTime(endDate.Year, endDate.Month, endDate.Day);
            if (await dbContext.ProductTransactions.Where(x => x.DocumentDate == date && x.MachineId == productionOrderRowRoutingStatus.MachineId && x.TransactionTypeId == transactionTypeId && x.DepositId == depositId && !x.IsDeleted).AnyAsync())
            {
                // The existing header comes back with its rows loaded, which later row numbering
                // and appends rely on.
                return await dbContext.ProductTransactions.Include("ProductTransactionRows").Where(x => x.DocumentDate == date && x.MachineId == productionOrderRowRoutingStatus.MachineId && x.TransactionTypeId == transactionTypeId && x.DepositId == depositId && !x.IsDeleted).FirstAsync();
            }

            productTransaction.TransactionTypeId = transactionTypeId;
            productTransaction.DocumentDate = date;
            productTransaction.DepositId = depositId ?? 0;
            productTransaction.MachineId = productionOrderRowRoutingStatus.MachineId;
            // The new header is only filled in here. It is not added to
            // dbContext.ProductTransactions in this method, and it gets its document number from
            // its type, date, deposit and machine.
            productTransaction.DocumentNumber = await TransformationHelpers.GetDocumentNumber(productTransaction);
            return productTransaction;
        }
    }
}
