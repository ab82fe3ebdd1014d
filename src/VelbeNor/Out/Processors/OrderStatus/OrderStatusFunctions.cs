/*
 * Turns production-status messages from the machine side into stock bookings against a production
 * order row, and records when a routing step is finished. The main builder works out a step
 * sequence and then books the input, output and to-stock transactions in that order, saving after
 * each. Reservation consumptions are booked last. Input consumption is spread over valid products
 * up to each one's balance, and waste quantities are then shared out over the rows it created. A
 * separate path soft-deletes what one machine event booked, and the close path checks these
 * bookings before it marks a routing step.
 */
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.ComboBoxItems;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using CyroNor.VelbeNor.Out.Classes;

namespace CyroNor.VelbeNor.Out.Processors.OrderStatus
{
	public static partial class OrderStatusFunctions
	{
		/// <summary>
		/// Result is the sequence from _parseLaminatorSequence, plus one when any non-deleted
		/// routing of the row runs on a machine in the configured corrugator group. For example, 2
		/// becomes 3 with a corrugator and stays 2 without one.
		/// </summary>
		private static async Task<int> _parseSequence(DRDataTransferOutOrderStatus orderStatus, int productionOrderRowId, ErpDatabaseContainer dbContext)
		{
			int corrugatorGroupId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:Corrugator");

			bool hasCorrugator = await dbContext.ProductionOrderRowRoutings
				.AsNoTracking()
				.Where(x => !x.IsDeleted
					&& x.ProductionOrderRowId == productionOrderRowId
					&& x.Machine.MachineGroupId == corrugatorGroupId)
				.AnyAsync();
			int sequence = await _parseLaminatorSequence(orderStatus, productionOrderRowId, dbContext);
			return hasCorrugator ? sequence + 1 : sequence;
		}

		/// <summary>
		/// Returns the stock lines of one product in one deposit that have positive stock, ordered
		/// oldest lot first, so callers can consume them first-in first-out.
		/// </summary>
		public static async Task<List<GetStockPerDepositResult>> _getReservationLotStock(int productId, int depositId, ErpDatabaseContainer dbContext)
		{
			List<GetStockPerDepositResult> result = new List<GetStockPerDepositResult>();
			result = await dbContext.GetStockPerDepositAsync(null, productId, null, null, null, null, new List<int>() { depositId }, null, true, true, false, false, true, null);

			List<KeyValuePair<GetStockPerDepositResult, DateTime>> sortedSupplierLots = new List<KeyValuePair<GetStockPerDepositResult, DateTime>>();
			foreach (GetStockPerDepositResult item in result.Where(x => x.Stock > 0))
			{
				// A line without a supplier lot gets the earliest possible date, so it sorts ahead
				// of every dated lot.
				if (string.IsNullOrEmpty(item.SupplierLot))
				{
					sortedSupplierLots.Add(new KeyValuePair<GetStockPerDepositResult, DateTime>(item, DateTime.MinValue));
					continue;
				}
				// A lot's age is the earliest issue date among non-deleted transaction rows
				// carrying that lot; a transaction with no issue date counts by its document date.
				DateTime date = await dbContext.ProductTransactionRows
					.Where(x => x.SupplierLot == item.SupplierLot
						&& !x.IsDeleted)
					.Select(x => x.ProductTransaction.IssueDate ?? x.ProductTransaction.DocumentDate)
					.MinAsync();
				sortedSupplierLots.Add(new KeyValuePair<GetStockPerDepositResult, DateTime>(item, date));
			}
			// OrderBy keeps the stock-procedure order for lines with equal dates, so undated lines
			// stay in their original relative order.
			return sortedSupplierLots.OrderBy(x => x.Value).Select(x => x.Key).ToList();
		}

