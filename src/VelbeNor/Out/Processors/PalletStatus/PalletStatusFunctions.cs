/*
 * Turns pallet-status messages from a production interface into pallet and product-transaction
 * changes in the ERP database. It covers producing a new pallet, updating or deleting one,
 * consuming it on a machine, splitting it in quarantine and recording a return to stock. Most
 * paths follow one shape: they resolve a transaction type from configuration, get or create a
 * ProductTransaction and a ProductTransactionRow through TransformationHelpers, attach or detach
 * the pallet with AddToTransformation or RemoveFromTransformation, and save. Most methods work on
 * the caller's ErpDatabaseContainer and save as they go, so earlier steps stay saved when a later
 * step returns false. _getOrCreatePalletTypeId, IsConsumption and IsReturn open their own context
 * instead. Received quantities are scaled for paper-roll and roll-cut products, and multi-BOM
 * products also get assembler rows that draw from component pallets.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Threading.Tasks;
using CyroNor.Classes;
using CyroNor.VelbeNor.Out.Classes;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components.Notification;
using ERP.Domain.ComboBoxItems;
using ERP.Domain.Components;
using ERP.Domain.Extensions;
using ERP.Domain.Helpers;
using ERP.Domain.Utilities;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.VelbeNor.Out.Processors.PalletStatus
{
    public static class PalletStatusFunctions
    {
        /// <summary>
        /// Read from AppSettings on every access, with no caching. ManageReturn uses it to find the
        /// quarantine location inside the pallet's current deposit.
        /// </summary>
        public static int QuarantineDepositLocationTypeId
        {
            get
            {
                return AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.DepositLocationTypes:Quarantine");
            }
        }

        /// <summary>
        /// Looks up the transaction type whose Code equals the configured DRUtils code.
        /// FirstOrDefaultAsync yields 0 when no type matches. Consume, IsConsumption and IsReturn
        /// all compare against this id, so an unmatched code changes how those classify pallets.
        /// </summary>
        public static async Task<int> GetConsumptionTransactionTypeId(ErpDatabaseContainer dbContext)
        {
            string code = DRUtils.PalletStatusLocation99TransactionTypeCode;
            return await dbContext.TransactionTypes.Where(x => x.Code == code).Select(x => x.Id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same lookup for the production transaction type, used by Produce and by the multi-BOM
        /// assembler transaction. It yields 0 when the configured code has no match.
        /// </summary>
        public static async Task<int> GetProductionTransactionTypeId(ErpDatabaseContainer dbContext)
        {
            string code = DRUtils.PalletStatusProductionTransactionTypeCode;
            return await dbContext.TransactionTypes.Where(x => x.Code == code).Select(x => x.Id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// A plain cast of the numeric Transaction field with no range check. An unknown number
        /// becomes an undefined PalletTransactionEnum value rather than an error.
        /// </summary>
        public static PalletTransactionEnum GetTransaction(DRDataTransferOutPalletStatus palletStatus)
        {
            return (PalletTransactionEnum)palletStatus.Transaction;
        }

        /// <summary>
        /// Finds the non-deleted link between the pallet and its own inbound transaction row,
        /// reading without tracking, and passes it to ProductTransactionsHelpers. When no link
        /// exists, null is what gets passed on.
        /// </summary>
        public static async Task<bool> HasLaterMovements(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            ProductTransactionRowPallet productTransactionRowPallet = await dbContext.ProductTransactionRowPallets
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ProductTransactionRowId == pallet.InboundProductTransactionRowId && x.PalletId == pallet.Id && !x.IsDeleted);

            return await ProductTransactionsHelpers.HasLaterMovementsAsync(dbContext, productTransactionRowPallet);
        }

        /// <summary>
        /// Same link lookup as HasLaterMovements, but it calls the pallet-status variant of the
        /// helper. qualityDepositId defaults to 0 and is forwarded unchanged.
        /// </summary>
        public static async Task<bool> HasPalletStatusLaterMovementsAsync(Pallet pallet, ErpDatabaseContainer dbContext, int qualityDepositId = 0)
        {
            ProductTransactionRowPallet productTransactionRowPallet = await dbContext.ProductTransactionRowPallets
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ProductTransactionRowId == pallet.InboundProductTransactionRowId && x.PalletId == pallet.Id && !x.IsDeleted);

            return await ProductTransactionsHelpers.HasPalletStatusLaterMovementsAsync(dbContext, productTransactionRowPallet, qualityDepositId);
        }

        /// <summary>
        /// Clears IsDeleted, then re-attaches the pallet as a load to its inbound row and saves. It
        /// returns false when the inbound row can't be found. It returns true only when the save
        /// writes at least one row.
        /// </summary>
        public static async Task<bool> Revive(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            pallet.IsDeleted = false;

            ProductTransactionRow productTransactionRow = dbContext.ProductTransactionRows
                .FirstOrDefault(x => x.Id == pallet.InboundProductTransactionRowId);

            if (productTransactionRow != null)
            {
                pallet.AddToTransformation(productTransactionRow, dbContext, true);

                return await dbContext.SaveChangesAsync() > 0;
            }

            return false;
        }

        /// <summary>
        /// Detaches the pallet from its inbound row as a load, with managePallet false, then
        /// rewrites its fields from the message and attaches it again as a load. If the detach
        /// saves nothing, the method stops and returns false without touching the pallet's fields.
        /// When the re-attach saves, any trip rows still holding the old quantity are brought in
        /// line.
        /// </summary>
        public static async Task<bool> Update(DRDataTransferOutPalletStatus palletStatus, Pallet pallet, ErpDatabaseContainer dbContext)
        {
            bool removedFromTransform = await _removeFromProductTransactionRow(pallet.InboundProductTransactionRow, pallet, dbContext, true, false);

            if (removedFromTransform)
            {
                // _parseDateTime maps DateTime.MinValue to null, so a message without a production
                // time clears the stored value.
                pallet.ProductionDateTime = _parseDateTime(palletStatus.ProductionTime);

                // FirstAsync throws when no production order row has the pallet's
                // ProductionOrderRowId, including when that id is null.
                int productTypeId = await dbContext.ProductionOrderRows
                    .Where(x => x.Id == pallet.ProductionOrderRowId)
                    .Select(x => x.Product.ProductGroup.Material.ProductTypeId)
                    .FirstAsync();

                int paperRollProductTypeId = ProductGroupProductTypes.PaperRoll;
                decimal quantity = Convert.ToDecimal(palletStatus.Quantity);
                // For paper-roll products, the message quantity is multiplied by the order row's
                // Quantity. For example, 3 with a row quantity of 1200 gives 3600.
                if (productTypeId == paperRollProductTypeId)
                {
                    decimal paperRollWeight_g = await dbContext.ProductionOrderRows.Where(x => x.Id == pallet.ProductionOrderRowId).Select(x => x.Quantity).FirstAsync();
                    quantity *= paperRollWeight_g;
                }

                (bool isRoll, decimal packageWeightKg) = await _isRollCutBomProduct(pallet.ProductId, dbContext);
                // This scaling applies on top of the paper-roll one when both hold. Continuing the
                // example, 3600 with a package weight of 0.5 gives 1800. For products that aren't
                // roll-cut, the helper returns (false, 0) and the quantity stays as it is.
                if (isRoll)
                {
                    quantity *= packageWeightKg;
                }

                pallet.Quantity = quantity;

                // Convert.ToInt32 throws when PalletNumber can't be converted to an int.
                pallet.Sequence = System.Convert.ToInt32(palletStatus.PalletNumber);

                int? nextMachineId = null;
                // An unknown machine code makes FirstOrDefault return 0, which is turned into null
                // so no zero foreign key is stored. An empty code also leaves null, so Update
                // clears any NextMachineId the pallet had before.
                if (!string.IsNullOrEmpty(palletStatus.NextMachineCode))
                {
                    nextMachineId = dbContext.Machines.Where(x => x.Code == palletStatus.NextMachineCode && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
                    if (nextMachineId.IsNullOrZero()) nextMachineId = null;
                }

                pallet.NextMachineId = nextMachineId;

                // The pallet type is only filled when the pallet has none; an existing type is
                // kept even if the message names another. A result of 0 leaves it unset, whether
                // from missing codes or from a swallowed exception.
                if (pallet.PalletTypeId.IsNullOrZero())
                {
                    int palletTypeId = await _getOrCreatePalletTypeId(palletStatus);

                    if (!palletTypeId.IsNullOrZero())
                    {
                        pallet.PalletTypeId = palletTypeId;
                    }
                }

                // The pallet is re-attached as a load to the same inbound row it was detached from
                // at the start.
                bool updated = await _addToProductTransactionRow(pallet.InboundProductTransactionRow, pallet, dbContext);
                if (updated)
                {

                    // Only trip rows whose quantity differs from the new pallet quantity are
                    // returned, so an unchanged quantity leads to no trip-row save.
                    List<int> palletTripRowsIds = await _getToUpdateTripRowPallets(pallet, dbContext);
                    if (palletTripRowsIds.Any())
                    {
                        await _updateTripRowPallets(palletTripRowsIds, pallet.Quantity, dbContext);
                    }
                }


                return updated;

            }

            return false;
        }

        /// <summary>
        /// pallet.Quantity is taken into the query when it runs, which is after Update has assigned
        /// the new value.
        /// </summary>
        private static async Task<List<int>> _getToUpdateTripRowPallets(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            return await dbContext.TripRowPallets
                .Where(x => !x.IsDeleted && x.PalletId == pallet.Id && x.Quantity != pallet.Quantity)
                .Select(x => x.Id)
                .ToListAsync();

        }

        /// <summary>
        /// Loads the matching TripRowPallets, sets each one's Quantity and saves. It returns true
        /// when rows were written; Update awaits it without using the result.
        /// </summary>
        private static async Task<bool> _updateTripRowPallets(List<int> tripRowPalletIds, decimal newPalletQuantity, ErpDatabaseContainer dbContext)
        {
            (await dbContext.TripRowPallets
                .Where(x => tripRowPalletIds.Contains(x.Id))
                .ToListAsync())
                .ForEach(x => { x.Quantity = newPalletQuantity; });

            return await dbContext.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Moves the pallet from the deposit of its current location to toDepositId, using the
        /// transfer type named in AppSettings. It returns false when that setting is blank or names
        /// no non-deleted type. If the pallet's location is missing or deleted, the source deposit
        /// id is 0. After the pallet's TransferTo call completes, it returns true without checking
        /// any result from that call.
        /// </summary>
        public static async Task<bool> TransferTo(Pallet pallet, ErpDatabaseContainer dbContext, int toDepositId)
        {
            string transactionTypeCode = AppSettings.GetValue<string>("Advanced.Serialization.VelbeNor.TransferToQualityDepositTransactionType");
            if (string.IsNullOrWhiteSpace(transactionTypeCode))
                return false;

            int transactionTypeId = dbContext.TransactionTypes.Where(x => !x.IsDeleted && x.Code == transactionTypeCode).Select(x => x.Id).FirstOrDefault();
            if (transactionTypeId.IsNullOrZero())
                return false;

            int depositId = dbContext.DepositLocations.Where(x => !x.IsDeleted && x.Id == pallet.DepositLocationId).Select(x => x.DepositId).FirstOrDefault();

            await pallet.TransferTo(toDepositId, depositId, 1, dbContext, null, false, transactionTypeId);

            return true;
        }

        /// <summary>
        /// FirstAsync throws when the inbound row doesn't exist. For multi-BOM products, the
        /// assembler rows tagged with this pallet's SSCC are removed first, which releases the
        /// component pallets they consumed. Then the pallet itself is detached as a load, with
        /// managePallet left at its default of true.
        /// </summary>
        public static async Task<bool> Delete(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            ProductTransactionRow productTransactionRow = await dbContext.ProductTransactionRows.FirstAsync(x => x.Id == pallet.InboundProductTransactionRowId);

            if (await _isMultiBomProduct(pallet.ProductId, dbContext))
            {
                await _deleteMultiBomAssemblerProductTransactionRows(pallet, dbContext);
            }

            return await _removeFromProductTransactionRow(productTransactionRow, pallet, dbContext);
        }

        /// <summary>
        /// Consumes the whole pallet into a split-in-quarantine transaction row and creates two
        /// child pallets from it. The first carries quantityToRemove and is marked downloaded; the
        /// second carries the rest and goes back into stock at a destination deposit. Each step
        /// that fails adds an error to palletStatus and returns false, and whatever earlier steps
        /// saved stays saved.
        /// </summary>
        public static async Task<bool> SplitInQuarantine(Pallet pallet, DRDataTransferOutPalletStatus palletStatus, decimal quantityToRemove, ErpDatabaseContainer dbContext)
        {
            // The children go to the deposit's DefaultSplitLocationId when one is set. Otherwise
            // they go to the pallet's own location, which is also the result when the location row
            // isn't found, since that yields null.
            int? defaultSplitLocationId = dbContext.DepositLocations.Where(x => x.Id == pallet.DepositLocationId).Select(x => x.Deposit.DefaultSplitLocationId).FirstOrDefault();
            int depositLocationId = defaultSplitLocationId ?? pallet.DepositLocationId;
            int depositId = await dbContext.DepositLocations.Where(x => x.Id == depositLocationId).Select(x => x.DepositId).FirstOrDefaultAsync();


            // Despite the variable name, this is the split-in-quarantine transaction type. A
            // result of 0 means it isn't configured.
            int consumptionTransactionTypeId = await TransformationHelpers.GetSplitInQuarantineTransactionTypeId(dbContext);
            if (consumptionTransactionTypeId.IsNullOrZero())
            {
                palletStatus.AddError("Missing SplitInQuarantineTransactionTypeCode");
                return false;
            }

            // A configured machine code takes precedence over the message's code. An unknown code
            // gives machineId 0, which is still passed on to GetProductTransaction.
            string machineCode = AppSettings.GetValue<string>("Advanced.Serialization.VelbeNor.Interfaces.DrOutput.PalletStatus.SplitInQuarantineMachineCode");
            if (string.IsNullOrWhiteSpace(machineCode))
                machineCode = palletStatus.MachineCode;
            int machineId = await dbContext.Machines.Where(x => x.Code == machineCode && !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();


            // The transaction is keyed by type, machine, deposit, product and the calendar day of
            // the message TimeStamp. The helper returns null when it can't produce one.
            ProductTransaction productTransaction = await TransformationHelpers.GetProductTransaction(
                 consumptionTransactionTypeId,
                 machineId,
                 depositId,
                 palletStatus.TimeStamp.Date,
                 pallet.ProductId,
                 dbContext);

            if (productTransaction == null)
            {
                palletStatus.AddError("Cannot create consume producttransaction in SplitInQuarantine");
                return false;
            }

            // A null ProductionOrderRowId on the pallet is passed as 0.
            ProductTransactionRow productTransactionRow =
                await TransformationHelpers.GetProductTransactionRow(productTransaction.Id, pallet.ProductionOrderRowId ?? 0, pallet.ProductId, dbContext);

            if (productTransactionRow == null)
            {
                palletStatus.AddError("Cannot create consume producttransactionrow in SplitInQuarantine");
                return false;
            }

            // The original pallet is marked unloaded into the consumption row. These changes are
            // saved together with the first child pallet below.
            pallet.HasBeenDownloaded = true;
            pallet.OutboundProductTransactionRowId = productTransactionRow.Id;

            // scarico tutta la quantità nel pallet di quarantena
            Pallet unloadedPallet = new Pallet
            {
                Sscc = string.Empty,
                Barcode = string.Empty,
                ProductId = pallet.ProductId,
                OriginalProductionOrderRowId = pallet.ProductionOrderRowId,
                ProductionOrderRowId = pallet.ProductionOrderRowId,
                DepositLocationId = depositLocationId,
                FatherPalletId = pallet.Id,
                Quantity = quantityToRemove,
                HasBeenPrinted = false,
                HasBeenDownloaded = true,
                ExternalReference = pallet.ExternalReference,
                CertificationId = pallet.CertificationId,
                InboundProductTransactionRowId = productTransactionRow.Id,
                OutboundProductTransactionRowId = null,
                IsDeleted = false
            };

            // The quarantine child is attached to the same consumption row with isLoad false, and
            // its InboundProductTransactionRowId also points at that row.
            unloadedPallet.AddToTransformation(productTransactionRow, dbContext, false);

            dbContext.Pallets.Add(unloadedPallet);
            // The first save gives the new pallet its database Id, which BuildSscc needs. That is
            // why SSCC and barcode start empty and are filled in by a second save.
            if (dbContext.SaveChanges() == -1)
            {
                palletStatus.AddError("Cannot save consume transformation/AddToTransformation in pallet SplitInQuarantine");
                return false;
            }

            // The barcode is simply a copy of the SSCC built from the Id.
            unloadedPallet.Sscc = ERP.Domain.Components.Utility.BuildSscc(unloadedPallet.Id);
            unloadedPallet.Barcode = unloadedPallet.Sscc;

            if (dbContext.SaveChanges() == -1)
            {
                palletStatus.AddError("Cannot create sscc/save unloadedPallet sscc in SplitInQuarantine");
                return false;
            }

            // trova il magazzino di destinazione per il pallet di scarico

            int outboundTreatmentId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.TransactionTypeTreatments:Outbound");
            // The destination deposit comes first from an earlier non-deleted outbound
            // deposit-account transaction of this pallet whose holder deposit is the pallet's
            // current deposit; that transaction's DepositId is taken. This uses
            // pallet.DepositLocation, which must be available, and not depositId from the split
            // location.
            int depositAccountType = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.TransactionTypeAccountTypes:Deposit");
            int? transferToDepositId = dbContext.ProductTransactionRowPallets
                .Where(x => !x.IsDeleted &&
                            x.PalletId == pallet.Id &&
                            x.ProductTransactionRow.ProductTransaction.HolderDepositId == pallet.DepositLocation.DepositId &&
                            x.ProductTransactionRow.ProductTransaction.TransactionType.TreatmentId == outboundTreatmentId &&
                            x.ProductTransactionRow.ProductTransaction.TransactionType.AccountTypeId == depositAccountType)
                .Select(x => x.ProductTransactionRow.ProductTransaction.DepositId)
                .FirstOrDefault();

            // Fallback: a deposit whose QualityDepositId is the pallet's current deposit, which
            // treats that deposit as a quality deposit.
            if (transferToDepositId.IsNullOrZero())
                transferToDepositId = await dbContext.Deposits.Where(x => !x.IsDeleted && x.QualityDepositId == pallet.DepositLocation.DepositId).Select(x => x.Id).FirstOrDefaultAsync();

            // With neither lookup matching, the quarantine child and the consumption already saved
            // are left in place and false is returned.
            if (transferToDepositId.IsNullOrZero())
            {
                palletStatus.AddError("Missing transferToDeposit for creating transfer from qualitydeposit to deposit");
                return false;
            }


            // Same next-machine lookup as in Update: an empty or unknown code leaves null.
            int? nextMachineId = null;
            if (!string.IsNullOrEmpty(palletStatus.NextMachineCode))
            {
                nextMachineId = dbContext.Machines.Where(x => x.Code == palletStatus.NextMachineCode && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
                if (nextMachineId.IsNullOrZero()) nextMachineId = null;
            }

            // creo il pallet che verrà ristoccato
            Pallet storedPallet = new Pallet
            {
                Sscc = string.Empty,
                Barcode = string.Empty,
                ProductId = pallet.ProductId,
                OriginalProductionOrderRowId = pallet.ProductionOrderRowId,
                ProductionOrderRowId = pallet.ProductionOrderRowId,
                DepositLocationId = depositLocationId,
                FatherPalletId = pallet.Id,

                // queste qqt e' importante
                Quantity = pallet.Quantity - quantityToRemove,

                HasBeenPrinted = false,
                HasBeenDownloaded = false,
                ExternalReference = pallet.ExternalReference,
                CertificationId = pallet.CertificationId,
                InboundProductTransactionRowId = productTransactionRow.Id,
                OutboundProductTransactionRowId = null,
                IsDeleted = false,
                NextMachineId = nextMachineId
            };
            // The restocked child keeps the remainder, for example 500 − 120 = 380, and stays not
            // downloaded. It is linked to the consumption row only through
            // InboundProductTransactionRowId and is not passed through AddToTransformation here.
            dbContext.Pallets.Add(storedPallet);

            if (dbContext.SaveChanges() == -1)
            {
                palletStatus.AddError("Cannot save storedPallet in SplitInQuarantine");
                return false;
            }

            // Same two-step SSCC assignment as for the quarantine child.
            storedPallet.Sscc = ERP.Domain.Components.Utility.BuildSscc(storedPallet.Id);
            storedPallet.Barcode = storedPallet.Sscc;

            if (dbContext.SaveChanges() == -1)
            {
                palletStatus.AddError("Cannot create sscc/save storedPallet in SplitInQuarantine");
                return false;
            }

            // Moves only the restocked child to the destination deposit. This fails when the
            // transfer transaction type isn't configured.
            if (!await TransferTo(storedPallet, dbContext, transferToDepositId.Value))
            {
                palletStatus.AddError("Cannot save transfer in SplitInQuarantine");
                return false;
            }

            // Sync log entries are written for the restocked child only; the quarantine child gets
            // none here.
            SyncDataLog.Write(dbContext, DrDataTransferClass.CreatePallets, storedPallet.Id);
            SyncDataLog.Write(dbContext, DrDataTransferClass.UpdatePallets, storedPallet.Id);
            return true;
        }

        /// <summary>
        /// Only checks that a consumption code is configured, not that a transaction type with that
        /// code exists.
        /// </summary>
        public static bool CanConsume()
        {
            return !string.IsNullOrEmpty(DRUtils.PalletStatusLocation99TransactionTypeCode);
        }

        /// <summary>
        /// FirstAsync throws unless a non-deleted, not yet downloaded pallet has the message's
        /// SSCC. The includes load the location and the inbound transaction that the following
        /// steps read.
        /// </summary>
        public static async Task<bool> Consume(int machineId, DRDataTransferOutPalletStatus palletStatus, ErpDatabaseContainer dbContext)
        {
            int consumptionTransactionTypeId = await GetConsumptionTransactionTypeId(dbContext);

            Pallet pallet = await dbContext.Pallets
                .Include("DepositLocation")
                .Include("InboundProductTransactionRow.ProductTransaction")
                .Where(x => x.Sscc == palletStatus.SSCCNumber && !x.IsDeleted && !x.HasBeenDownloaded)
                .FirstAsync();

            if (pallet.InboundProductTransactionRow.IsSuspended)
            {
                // Se è Produzione Sospesa e lo facciamo passare per un'azione ODF è la consuzione del pallet il primo movimento di quel pallet.
                // Devo Validare il pallet, altrimenti il frontend non lo vede e non se lo lavora
                await TransformationHelpers.ConfirmPallet(pallet, dbContext);
            }

            // The consumption transaction is placed in the pallet's current deposit, for the
            // caller's machine and the day of the message TimeStamp.
            ProductTransaction productTransaction = await TransformationHelpers.GetProductTransaction(
                        consumptionTransactionTypeId,
                        machineId,
                        pallet.DepositLocation.DepositId,
                        palletStatus.TimeStamp.Date,
                        pallet.ProductId,
                        dbContext);

            // isLoad false attaches the pallet as an unload of the consumption row. The result is
            // true when that save writes rows.
            return await _addToProductTransactionRow(
                    await TransformationHelpers.GetProductTransactionRow(productTransaction.Id, pallet.ProductionOrderRowId ?? 0, pallet.ProductId, dbContext),
                    pallet,
                    dbContext,
                    false
                );
        }

        /// <summary>
        /// Opens its own context only to read the consumption type id. The passed pallet must have
        /// OutboundProductTransactionRow and its ProductTransaction reachable. A null pallet gives
        /// false.
        /// </summary>
        public static async Task<bool> IsConsumption(Pallet pallet)
        {
            if (pallet != null)
            {
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    int consumptionTransactionTypeId = await GetConsumptionTransactionTypeId(dbContext);
                    if (pallet.OutboundProductTransactionRow.ProductTransaction.TransactionTypeId == consumptionTransactionTypeId)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// FirstAsync throws when the pallet has no matching outbound row. The pallet is detached
        /// as an unload, the counterpart of Consume.
        /// </summary>
        public static async Task<bool> DeleteConsumption(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            ProductTransactionRow productTransactionRow = await dbContext.ProductTransactionRows.FirstAsync(x => x.Id == pallet.OutboundProductTransactionRowId);
            return await _removeFromProductTransactionRow(productTransactionRow, pallet, dbContext, false);
        }

        /// <summary>
        /// The inverse of IsConsumption: any outbound type other than consumption counts as a
        /// return. If the consumption code matches no type, the id is 0, so every pallet with an
        /// outbound row counts as a return.
        /// </summary>
        public static async Task<bool> IsReturn(Pallet pallet)
        {
            if (pallet != null)
            {
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    int consumptionTransactionTypeId = await GetConsumptionTransactionTypeId(dbContext);
                    if (pallet.OutboundProductTransactionRow.ProductTransaction.TransactionTypeId != consumptionTransactionTypeId)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the pallet to the first quarantine location of its current deposit, or leaves it
        /// where it is when there is none. It then records a BackInStockPallet with Managed false
        /// and no deposit or transaction type. OutboundProductTransactionRowId.Value throws when
        /// the pallet has no outbound row.
        /// </summary>
        public static async Task<bool> ManageReturn(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            int quarantineLocationTypeId = QuarantineDepositLocationTypeId;

            int quarantineLocationId = await dbContext.DepositLocations
                .Where(x => x.LocationTypeId == quarantineLocationTypeId && !x.IsDeleted && x.DepositId == pallet.DepositLocation.DepositId).Select(x => x.Id)
                .FirstOrDefaultAsync();


            if (! quarantineLocationId.IsNullOrZero())
            {
                pallet.ChangeLocation(quarantineLocationId);
            }

            BackInStockPallet backInStockPallet = new BackInStockPallet
            {
                PalletId = pallet.Id,
                OutboundProductTransactionRowId = pallet.OutboundProductTransactionRowId.Value,
                Managed = false,
                DepositId = null,
                TransactionTypeId = null
            };

            dbContext.BackInStockPallets.Add(backInStockPallet);
            // Notifications go out only after the save wrote rows and only when the
            // OutputProcessorsUtils check passes. Every recipient gets the same subject, built
            // from the SSCC, and the same body, built from the outbound document number.
            if (await dbContext.SaveChangesAsync() > 0)
            {
                if (OutputProcessorsUtils.IsMilalor())
                {
                    NotificationManager.SendNotification(1, 1, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1119, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1128, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1135, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1110, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1111, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1115, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1114, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");

                    NotificationManager.SendNotification(1, 1117, $"{pallet.Sscc} back in stock",
                    $"Shipped with document {pallet.OutboundProductTransactionRow.ProductTransaction.DocumentNumber}");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new pallet from the message and attaches it as a load to a production row,
        /// which is suspended when DRUtils says the deposit and location require it. Quantity
        /// scaling, next machine and pallet type follow the same rules as Update. Quarantine data
        /// and multi-BOM assembler rows are added before the final save.
        /// </summary>
        public static async Task<bool> Produce(
            DRDataTransferOutPalletStatus palletStatus,
            int machineId, 
            int depositId, 
            int depositLocationId, 
            int productId, 
            int productionOrderRowId, 
            ErpDatabaseContainer dbContext)
        {
            // The same flag goes to both the transaction and the row helper, so the two stay
            // consistent about suspension.
            bool isSuspended = DRUtils.GetProduceIsSuspended(depositId, depositLocationId, dbContext);

            int productionTransactionTypeId = await GetProductionTransactionTypeId(dbContext);

            // Unlike Consume, which uses the message TimeStamp, production is keyed by the day of
            // ProductionTime.
            ProductTransaction productTransaction = await TransformationHelpers.GetProductTransaction(
                    productionTransactionTypeId,
                    machineId, 
                    depositId, 
                    palletStatus.ProductionTime.Date, 
                    productId, 
                    dbContext, 
                    true, 
                    isSuspended
                );

            ProductTransactionRow productTransactionRow =
                await TransformationHelpers.GetProductTransactionRow(productTransaction.Id, productionOrderRowId, productId, dbContext, true, isSuspended);

            // The same paper-roll scaling as Update, keyed on the given order row. FirstAsync
            // throws when that row doesn't exist.
            int productTypeId = await dbContext.ProductionOrderRows
                .Where(x => x.Id == productionOrderRowId)
                .Select(x => x.Product.ProductGroup.Material.ProductTypeId)
                .FirstAsync();

            int paperRollProductTypeId = ProductGroupProductTypes.PaperRoll;
            decimal quantity = Convert.ToDecimal(palletStatus.Quantity);
            if (productTypeId == paperRollProductTypeId)
            {
                decimal paperRollWeight_g = await dbContext.ProductionOrderRows.Where(x => x.Id == productionOrderRowId).Select(x => x.Quantity).FirstAsync();
                quantity *= paperRollWeight_g;
            }

            (bool isRoll, decimal packageWeightKg) = await _isRollCutBomProduct(productId, dbContext);
            if (isRoll)
            {
                quantity *= packageWeightKg;
            }


            int? nextMachineId = null;
            if (!string.IsNullOrEmpty(palletStatus.NextMachineCode))
            {
                nextMachineId = dbContext.Machines.Where(x => x.Code == palletStatus.NextMachineCode && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
                if (nextMachineId.IsNullOrZero()) nextMachineId = null;
            }

            // The SSCC and barcode come straight from the message. The certification is copied
            // from the production row, and HasBeenPrinted is set to true.
            Pallet pallet = new Pallet
            {
                Sscc = palletStatus.SSCCNumber,
                Barcode = palletStatus.SSCCNumber,
                ProductId = productId,
                ProductionOrderRowId = productionOrderRowId,
                InboundProductTransactionRowId = productTransactionRow.Id,
                CertificationId = productTransactionRow.CertificationId,
                Sequence = System.Convert.ToInt32(palletStatus.PalletNumber),
                DepositLocationId = depositLocationId,
                Quantity = quantity,
                HasBeenPrinted = true,
                HasBeenDownloaded = false,
                IsDeleted = false,
                ProductionDateTime = _parseDateTime(palletStatus.ProductionTime),
                NextMachineId = nextMachineId,
            };

            int palletTypeId = await _getOrCreatePalletTypeId(palletStatus);
            if (!palletTypeId.IsNullOrZero())
            {
                pallet.PalletTypeId = palletTypeId;
            }

            // Quarantine data is set only when the message has a group. SetQuarantineGroupAndType
            // saves the context itself. A failure only adds an error; the pallet is still
            // produced.
            if (!string.IsNullOrWhiteSpace(palletStatus.QuarantineGroup))
            {
                await SetQuarantineGroupAndType(palletStatus, pallet, dbContext);

                if (pallet.QuarantineGroupId == 0
                 || pallet.QuarantineTypeId == 0)
                {
                    palletStatus.AddError(
                        $"Error elaborating {palletStatus.SSCCCounter}: - Cannot set QuarantineType/QuarantineGroup");
                }
            }

            // The assembler rows read the pallet's quantity, SSCC, order row and location, which
            // are all set above, so this must come after the pallet is built.
            if (await _isMultiBomProduct(productId, dbContext))
            {
                await _addMultiBomAssemblerProductTransactionRows(palletStatus, depositId, pallet, dbContext);
            }

            // Returns true when the save writes the pallet's load.
            return await _addToProductTransactionRow(productTransactionRow, pallet, dbContext);
        }

        /// <summary>
        /// Unless the license's company code is one of the two codes checked, this returns true
        /// without changing anything. Otherwise, each delivery of the order row that names another
        /// product is switched to productId. Deliveries already on a non-deleted trip row or
        /// referenced by a transaction row are skipped. The result is true unless the save returns
        /// -1.
        /// </summary>
        public static async Task<bool> TryUpdateProductionDeliveries(int productionOrderRowId, int productId, ErpDatabaseContainer dbContext)
        {
            if (ProductActivator.GetActiveLicenseData<string>("Customer.CompanyCode") != "LANDEBEX" && ProductActivator.GetActiveLicenseData<string>("Customer.CompanyCode") != "IXVILIX")
                return true;


            // Aggiorno la bolla di carico per conto di associata.
            // La bolla di carico deve diventare la bolla con il prodotto di tipo pallet presente a bordo meno pallets (di altro prodotto)
            List<Delivery> deliveries = await dbContext.Deliveries.Where(x => x.ProductionOrderRowId != null && x.ProductionOrderRowId == productionOrderRowId && x.ProductId != null && !x.IsDeleted)
                .ToListAsync();

            foreach (Delivery delivery in deliveries)
            {
                if (delivery.ProductId == productId)
                    continue;

                bool isAlreadyUpdated = await dbContext.TripRows.Where(x => x.DeliveryId == delivery.Id && !x.IsDeleted).AnyAsync();

                if (isAlreadyUpdated)
                    continue;

                bool isUnderConfiguration = await dbContext.ProductTransactionRows.Where(x => x.DeliveryId != null && x.DeliveryId == delivery.Id && !x.IsDeleted).AnyAsync();
                if (isUnderConfiguration)
                    continue;

                delivery.ProductId = productId;
            }

            return await dbContext.SaveChangesAsync() != -1;
        }

        /// <summary>
        /// Works in its own context, not the caller's. With only one code present, it looks up an
        /// existing PalletType by that code and never creates one. With both codes present, it
        /// resolves them as pallet products and finds or creates a combined type. Null input, both
        /// codes empty or any exception give 0.
        /// </summary>
        public static async Task<int> _getOrCreatePalletTypeId(DRDataTransferOutPalletStatus palletStatus)
        {

            if (palletStatus == null)
                return 0;

            if (string.IsNullOrEmpty(palletStatus.PalletType)
            && string.IsNullOrEmpty(palletStatus.TopPalletType))
                return 0;

            try
            {
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    if (string.IsNullOrEmpty(palletStatus.TopPalletType))
                        return await dbContext.PalletTypes.Where(x => x.Code == palletStatus.PalletType).Where(x => !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();

                    if (string.IsNullOrEmpty(palletStatus.PalletType))
                        return await dbContext.PalletTypes.Where(x => x.Code == palletStatus.TopPalletType).Where(x => !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();

                    return await _getMultiplePalletTypeId(palletStatus, dbContext);
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Identical codes mean two pallets of one product stacked together; different codes mean a
        /// base pallet and a top pallet.
        /// </summary>
        private static async Task<int> _getMultiplePalletTypeId(DRDataTransferOutPalletStatus palletStatus, ErpDatabaseContainer dbContext)
        {
            if (palletStatus.PalletType == palletStatus.TopPalletType)
            {
                return await _getMultipleSamePalletTypeId(palletStatus, dbContext);
            }
            else
            {
                return await _getMultipleDifferentPalletTypeId(palletStatus, dbContext);
            }
        }

        /// <summary>
        /// Reuses any non-deleted type that has a detail for this pallet product with Quantity 2,
        /// whatever other details that type holds. Otherwise it creates one: for product code "P1",
        /// the code is "P1+P1" and Description1 is "2 x " plus the product's description. The
        /// single detail row has Quantity 2.
        /// </summary>
        private static async Task<int> _getMultipleSamePalletTypeId(DRDataTransferOutPalletStatus palletStatus, ErpDatabaseContainer dbContext)
        {
            int palletTypeProductId = await dbContext.Products.Where(x => x.Code == palletStatus.PalletType && !x.IsDeleted && x.ProductGroup.Material.ProductTypeId == ProductGroupProductTypes.Pallet).Select(x => x.Id).FirstOrDefaultAsync();
            if (palletTypeProductId.IsNullOrZero())
                return 0;

            int existingPalletType = dbContext.PalletTypeDetails.Where(x => x.ProductId == palletTypeProductId && !x.IsDeleted && !x.PalletType.IsDeleted).Where(x => x.Quantity == 2).Select(x => x.PalletTypeId).FirstOrDefault();
            if (!existingPalletType.IsNullOrZero())
                return existingPalletType;

            Product palletTypeProduct = await dbContext.Products.Where(x => x.Id == palletTypeProductId).FirstAsync();
            PalletType newPalletType = new PalletType
            {
                Code = palletTypeProduct.Code + "+" + palletTypeProduct.Code,
                Description1 = (2 + " x " + palletTypeProduct.Description1),
                Description2 = "",
                Description3 = "",
                Width = 0,
                Length = 0,
                IsFromSupplier = false
            };
            PalletTypeDetail palletTypeDetailRow = new PalletTypeDetail { Sequence = 1, ProductId = palletTypeProductId, Quantity = 2 };
            newPalletType.PalletTypeDetails.Add(palletTypeDetailRow);

            dbContext.PalletTypes.Add(newPalletType);
            await dbContext.SaveChangesAsync();

            return newPalletType.Id;
        }

        /// <summary>
        /// Both codes must resolve to non-deleted products of the pallet product type, or the
        /// result is 0. PalletType comes first and TopPalletType second in productIds, which fixes
        /// the Sequence and the order within the code.
        /// </summary>
        private static async Task<int> _getMultipleDifferentPalletTypeId(DRDataTransferOutPalletStatus palletStatus, ErpDatabaseContainer dbContext)
        {
            int palletProductTypeId = ProductGroupProductTypes.Pallet;

            List<int> productIds = new List<int>();

            int palletProductId = await dbContext.Products.Where(x => x.Code == palletStatus.PalletType).Where(x => !x.IsDeleted)
                .Where(x => x.ProductGroup.Material.ProductTypeId == palletProductTypeId)
                .Select(x => x.Id).FirstOrDefaultAsync();
            if (palletProductId.IsNullOrZero())
                return 0;

            productIds.Add(palletProductId);

            int topPalletProductId = await dbContext.Products.Where(x => x.Code == palletStatus.TopPalletType).Where(x => !x.IsDeleted)
                .Where(x => x.ProductGroup.Material.ProductTypeId == palletProductTypeId)
                .Select(x => x.Id).FirstOrDefaultAsync();
            if (topPalletProductId.IsNullOrZero())
                return 0;

            productIds.Add(topPalletProductId);


            // Details of either product are grouped by pallet type, and a type matches when its
            // group has as many distinct rows as there are products, which is 2. Details for other
            // products are filtered out first, so a type holding extra products can still match.
            int existingPalletTypeId = dbContext.PalletTypeDetails.Where(x => productIds.Contains(x.ProductId) && !x.IsDeleted && !x.PalletType.IsDeleted)
                .GroupBy(x => x.PalletTypeId)
                .Where(x => x.Distinct().Count() == productIds.Count)
                .Select(x => x.Key).FirstOrDefault();

            if (!existingPalletTypeId.IsNullOrZero())
                return existingPalletTypeId;


            // A new type gets the code "A+B" and takes Description1 from the base product and
            // Description2 from the top product's Description1. Each product gets one detail row
            // with quantity 1 and Sequence 1 or 2.
            PalletType newPalletType = new PalletType { Code = "", Description1 = "", Description2 = "", Description3 = "", Width = 0, Length = 0, IsFromSupplier = false };
            foreach (int productId in productIds)
            {
                Product product = await dbContext.Products.Where(x => x.Id == productId).FirstAsync();
                if (String.IsNullOrEmpty(newPalletType.Code)) newPalletType.Code = product.Code;
                else newPalletType.Code += ("+" + product.Code);

                if (String.IsNullOrEmpty(newPalletType.Description1)) newPalletType.Description1 = product.Description1;
                else if (String.IsNullOrEmpty(newPalletType.Description2)) newPalletType.Description2 = product.Description1;

                PalletTypeDetail palletTypeDetailRow =
                    new PalletTypeDetail { Sequence = productIds.IndexOf(productId) + 1, ProductId = productId, Quantity = decimal.One };
                newPalletType.PalletTypeDetails.Add(palletTypeDetailRow);
            }

            dbContext.PalletTypes.Add(newPalletType);
            await dbContext.SaveChangesAsync();

            return newPalletType.Id;
        }

        /// <summary>
        /// DateTime.MinValue, the default of an unset DateTime, is treated as no value.
        /// </summary>
        static private DateTime? _parseDateTime(DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue)
                return null;

            return dateTime;
        }

        /// <summary>
        /// Finds or creates the group item by name in the "QuarantineGroups" combo box. Then it
        /// finds or creates the type item named group plus "-" plus code, for example "A" and "7"
        /// give "A-7", in "QuarantineTypes", using QuarantineName as its resource key. A lookup or
        /// creation that yields 0 leaves that pallet field unchanged. The final save covers
        /// everything pending in the context.
        /// </summary>
        public static async Task SetQuarantineGroupAndType(DRDataTransferOutPalletStatus palletStatus, Pallet pallet, ErpDatabaseContainer dbContext)
        {
            int quarantineGroupComboBoxItemId = await dbContext.ComboBoxItems.Where(x => !x.IsDeleted && x.ComboBox.Description == "QuarantineGroups" && x.Name == palletStatus.QuarantineGroup).Select(x => x.Id).FirstOrDefaultAsync();
            if (quarantineGroupComboBoxItemId.IsNullOrZero())
            {
                quarantineGroupComboBoxItemId = await _createComboboxItem("QuarantineGroups", palletStatus.QuarantineGroup, dbContext);
            }

            if (!quarantineGroupComboBoxItemId.IsNullOrZero())
            {
                if (pallet.QuarantineGroupId != quarantineGroupComboBoxItemId)
                    pallet.QuarantineGroupId = quarantineGroupComboBoxItemId;
            }

            string quarantineTypeName = palletStatus.QuarantineGroup + "-" + palletStatus.QuarantineCode;

            int quarantineTypeComboBoxItemId = await dbContext.ComboBoxItems.Where(x => !x.IsDeleted && x.ComboBox.Description == "QuarantineTypes" && x.Name == quarantineTypeName).Select(x => x.Id).FirstOrDefaultAsync();
            if (quarantineTypeComboBoxItemId.IsNullOrZero())
            {
                quarantineTypeComboBoxItemId = await _createComboboxItem("QuarantineTypes", quarantineTypeName, dbContext, palletStatus.QuarantineName);
            }

            if (!quarantineTypeComboBoxItemId.IsNullOrZero())
            {
                if (pallet.QuarantineTypeId != quarantineTypeComboBoxItemId)
                    pallet.QuarantineTypeId = quarantineTypeComboBoxItemId;
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// The combo box is found by Description; if none matches, reading .Id throws a
        /// NullReferenceException. SortIndex follows the highest existing index, for example 4
        /// becomes 5, and an empty list gives 1. The returned Id is the one the save assigns, or 0
        /// when the save returns -1.
        /// </summary>
        private static async Task<int> _createComboboxItem(string comboboxName, string comboboxItemName, ErpDatabaseContainer dbContext, string translatedName = "")
        {
            ComboBoxItem comboBoxItem = new ComboBoxItem
            {
                ComboBoxId = dbContext.ComboBoxes.FirstOrDefault(x => x.Description == comboboxName).Id,
                Name = comboboxItemName,
                NameResourceKey = string.IsNullOrWhiteSpace(translatedName) ? comboboxItemName : translatedName,
                SortIndex = dbContext.ComboBoxItems.Where(x => !x.IsDeleted && x.ComboBox.Description == comboboxName).Max(x => x.SortIndex).GetValueOrDefault(0) + 1
            };

            dbContext.ComboBoxItems.Add(comboBoxItem);

            if (await dbContext.SaveChangesAsync() != -1)
                return comboBoxItem.Id;

            return 0;
        }



        /// <summary>
        /// A product counts as multi-BOM only when it has a non-deleted MultiBom and the assembler
        /// machine exists. With the machine missing, no assembler rows are created or deleted.
        /// </summary>
        private static async Task<bool> _isMultiBomProduct(int productId, ErpDatabaseContainer dbContext)
        {
            int multiBomMachineId = await _getMultiBomMachineId(dbContext);
            return await dbContext.MultiBoms.AsNoTracking().Where(x => x.ProductId == productId && !x.IsDeleted).AnyAsync() && !multiBomMachineId.IsNullOrZero();
        }

        /// <summary>
        /// Takes the first non-deleted BOM for the product, with no ordering. Only a RollCut BOM
        /// yields true, with ConaiWeight divided by 1000, so 250 becomes 0.25. The included
        /// BomDetail must be present for this to work.
        /// </summary>
        private static async Task<(bool, decimal)> _isRollCutBomProduct(int productId, ErpDatabaseContainer dbContext)
        {
            Bom activeBom = await dbContext.Boms.Include("BomDetail").Where(x => x.ProductId == productId && !x.IsDeleted).AsNoTracking().FirstOrDefaultAsync();

            if (activeBom != null)
            {
                if (activeBom.Type == (int)BomType.RollCut)
                {
                    return (true, activeBom.BomDetail.ConaiWeight / 1000);
                }
            }

            return (false, 0);
        }

        /// <summary>
        /// The assembler machine is the non-deleted one in the configured machine group with code
        /// "MNT". The result is 0 when there is none.
        /// </summary>
        private static async Task<int> _getMultiBomMachineId(ErpDatabaseContainer dbContext)
        {
            int machineGroupId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.MachineGroups:Assembler");

            return await dbContext.Machines.Where(x => x.MachineGroupId == machineGroupId && x.Code == "MNT" && !x.IsDeleted).Select(x => x.Id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Finds rows in the same production order whose Description3 holds this pallet's SSCC,
        /// which is the tag that _feedMultiBomComponentQuantity writes. Each component pallet
        /// linked to a row is detached as an unload, and then the row is soft-deleted.
        /// </summary>
        private static async Task _deleteMultiBomAssemblerProductTransactionRows(Pallet pallet, ErpDatabaseContainer dbContext)
        {
            int productionOrderId = await dbContext.ProductionOrderRows.AsNoTracking().Where(x => x.Id == pallet.ProductionOrderRowId).Select(x => x.ProductionOrderId).FirstAsync();

            List<ProductTransactionRow> multiBomProductTransactionRows = await dbContext.ProductTransactionRows.Include("ProductTransactionRowPallets.Pallet")
                .Where(x => x.ProductionOrderRowId != null && x.Description3 == pallet.Sscc && x.ProductionOrderRow.ProductionOrderId == productionOrderId && !x.IsDeleted).ToListAsync();

            foreach (ProductTransactionRow row in multiBomProductTransactionRows)
            {
                foreach (ProductTransactionRowPallet rowPallet in row.ProductTransactionRowPallets.Where(x => !x.IsDeleted).ToList())
                {
                    await _removeFromProductTransactionRow(row, rowPallet.Pallet, dbContext, false);
                }

                row.IsDeleted = true;
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Creates one production transaction on the assembler machine for the deposit and the
        /// production day. Each non-deleted component then gets its own row fed from component
        /// pallets. FirstAsync throws without a MultiBom, but callers check _isMultiBomProduct
        /// first.
        /// </summary>
        private static async Task _addMultiBomAssemblerProductTransactionRows(DRDataTransferOutPalletStatus palletStatus, int depositId, Pallet pallet, ErpDatabaseContainer dbContext)
        {
            MultiBom multiBom = await dbContext.MultiBoms.Include("MultiBomComponents.Bom").AsNoTracking().Where(x => x.ProductId == pallet.ProductId && !x.IsDeleted).FirstAsync();
            int multiBomMachineId = await _getMultiBomMachineId(dbContext);

            ProductTransaction productTransaction = await TransformationHelpers.GetProductTransaction(
                    await GetProductionTransactionTypeId(dbContext),
                    multiBomMachineId,
                    depositId,
                    palletStatus.ProductionTime.Date,
                    pallet.ProductId,
                    dbContext,
                    isProduction: true
                );

            foreach (var multiBomComponent in multiBom.MultiBomComponents.Where(x => !x.IsDeleted))
            {
                await _addMultiBomComponentProductTransactionRow(productTransaction.Id, palletStatus.ProductionTime.Date, pallet, multiBomComponent, dbContext);
            }
        }

        private static async Task _addMultiBomComponentProductTransactionRow(int productTransactionId, DateTime productionDate, Pallet pallet, MultiBomComponent multiBomComponent, ErpDatabaseContainer dbContext)
        {
            // Rounds the required component quantity up to a whole number. For example, 10 × 0.33
            // = 3.3 becomes 4, and 1000 × 0.125 stays 125.
            decimal necessaryQuantity = Math.Ceiling(pallet.Quantity * multiBomComponent.Ratio);

            await _feedMultiBomComponentQuantity(productionDate, productTransactionId, pallet, multiBomComponent, necessaryQuantity, dbContext);
        }

        /// <summary>
        /// Candidates are free pallets of the component's product in the same production order and
        /// the same deposit as the assembled pallet. They must have been loaded on or before the
        /// production date and have no link to a transaction dated after it. They come back in
        /// database order, which drives the greedy pick below.
        /// </summary>
        private static async Task<List<Pallet>> _getMultiBomComponentPallets(DateTime productionDate, Pallet pallet, MultiBomComponent multiBomComponent, ErpDatabaseContainer dbContext)
        {
            int productionOrderId = await dbContext.ProductionOrderRows.AsNoTracking().Where(x => x.Id == pallet.ProductionOrderRowId).Select(x => x.ProductionOrderId).FirstAsync();
            int depositId = await dbContext.DepositLocations.AsNoTracking().Where(x => x.Id == pallet.DepositLocationId).Select(x => x.DepositId).FirstAsync();

            return await dbContext.Pallets
                .Where(
                    x => x.ProductId == multiBomComponent.Bom.ProductId &&
                         !x.HasBeenDownloaded &&
                         !x.IsDeleted &&
                         x.OutboundProductTransactionRowId == null &&
                         x.InboundProductTransactionRow != null &&
                         x.ProductionOrderRow.ProductionOrderId == productionOrderId &&
                         x.DepositLocation.DepositId == depositId &&
                         x.InboundProductTransactionRow.ProductTransaction.DocumentDate <= productionDate &&
                         !x.ProductTransactionRowPallets.Any(xx => !xx.IsDeleted && xx.ProductTransactionRow.ProductTransaction.DocumentDate > productionDate))
                .ToListAsync();
        }

        /// <summary>
        /// Greedily consumes whole pallets that fit into the remaining need. If a shortfall is
        /// left, it splits the first remaining pallet that is larger than the shortfall. For
        /// example, a need of 300 with pallets 100, 250 and 400 takes 100, leaving 200. It then
        /// skips 250 and 400 as too large for whole use and splits 250 into 200 and 50, consuming
        /// the 200 part. When no pallet is large enough, the shortfall stays uncovered. With no
        /// candidates at all, nothing is written.
        /// </summary>
        private static async Task _feedMultiBomComponentQuantity(
            DateTime productionDate, 
            int productTransactionId, 
            Pallet pallet, 
            MultiBomComponent multiBomComponent, 
            decimal necessaryQuantity, 
            ErpDatabaseContainer dbContext)
        {
            List<Pallet> availablePallets = await _getMultiBomComponentPallets(productionDate, pallet, multiBomComponent, dbContext);

            if (availablePallets.Any())
            {
                List<Pallet> toDownloadPallets = new List<Pallet>();

                foreach (Pallet availablePallet in availablePallets.ToList())
                {
                    if (availablePallet.Quantity <= necessaryQuantity)
                    {
                        toDownloadPallets.Add(availablePallet);
                        availablePallets.Remove(availablePallet);
                        necessaryQuantity -= availablePallet.Quantity;
                        if (necessaryQuantity == decimal.Zero)
                            break;
                    }
                }

                // The row's order row is taken from a leftover candidate, or from the first
                // consumed pallet when every candidate was taken.
                int productionOrderRowId =
                    (!availablePallets.Any() ? toDownloadPallets.First().ProductionOrderRowId : availablePallets.First().ProductionOrderRowId).Value;

                ProductTransactionRow productTransactionRow = await TransformationHelpers.AddProductTransactionRow(
                        multiBomComponent.Bom.ProductId,
                        productionOrderRowId,
                        productTransactionId,
                        dbContext
                    );
                // Description3 tags the row with the assembled pallet's SSCC so that
                // _deleteMultiBomAssemblerProductTransactionRows can find it again.
                productTransactionRow.Description3 = pallet.Sscc;

                if (necessaryQuantity > decimal.Zero && availablePallets.Any(x => x.Quantity > necessaryQuantity))
                {
                    Pallet availablePallet = availablePallets.First(x => x.Quantity > necessaryQuantity);

                    // The split uses quantities {shortfall, rest}. The code takes the first
                    // returned link's pallet as the portion to consume.
                    List<ProductTransactionRowPallet> productTransactionRowPallets = await new ProductTransactionRowPallet { Pallet = availablePallet, ProductTransactionRowId = productTransactionRow.Id }.SplitAsync(productTransactionRow, new List<decimal> { necessaryQuantity, availablePallet.Quantity - necessaryQuantity }, dbContext);
                    availablePallet.HasBeenDownloaded = true;
                    availablePallet.OutboundProductTransactionRowId = productTransactionRow.Id;

                    await dbContext.SaveChangesAsync();

                    // Child pallets created by the split have an empty SSCC until the save above
                    // gives them an Id to build one from.
                    foreach (Pallet childrenPallet in availablePallet.ChildrenPallets.Where(x => !x.IsDeleted && x.Sscc == string.Empty))
                    {
                        childrenPallet.Sscc = childrenPallet.Barcode = ERP.Domain.Components.Utility.BuildSscc(childrenPallet.Id);
                    }
                    await dbContext.SaveChangesAsync();

                    availablePallets.Remove(availablePallet);

                    toDownloadPallets.Add(productTransactionRowPallets.First().Pallet);
                }

                foreach (var toDownloadPallet in toDownloadPallets)
                {
                    await _addToProductTransactionRow(productTransactionRow, toDownloadPallet, dbContext, false);
                }

                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// isLoad true attaches the pallet as a load, as in production; false attaches it as an
        /// unload, as in consumption. The result is true when the save writes at least one row.
        /// </summary>
        private static async Task<bool> _addToProductTransactionRow(ProductTransactionRow productTransactionRow, Pallet pallet, ErpDatabaseContainer dbContext, bool isLoad = true)
        {
            pallet.AddToTransformation(productTransactionRow, dbContext, isLoad);
            return await dbContext.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// The counterpart of _addToProductTransactionRow. managePallet is forwarded to
        /// RemoveFromTransformation, and Update passes false.
        /// </summary>
        private static async Task<bool> _removeFromProductTransactionRow(ProductTransactionRow productTransactionRow, Pallet pallet, ErpDatabaseContainer dbContext, bool isLoad = true, bool managePallet = true)
        {
            pallet.RemoveFromTransformation(productTransactionRow, dbContext, isLoad, managePallet);
            return await dbContext.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Reopens a closed row of a locked sales order when production occurs, if the setting is
        /// on and the id is non-zero. The row is matched by SalesOrderId equal to the production
        /// order's ProductionOrderId and by the same RowNumber. The production order row must
        /// exist. With nothing to do, result stays 1 and the method returns true; otherwise it is
        /// true only when the save writes exactly one row.
        /// </summary>
        public static async Task<bool> OpenSalesOrderRow(int productionOrderRowId, ErpDatabaseContainer dbContext)
        {
            int result = 1;

            if (AppSettings.GetValue<bool>("Advanced.Serialization.VelbeNor.Interfaces.DrOutput.PalletStatus.ShouldReOpenSalesOrderRowIfProductionOccurs") && !productionOrderRowId.IsNullOrZero())
            {
                ProductionOrderRow productionOrderRow = await dbContext.ProductionOrderRows.FirstOrDefaultAsync(x => x.Id == productionOrderRowId);
                SalesOrderRow order = await dbContext.SalesOrderRows.FirstOrDefaultAsync(x => x.SalesOrderId == productionOrderRow.ProductionOrderId && x.RowNumber == productionOrderRow.RowNumber && x.Order.IsLocked && !x.IsDeleted);

                if (order != null && order.IsClosed)
                {
                    order.IsClosed = false;
                    result = await dbContext.SaveChangesAsync();
                }
            }

            return result == 1;
        }
    }
}