		/// <summary>
		/// Soft-deletes everything one machine event booked on a production order row: its
		/// transaction rows, their waste quantities, and any transaction header left with no live
		/// rows. Returns true when the save changed at least one record.
		/// </summary>
		public static async Task<bool> _clearProductTransaction(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus, int productionOrderRowId)
		{
			int eventId = Convert.ToInt32(orderStatus.ProductionData.EventID);

			// The header's full row collection is included so the empty-header check below sees
			// every row of each header in memory, not only the rows matched here.
			List<ProductTransactionRow> productTransactionRows = await dbContext.ProductTransactionRows
				.Include("ProductTransaction.ProductTransactionRows")
				.Include("Product.ProductGroup")
				.Where(x => !x.IsDeleted
					&& x.ExternalEventId == eventId
					&& x.ProductionOrderRowId == productionOrderRowId)
				.ToListAsync();

			foreach (ProductTransactionRow ptr in productTransactionRows)
			{
				ptr.IsDeleted = true;
			}

			// The row ids are collected before the wastes are queried because the query filters on
			// ids rather than on the already-flagged rows.
			List<int> productTransactionRowIds = productTransactionRows.Select(y => y.Id).ToList();
			List<WasteQuantity> wasteQuantities = await dbContext.WasteQuantities
				.Where(x => !x.IsDeleted
					&& productTransactionRowIds.Contains(x.ProductTransactionRowId))
				.ToListAsync();

			foreach (WasteQuantity wq in wasteQuantities)
			{
				wq.IsDeleted = true;
			}

			// Rows are flagged before this check, so a header whose only rows were just deleted
			// now has no live rows and is deleted too. Headers that still hold rows from other
			// events stay.
			foreach (ProductTransaction pt in productTransactionRows
				.Select(x => x.ProductTransaction)
				.Where(x => !x.ProductTransactionRows.Any(y => !y.IsDeleted)))
			{
				pt.IsDeleted = true;
			}

			// All flags are written in one save, so rows, wastes and headers are persisted
			// together.
			return await dbContext.SaveChangesAsync() > 0;
		}

		/// <summary>
		/// Books the transactions for one routing status in the order IN, OUT, TOSTOCK, then
		/// reservation consumptions. Each stage is saved before the next builder runs. A false
		/// result comes only from a missing-deposit error or a save returning -1.
		/// </summary>
		private static async Task<bool> _createOrderStatusProductTransaction(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus, int productionOrderRowRoutingStatusId)
		{
			// The machine and the product's BOM chain down to each component's routing machine are
			// loaded here, so the builders can read them from this entity.
			ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus = await dbContext.ProductionOrderRowRoutingStatus
				.Include("Machine")
				.Include("ProductionOrderRow.Product.Boms.BomComponents.BomRouting.Machine")
				.Where(x => x.Id == productionOrderRowRoutingStatusId)
				.FirstAsync();

			// One sequence is computed and shared by the IN, OUT and TOSTOCK builders;
			// reservations use a separately derived sequence below.
			int sequence = await _parseSequence(orderStatus, productionOrderRowRoutingStatus.ProductionOrderRowId, dbContext);
			ProductTransaction inProductTransaction = await _createOrderStatusINProductTransaction(dbContext, orderStatus, productionOrderRowRoutingStatus, sequence, productionOrderRowRoutingStatusId);
			// A null transaction can mean either nothing to book or an error. Only the
			// missing-deposit error stops the chain; other errors stay on orderStatus and booking
			// continues.
			if (inProductTransaction == null)
			{
				if (orderStatus.Errors.Any(x => x.Message == "OrderStatusProductTransactions: INProductTransaction missing deposit"))
				{
					return false;
				}
			}
			if (inProductTransaction != null)
			{
				// A builder may return a transaction the context already tracks; it is added only
				// when detached, so the context never tracks it twice.
				if (dbContext.Entry(inProductTransaction).State == EntityState.Detached)
				{
					dbContext.ProductTransactions.Add(inProductTransaction);
				}
				if (await dbContext.SaveChangesAsync() == -1)
				{
					return false;
				}
			}

			// Runs after the IN save, so anything this builder reads from the database already
			// includes the input booking.
			ProductTransaction outProductTransaction = await _createOrderStatusOUTProductTransaction(dbContext, orderStatus, productionOrderRowRoutingStatus, sequence, productionOrderRowRoutingStatusId);
			if (outProductTransaction == null)
			{
				if (orderStatus.Errors.Any(x => x.Message == "OrderStatusProductTransactions: OUTProductTransaction missing deposit"))
				{
					return false;
				}
			}
			if (outProductTransaction != null)
			{
				if (dbContext.Entry(outProductTransaction).State == EntityState.Detached)
				{
					dbContext.ProductTransactions.Add(outProductTransaction);
				}
				if (await dbContext.SaveChangesAsync() == -1)
				{
					return false;
				}
			}
			
			ProductTransaction toStockProductTransaction = await _createOrderStatusTOSTOCKProductTransaction(dbContext, orderStatus, productionOrderRowRoutingStatus, sequence, productionOrderRowRoutingStatusId);
			if (toStockProductTransaction == null)
			{
				if (orderStatus.Errors.Any(x => x.Message == "OrderStatusProductTransactions: TOSTOCKProductTransaction missing deposit"))
				{
					return false;
				}
			}
			if (toStockProductTransaction != null)
			{
				if (dbContext.Entry(toStockProductTransaction).State == EntityState.Detached)
				{
					dbContext.ProductTransactions.Add(toStockProductTransaction);
				}
				if (await dbContext.SaveChangesAsync() == -1)
				{
					return false;
				}
			}

			// All reservation consumptions are attached first and then written in a single save.
			int sequenceForReservations = await _parseSequenceForReservations(orderStatus, productionOrderRowRoutingStatus.ProductionOrderRowId, dbContext);
			List<ProductTransaction> reservationProductTransactions = await _createConsumptionProductTransactions(dbContext, orderStatus, productionOrderRowRoutingStatus, sequenceForReservations, productionOrderRowRoutingStatusId);
			if (reservationProductTransactions != null && reservationProductTransactions.Any())
			{
				foreach (ProductTransaction reservationProductTransaction in reservationProductTransactions)
				{
					if (dbContext.Entry(reservationProductTransaction).State == EntityState.Detached)
					{
						dbContext.ProductTransactions.Add(reservationProductTransaction);
					}
				}
				if (await dbContext.SaveChangesAsync() == -1)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Marks the routing step matching orderStatus.Sequence as entered once IN, OUT and
		/// consumption bookings exist for the status. It adds a TOSTOCK booking if there is none
		/// and writes a production archive record. Returns false when the step cannot be found or
		/// the bookings are incomplete for a non-rework message.
		/// </summary>
		private static async Task<bool> _closeProduction(int productionOrderRowId, ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, DRDataTransferOutOrderStatus orderStatus, ErpDatabaseContainer dbContext)
		{
			bool result = true;
			List<ProductionOrderRowRouting> productionOrderRowRoutings = await dbContext.ProductionOrderRowRoutings.Where(x => !x.IsDeleted && x.ProductionOrderRowId == productionOrderRowId).ToListAsync();
			// Only non-deleted routings of the row are searched, and the step is matched by
			// sequence number, not by routing id.
			ProductionOrderRowRouting productionOrderRowRouting = productionOrderRowRoutings.SingleOrDefault(x => x.Sequence == orderStatus.Sequence);
			if (productionOrderRowRouting == null)
			{
				return false;
			}
			List<ProductTransaction> productTransactions = await dbContext.ProductTransactions.Include("ProductTransactionRows.ProductionOrderRowRoutingStatus").Where(x => x.ProductionOrderRowRoutingStatusId == productionOrderRowRoutingStatus.Id).ToListAsync();
			// The IN, OUT and TOSTOCK checks all test for the same order-status movement
			// treatment; they differ only in which rework flag must be clear or set.
			bool hasInTransaction = productTransactions.Any(x => x.MovementTreatmentId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus") && !orderStatus.ProductionData.IsReworkInput);
			bool hasOutTransaction = productTransactions.Any(x => x.MovementTreatmentId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus") && !orderStatus.ProductionData.IsReworkOutput);
			// Consumption is detected as any row on this status with a negative quantity, since
			// consumed stock is booked as negative rows.
			bool hasConsumptionTransaction = productTransactions.Any(x => x.ProductTransactionRows.Any(y => y.ProductionOrderRowRoutingStatus.Id == productionOrderRowRoutingStatus.Id && y.Quantity < 0));
			bool hasToStockTransaction = productTransactions.Any(x => x.MovementTreatmentId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus") && orderStatus.ProductionData.IsFromReworkInput);
			if (hasInTransaction && hasOutTransaction && hasConsumptionTransaction)
			{
				// The step's date is set only when no other routing of the row has a larger
				// quantity. For example, with quantities 500, 500 and 300, a step of 500 gets the
				// date and the step of 300 does not.
				if (productionOrderRowRoutings.Where(x => x.Id != productionOrderRowRouting.Id).All(x => x.Quantity <= productionOrderRowRouting.Quantity))
				{
					productionOrderRowRouting.Date = orderStatus.ProductionData.LastRecordedTime.Value;
				}
				productionOrderRowRouting.IsEnered = true;
				if (!hasToStockTransaction)
				{
					ProductTransaction toStockProductTransaction = await _createOrderStatusTOSTOCKProductTransaction(dbContext, orderStatus, productionOrderRowRoutingStatus, orderStatus.Sequence, productionOrderRowRoutingStatus.Id);
					if (toStockProductTransaction == null)
					{
						if (orderStatus.Errors.Any(x => x.Message == "OrderStatusProductTransactions: TOSTOCKProductTransaction missing deposit"))
						{
							return false;
						}
						else
						{
							// With no transaction built, the routing flag change is saved alone,
							// and success means exactly one changed record.
							result = await dbContext.SaveChangesAsync() == 1;
						}
					}
					else
					{
						if (dbContext.Entry(toStockProductTransaction).State == EntityState.Detached)
						{
							dbContext.ProductTransactions.Add(toStockProductTransaction);
						}
						int productTransactionRowSaveChangesResult = await dbContext.SaveChangesAsync();
						// One or two changed records count as success: the new transaction plus
						// the routing flag.
						result = productTransactionRowSaveChangesResult == 2 || productTransactionRowSaveChangesResult == 1;
					}
				}
				// The value of result from this point comes from the archive step. No archive
				// record gives true; otherwise it is the outcome of saving the record.
				DRDataTransferOutArchive produkcija = await _duplicateOrderStatusForProdukcija(productionOrderRowRoutingStatus, orderStatus, dbContext);
				if (produkcija == null)
				{
					result = true;
				}
				else
				{
					result = await produkcija.SaveToDatabase("CyroNor");
				}
			}
			else
			{
				// The method continues only when all three rework flags are set; otherwise it
				// returns false. The flag below is set on the tracked routing, and this method
				// does not save it.
				if (!orderStatus.ProductionData.IsReworkInput || !orderStatus.ProductionData.IsReworkOutput || !orderStatus.ProductionData.IsFromReworkInput)
				{
					result = false;
					return result;
				}
				productionOrderRowRouting.IsEnered = true;
			}
			return result;
		}
		
		/// <summary>
		/// Works like the other overload, but it passes productId on to the archive duplication and
		/// leaves the routing step's date unchanged.
		/// </summary>
		private static async Task<bool> _closeProduction(int productionOrderRowId, int productId, ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, DRDataTransferOutOrderStatus orderStatus, ErpDatabaseContainer dbContext)
		{
			bool result = true;
			List<ProductionOrderRowRouting> productionOrderRowRoutings = await dbContext.ProductionOrderRowRoutings.Where(x => !x.IsDeleted && x.ProductionOrderRowId == productionOrderRowId).ToListAsync();
			ProductionOrderRowRouting productionOrderRowRouting = productionOrderRowRoutings.SingleOrDefault(x => !x.IsDeleted && x.Sequence == orderStatus.Sequence);
			if (productionOrderRowRouting == null)
			{
				return false;
			}
			List<ProductTransaction> productTransactions = await dbContext.ProductTransactions.Include("ProductTransactionRows.ProductionOrderRowRoutingStatus").Where(x => x.ProductionOrderRowRoutingStatusId == productionOrderRowRoutingStatus.Id).ToListAsync();
			bool hasInTransaction = productTransactions.Any(x => x.MovementTreatmentId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus") && !orderStatus.ProductionData.IsReworkInput);
			bool hasOutTransaction = productTransactions.Any(x => x.MovementTreatmentId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus") && !orderStatus.ProductionData.IsReworkOutput);
			bool hasConsumptionTransaction = productTransactions.Any(x => x.ProductTransactionRows.Any(y => y.ProductionOrderRowRoutingStatus.Id == productionOrderRowRoutingStatus.Id && y.Quantity < 0));
			bool hasToStockTransaction = productTransactions.Any(x => x.MovementTreatmentId == AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus") && orderStatus.ProductionData.IsFromReworkInput);
			if (hasInTransaction && hasOutTransaction && hasConsumptionTransaction)
			{
				productionOrderRowRouting.IsEnered = true;
				if (!hasToStockTransaction)
				{
					ProductTransaction toStockProductTransaction = await _createOrderStatusTOSTOCKProductTransaction(dbContext, orderStatus, productionOrderRowRoutingStatus, orderStatus.Sequence, productionOrderRowRoutingStatus.Id);
					if (toStockProductTransaction == null)
					{
						if (orderStatus.Errors.Any(x => x.Message == "OrderStatusProductTransactions: TOSTOCKProductTransaction missing deposit"))
						{
							return false;
						}
						else
						{
							result = await dbContext.SaveChangesAsync() == 1;
						}
					}
					else
					{
						if (dbContext.Entry(toStockProductTransaction).State == EntityState.Detached)
						{
							dbContext.ProductTransactions.Add(toStockProductTransaction);
						}
						int productTransactionRowSaveChangesResult = await dbContext.SaveChangesAsync();
						result = productTransactionRowSaveChangesResult == 2 || productTransactionRowSaveChangesResult == 1;
					}
				}

				DRDataTransferOutArchive produkcija = await _duplicateOrderStatusForProdukcija(productionOrderRowRoutingStatus, orderStatus, dbContext, productId);
				if (produkcija == null)
				{
					result = true;
				}
				else
				{
					result = await produkcija.SaveToDatabase("CyroNor");
				}
			}
			else
			{
				if (!orderStatus.ProductionData.IsReworkInput || !orderStatus.ProductionData.IsReworkOutput || !orderStatus.ProductionData.IsFromReworkInput)
				{
					result = false;
					return result;
				}
				productionOrderRowRouting.IsEnered = true;
			}
			return result;
		}

		/// <summary>
		/// Builds the input consumption for a step. The consumed product is the BOM product of the
		/// previous sequence. The total used is spread over valid stock products as negative rows,
		/// and waste reasons are then attached to those rows.
		/// </summary>
		private static async Task<ProductTransaction> _createOrderStatusINProductTransaction(ErpDatabaseContainer dbContext, DRDataTransferOutOrderStatus orderStatus, ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, int sequence,
			int productionOrderRowRoutingStatusId)
		{
			int orderStatusId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineMaterialsMovementTreatments:OrderStatus");

			// The input of step n is the output of step n - 1. For example, a status at sequence 3
			// consumes the product that the BOM gives for sequence 2.
			int inputSequence = sequence - 1;
			// Components come from the first non-deleted BOM and are ordered by routing sequence,
			// with components that have no routing treated as sequence 0.
			List<BomComponent> bomComponents = productionOrderRowRoutingStatus.ProductionOrderRow.Product.Boms.FirstOrDefault(x => !x.IsDeleted)?.BomComponents.Where(x => !x.IsDeleted)
				.OrderBy(x => x.BomRouting?.Sequence ?? 0).ToList();
			bool shouldConsiderToStockQuantity;
			int productId = await _getBomProductBySequence(productionOrderRowRoutingStatusId, inputSequence, dbContext);
			if (productId == 0)
			{
				orderStatus.AddError("OrderStatusProductTransactions: INProductTransaction missing Product, smoe machine got added in VelbeNor");
				return null;
			}
			Product product = await dbContext.Products
				.Include("ProductGroup.Material")
				.Where(x => x.Id == productId)
				.FirstOrDefaultAsync();

			bool isLastMachine = orderStatus.IsLastMachine;

			// A finished good can only be consumed as input by the last machine.
			if (!isLastMachine && product.ProductGroup.Material.ProductTypeId == ProductGroupProductTypes.FinishedGood)
			{
				orderStatus.AddError("OrderStatusProductTransactions: INProductTransaction product is finished good and is not last machine");
				return null;
			}

			// The machine must be set up to take this material as input under the order-status
			// movement treatment; otherwise nothing is booked.
			if (!await dbContext.MachinesMaterials
				.Where(x => x.MachineId == productionOrderRowRoutingStatus.MachineId
					&& x.MaterialId == product.ProductGroup.MaterialId
					&& x.MovementTreatmentId == orderStatusId
					&& x.IsInputMaterial
					&& !x.IsDeleted)
				.AnyAsync())
			{
				orderStatus.AddError("OrderStatusProductTransactions: INProductTransaction machine not producing such material");
				return null;
			}

			ProductTransaction productTransaction =
				await _getProductTransaction(productionOrderRowRoutingStatus, product, false, dbContext, 0, null);
			if (productTransaction == null)
			{
				orderStatus.AddError("OrderStatusProductTransactions: INProductTransaction missing deposit");
				return null;
			}

			shouldConsiderToStockQuantity = await _shouldConsiderToStockQuantity(dbContext, product, inputSequence, productionOrderRowRoutingStatus, productTransaction.DepositId);

			// The summed quantities are in this step's units and are divided by the scale, then
			// rounded up. For example, good 100 with setup waste 10 and run waste 5 at scale 2
			// gives 115 / 2 = 57.5, and 58 is consumed.
			decimal scale = _getScale(orderStatus, bomComponents, sequence, true);
			decimal orderStatusQuantity = Math.Ceiling((Convert.ToInt32(orderStatus.ProductionData.GoodQuantity) +
													Convert.ToInt32(orderStatus.ProductionData.SetupWasteQuantity) +
													Convert.ToInt32(orderStatus.ProductionData.RunWasteQuantity) +
													Convert.ToInt32(orderStatus.ProductionData.WasteBeforeQuantity) +
													Convert.ToInt32(orderStatus.ProductionData.FromStockQuantity) +
													(shouldConsiderToStockQuantity ? Convert.ToInt32(orderStatus.ProductionData.ToStockQuantity) : 0)) /
				scale);
			List<ValidProduct> products = await _getValidProductsINProductTransaction(dbContext, product, inputSequence, productionOrderRowRoutingStatus, productTransaction.DepositId);
			List<ProductTransactionRow> createdProductTransactionRow = new List<ProductTransactionRow>();
			const int step = 1;
			const decimal skip = 0;
			// Each product takes as much as it can, up to its balance at the document date, until
			// the total is used up. For example, 58 over balances 40 and 30 books -40 and -18.
			// Products with no balance are skipped.
			foreach (ValidProduct validProduct in products)
			{
				decimal balance = await validProduct.GetBalance(dbContext, productTransaction.DocumentDate);
				if (balance <= 0 || orderStatusQuantity <= 0) continue;
				decimal mainQuantity = orderStatusQuantity > balance ? balance : orderStatusQuantity;
				// With a step of 1 and no offset, any fractional share is rounded up to a whole
				// unit.
				if (mainQuantity % step != skip)
				{
					mainQuantity = Math.Ceiling(mainQuantity);
				}
				if (mainQuantity <= 0) continue;
				ProductTransactionRow createdRow = await _getProductTransactionRow(productTransaction, validProduct.Product, productionOrderRowRoutingStatus, -mainQuantity, null,
					orderStatus, dbContext);
				if (createdRow != null)
				{
					createdProductTransactionRow.Add(createdRow);
				}
				// The remaining quantity is reduced even when no row was created for this product.
				orderStatusQuantity -= mainQuantity;
			}
			await _assignWasteReasons(dbContext, createdProductTransactionRow, products, orderStatus, scale);

			return productTransaction;
		}

		/// <summary>
		/// Shares the waste quantities over the created input rows. Rows of products not tied to a
		/// reservation are served first, and reservation rows only get what is left. Everything is
		/// saved at the end.
		/// </summary>
		private static async Task _assignWasteReasons(ErpDatabaseContainer dbContext, List<ProductTransactionRow> createdProductTransactionRow, List<ValidProduct> products,
			DRDataTransferOutOrderStatus orderStatus, decimal scale)
		{
			if (orderStatus.ProductionData == null || orderStatus.ProductionData.WasteReasons == null) return;
			List<WasteQuantity> wasteQuantities = await _getWasteQuantities(dbContext, orderStatus, scale);
			// The waste list is consumed as it is assigned, so rows processed later only see
			// quantities not already placed.
			if (!wasteQuantities.Any()) return;
			List<int> reservationProducts = products.Where(x => x.ReservationRowId != null).Select(x => x.Product.Id).Distinct().ToList();
			foreach (ProductTransactionRow productTransactionRow in createdProductTransactionRow.Where(x => !reservationProducts.Contains(x.ProductId)))
			{
				await _assignWasteQuantities(dbContext, wasteQuantities, productTransactionRow);
			}
			// Reservation rows are tried only if some waste is still unassigned.
			if (wasteQuantities.Any())
			{
				foreach (ProductTransactionRow productTransactionRow in createdProductTransactionRow.Where(x => reservationProducts.Contains(x.ProductId)))
				{
					await _assignWasteQuantities(dbContext, wasteQuantities, productTransactionRow);
				}
			}
			await dbContext.SaveChangesAsync();
		}

		/// <summary>
		/// Fills one row with waste quantities, largest first, taking each one that still fits in
		/// the row's remaining quantity. Assigned wastes are removed from the shared list.
		/// </summary>
		private static async Task _assignWasteQuantities(ErpDatabaseContainer dbContext,
			List<WasteQuantity> wasteQuantities, ProductTransactionRow productTransactionRow)
		{
			// Consumption rows are negative, so the absolute value is the room available for
			// waste.
			decimal rowQuantity = Math.Abs(productTransactionRow.MainQuantity);
			// The loop runs over a copy, so removing entries from the shared list inside it is
			// allowed. For example, a row of 100 with wastes 70, 50 and 20 takes 70, skips 50 and
			// takes 20, leaving 10.
			foreach (WasteQuantity wasteQuantity in wasteQuantities.OrderByDescending(x => x.Quantity).ToList())
			{
				if (wasteQuantity.Quantity <= rowQuantity)
				{
					wasteQuantity.ProductTransactionRowId = productTransactionRow.Id;
					dbContext.WasteQuantities.Add(wasteQuantity);
					if (wasteQuantity.WasteReason.ShouldReturnQuantityToStock)
					{
						// Returning a waste to stock is done through the same row the waste is
						// attached to.
						await _returnWasteQuantityToStock(dbContext, wasteQuantity, productTransactionRow);
					}
					wasteQuantities.Remove(wasteQuantity);
					rowQuantity = rowQuantity - wasteQuantity.Quantity;
				}
			}
			// The first waste that does not fit is split. A new record takes the row's remaining
			// quantity, and the original keeps the rest for later rows. For example, with a row of
			// 100 and wastes of 60 and 50, the 60 is assigned, leaving 40. The 50 is then split
			// into 40 on this row and 10 carried forward. A row already used up takes no split.
			if (rowQuantity > 0 && wasteQuantities.Any(x => x.Quantity > rowQuantity))
			{
				// The waste to split is the first one over the remaining room in list order, not
				// in size order.
				WasteQuantity wasteQuantity = wasteQuantities.First(x => x.Quantity > rowQuantity);
				decimal newWasteQuantityQuantity = wasteQuantity.Quantity - rowQuantity;
				WasteQuantity newWasteQuantity = new WasteQuantity
				{
					ProductTransactionRowId = productTransactionRow.Id,
					Quantity = rowQuantity,
					WasteReasonId = wasteQuantity.WasteReasonId,
					WasteReason = wasteQuantity.WasteReason
				};
				wasteQuantity.Quantity = newWasteQuantityQuantity;
				dbContext.WasteQuantities.Add(newWasteQuantity);
				if (wasteQuantity.WasteReason.ShouldReturnQuantityToStock)
				{
					// The quantity booked on this row goes back to stock; the remainder waits for later rows.
					await _returnWasteQuantityToStock(dbContext, newWasteQuantity, productTransactionRow);
				}
			}
		}
	}
}
