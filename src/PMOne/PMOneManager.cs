/*
 * Imports rolls from one of two remote sources into the ERP database as inbound stock, then
 * confirms each imported roll back to the same source. ImportRolls fetches the rolls and passes
 * them to _loadInbounds. That method groups the rolls by document number and date and checks that
 * the deposit, supplier and machine codes exist. For each group it finds or creates a
 * ProductTransaction header, then writes one row with its pallets for each production order row.
 * Other helpers build transformation documents that split existing pallets into a taken part and a
 * remainder, create deposit locations and look up product ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Compression;
using CyroNor.PMOne.Objects;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Data.Entity;
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;

using ERP.Domain.Components;
using ERP.Domain.Helpers;
using ERP.Domain.DatabaseContextManager;

namespace CyroNor.PMOne
{
    public class PMOneManager
    {
        /// <summary>
        /// Mode 0 and mode 1 each choose one pair of request endpoints: one fetches the rolls and
        /// the other confirms them, and the same mode is used for both steps.
        /// </summary>
        public static async Task<bool> ImportRolls(int mode = 0)
        {
            List<RollsWind> rolls = null;
            if (mode == 0)
            {
                rolls = await Requests.Api.GetRolls();
            }
            if (mode == 1)
            {
                rolls = await Requests.Api.APIS_GetRolls();
            }

            // No new rolls: nothing to book or confirm.
            if (rolls.Count == 0)
            {
                return true;
            }

            // Deposit, supplier, transaction type and machine are all taken from the first roll
            // and applied to the whole batch.
            string depositCode = rolls.First().DepositCode;
            string supplierCode = rolls.First().SupplierCode;
            string inboundTransactionTypeCode = rolls.First().TransactionTypeCode;
            string machineCode = rolls.First().MachineCode;

            // The callback writes progress and error messages to the console; the result is true
            // only when every document group and row was saved.
            bool result = await _loadInbounds(inboundTransactionTypeCode,depositCode, supplierCode,machineCode, rolls, (done) => Console.WriteLine(done));
            // Rolls are confirmed by barcode one at a time, and only after the whole load
            // succeeded, so a failed load leaves every roll unconfirmed at the source.
            if (result)
            {
                if (mode == 0)
                {
                    foreach (RollsWind roll in rolls)
                    {
                        await Requests.Api.ReadRoll(roll.Barcode);
                    }
                }
                if (mode == 1)
                {
                    foreach (RollsWind roll in rolls)
                    {
                        await Requests.Api.APIS_ReadRoll(roll.Barcode);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false at the first failed check or failed save. Each header and row is saved
        /// with its own SaveChanges, so groups handled before a failure stay in the database.
        /// </summary>
        private static async Task<bool> _loadInbounds(string inboundTransactionTypeCode, string depositCode, string supplierCode, string machineCode, IEnumerable<RollsWind> pallets, Action<string> callbackAction = null)
        {
            var loadedPallets = new List<Pallet>();

            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                // The key is the pair of document number and date. For example, three rolls on
                // document "A1" dated the same day and one roll on "B2" give two groups.
                var palletGroups = pallets.GroupBy(pallet => new { pallet.DocumentNumber, pallet.DocumentDate }).ToList();

                foreach (var palletGroup in palletGroups)
                {
                    // A missing deposit yields id 0 from FirstOrDefault, which IsNullOrZero
                    // catches. This check does not filter deleted deposits, while the header
                    // creation further on does.
                    if (dbContext.Deposits.Where(x => x.Code == depositCode).Select(x => x.Id).FirstOrDefault().IsNullOrZero())
                    {
                        callbackAction("ERROR PARSING! MISSING DEPOSIT " + depositCode);
                        return false;
                    }

                    // Supplier and machine are optional: an empty code skips its check, and the
                    // document is then created without that link.
                    if (!string.IsNullOrEmpty(supplierCode))
                    {
                        if (dbContext.Suppliers.Where(x => x.Code == supplierCode).Select(x => x.Id).FirstOrDefault().IsNullOrZero())
                        {
                            callbackAction("ERROR PARSING! MISSING SUPPLIER " + supplierCode);
                            return false;
                        }
                    }

                    if (!string.IsNullOrEmpty(machineCode))
                    {
                        if (dbContext.Machines.Where(x => x.Code == machineCode).Select(x => x.Id).FirstOrDefault().IsNullOrZero())
                        {
                            callbackAction("ERROR PARSING! MISSING MACHINE " + machineCode);
                            return false;
                        }
                    }

                    // The stored document number is the roll's document number with the deposit
                    // code appended, so "1234" in deposit "D01" becomes "1234D01".
                    var productTransaction = _getInboundProductTransaction(dbContext, palletGroup.Key.DocumentNumber+depositCode, palletGroup.Key.DocumentDate, depositCode, supplierCode,machineCode, inboundTransactionTypeCode);

                    // Rolls in one document are grouped again by production order row, and each
                    // group becomes one transaction row.
                    var productGroups = palletGroup.ToList().GroupBy(pallet => pallet.ProductionOrderRowId).ToList();
                    foreach (var productGroup in productGroups)
                    {
                        // The product id comes from the first roll of the group, so the rolls of
                        // one production order row are treated as the same product.
                        int productId = productGroup.First().ProductId;
                        
                        callbackAction(string.Format("PARSING {0}", productId));
                        // A product id of 0 stops the whole import with an error message.
                        if (!productId.IsNullOrZero())
                        {
                            // New pallets go to the first non-deleted location of the document's
                            // deposit. If the deposit has no such location, the id is 0.
                            var defaultDepositLocationId = dbContext.DepositLocations.Where(x => x.DepositId == productTransaction.DepositId && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

                            // The row, its pallets and their links are built and saved together in
                            // one call.
                            var productTransactionRow = _createInboundProductTransactionRow(productTransaction, productId, defaultDepositLocationId, productGroup.ToList(), dbContext);

                            if (productTransactionRow != null)
                            {
                                if (callbackAction != null)
                                {
                                    // Collects the pallets that were just saved for this row.
                                    loadedPallets.AddRange(productTransactionRow.ProductTransactionRowPallets.Select(x => x.Pallet));
                                }
                            }
                            else
                            {
                                if (callbackAction != null)
                                {
                                    callbackAction.Invoke(string.Format("Failed to save {0} product {1}", productTransaction.DocumentNumber, productId));
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            if (callbackAction != null)
                            {
                                callbackAction.Invoke(string.Format("Failed to find product {0} - document {1} {2}", productId, productTransaction.DocumentNumber, supplierCode));
                                return false;
                            }
                        }
                    }
                }
              
                // Reached only when every group and product row was saved.
                callbackAction.Invoke("DONE");
                return true;
            }
        }


        /// <summary>
        /// Looks up a non-deleted product by code. Both branches give the same id, so the result is
        /// 0 whenever the code is missing or deleted.
        /// </summary>
        private static int _getProductId(string productCode, ErpDatabaseContainer dbContext, Action<string> callbackAction = null)
        {
            var productId = dbContext.Products.Where(x => x.Code == productCode && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

            if (!productId.IsNullOrZero())
            {
                return productId;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Finds the newest matching header, or creates and saves a new one so that its Id is
        /// assigned before rows refer to it.
        /// </summary>
        private static ProductTransaction _getInboundProductTransaction(ErpDatabaseContainer dbContext, string documentNumber, DateTime documentDate ,string depositCode, string supplierCode,string machineCode, string transactionTypeCode)
        {
            ProductTransaction productTransaction = null; 

            // When both a supplier code and a machine code are given, the machine search runs
            // second and its result replaces the supplier result, even when it finds nothing.
            if (!String.IsNullOrEmpty(supplierCode))
            {
                // Contains matches any document number that includes the built one, so "1234D01"
                // also matches "X1234D01". Ordering by descending Id picks the newest of these.
                productTransaction = dbContext.ProductTransactions.Where(x => x.Supplier.Code == supplierCode && x.Deposit.Code == depositCode && x.TransactionType.Code == transactionTypeCode && x.DocumentNumber.Contains(documentNumber) && !x.IsDeleted).OrderByDescending(x => x.Id).FirstOrDefault();
            }

            if (!String.IsNullOrEmpty(machineCode))
            {
                productTransaction = dbContext.ProductTransactions.Where(x => x.Machine.Code == machineCode && x.Deposit.Code == depositCode && x.TransactionType.Code == transactionTypeCode && x.DocumentNumber.Contains(documentNumber) && !x.IsDeleted).OrderByDescending(x => x.Id).FirstOrDefault();
            }

            if (productTransaction == null)
            {
                // Each First throws if its code is missing or deleted, so an unknown code aborts
                // the import here rather than saving a document with a zero id. An empty machine or
                // supplier code leaves the document without one.
                var transactionTypeId = dbContext.TransactionTypes.Where(x => x.Code == transactionTypeCode && !x.IsDeleted).Select(x => x.Id).First();
                var depositId = dbContext.Deposits.Where(x => x.Code == depositCode && !x.IsDeleted).Select(x => x.Id).First();
                int? machineId = String.IsNullOrEmpty(machineCode) ? null : dbContext.Machines.Where(x => x.Code == machineCode && !x.IsDeleted).Select(x => x.Id).First();
                int? supplierId = String.IsNullOrEmpty(supplierCode) ? null : dbContext.Suppliers.Where(x => x.Code == supplierCode && !x.IsDeleted).Select(x => x.Id).First();
                // The state id is read from application settings under the printed-state key, not
                // from the database.
                var productTransactionPrintedStateId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.ProductTransactionStates:Printed");


                productTransaction = new ProductTransaction()
                {
                    TransactionTypeId = transactionTypeId,
                    SupplierId = supplierId,
                    DocumentNumber = documentNumber,
                    DocumentDate = documentDate,
                    DepositId = depositId,
                    MachineId = machineId,
                    StateId = productTransactionPrintedStateId
                };

                dbContext.ProductTransactions.Add(productTransaction);
                // Saving here assigns productTransaction.Id, which the row lookup and the new rows
                // need.
                dbContext.SaveChanges();
            }

            return productTransaction;
        }

        /// <summary>
        /// Builds one inbound row for a product, with a new pallet for every roll in the group, and
        /// saves them together. Returns null when nothing was written.
        /// </summary>
        private static ProductTransactionRow _createInboundProductTransactionRow(ProductTransaction productTransaction, int productId, int defaultDepositLocationId, IEnumerable<RollsWind> pallets, ErpDatabaseContainer dbContext)
        {
           

            // The product is read without tracking because only its values are copied onto the
            // row.
            var product = dbContext.Products.AsNoTracking().Where(x => x.Id == productId).First();
            // The next row number is one more than the highest non-deleted row number in the
            // document. Existing rows 1, 2 and 5 give 6, and an empty document gives 1.
            var rowNumber = dbContext.ProductTransactionRows.Where(x => x.ProductTransactionId == productTransaction.Id && !x.IsDeleted).Select(x => x.RowNumber).DefaultIfEmpty(0).Max() + 1;
          

            // The row quantity is the sum of the roll quantities: rolls of 120.5 and 80 give
            // 200.5.
            decimal productTransactionRowQuantity = pallets.Sum(pallet => Convert.ToDecimal(pallet.Quantity));
           
           
            int productionOrderRowId = pallets.First().ProductionOrderRowId;

            // Main, alternative and invoice units are all set to the product's main unit, so the
            // three quantities are equal.
            var productTransactionRow = new ProductTransactionRow()
            {
                ProductTransactionId = productTransaction.Id,
                ProductionOrderRowId =productionOrderRowId,
                RowNumber = rowNumber,
                ProductId = product.Id,
                ProductCategoryId = product.ProductCategoryId,
                Grammage = product.Grammage.GetValueOrDefault(),
                IsClosed = false,
                Description1 = product.Description1,
                Description2 = product.Description2,
                Description3 = product.Description3,
                Dimension1 = product.Dimension1.GetValueOrDefault(),
                Dimension2 = product.Dimension2.GetValueOrDefault(),
                Dimension3 = product.Dimension3.GetValueOrDefault(),
                MainMeasureUnitId = product.MainMeasureUnitId,
                AlternativeMeasureUnitId = product.MainMeasureUnitId,
                InvoiceMeasureUnitId = product.MainMeasureUnitId,
                MainQuantity = productTransactionRowQuantity,
                AlternativeQuantity = productTransactionRowQuantity,
                InvoiceQuantity = productTransactionRowQuantity,
                VatId = product.VatId,
                ConaiId = product.ConaiId,
                ConaiWeight = product.ConaiWeight,
            };

            // Each roll becomes a new pallet that points to this row as its inbound row and is
            // also linked through a ProductTransactionRowPallet entry carrying the same quantity.
            foreach (var pallet in pallets)
            {
                var newPallet = new Pallet()
                {

                    ExternalReference =  pallet.ExternalReference,
                    Sscc = pallet.Sscc,
                    Barcode = pallet.Barcode,
                    ProductId = product.Id,
                    DepositLocationId = defaultDepositLocationId,
                    HasBeenDownloaded = false,
                    HasBeenPrinted = false,
                    Quantity = Convert.ToDecimal(pallet.Quantity),
                    InboundProductTransactionRow = productTransactionRow,
                    OriginalProductionOrderRowId = productionOrderRowId,
                    ProductionOrderRowId = productionOrderRowId,
                    ProductionDateTime = pallet.ProductionDateTime,
                    LinearMeters = 0m

                };

                productTransactionRow.ProductTransactionRowPallets.Add(new ProductTransactionRowPallet()
                {
                    Pallet = newPallet,
                    Quantity = newPallet.Quantity
                });
            }

            // UdcNumber records how many pallets the row holds.
            productTransactionRow.UdcNumber = productTransactionRow.ProductTransactionRowPallets.Count;
            dbContext.ProductTransactionRows.Add(productTransactionRow);
            // Adding the row also inserts its new pallets and link entries, because they are
            // reachable through its collection.
            if (dbContext.SaveChanges() > 0)
            {
                return productTransactionRow;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Opens its own context, so the new location is saved at once and separately from any
        /// caller's context. The location code is used as both code and description.
        /// </summary>
        private static int _createLocationAndGetId(int depositId , string locationCode)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                var depositLocation = new DepositLocation()
                {
                    DepositId = depositId,
                    Code = locationCode,
                    Description = locationCode,
                    LocationTypeId = 92
                };

                dbContext.DepositLocations.Add(depositLocation);
                dbContext.SaveChanges();

                return depositLocation.Id;

            }
        }

        /// <summary>
        /// Finds or creates a machine-based header for a transformation document, dated today. When
        /// maxDocumentLength is set, it starts a new numbered document once the current one is
        /// full.
        /// </summary>
        private static ProductTransaction _getTransformationProductTransaction(ErpDatabaseContainer dbContext, string depositCode, string machineCode, string transactionTypeCode, string documentNumber, int? maxDocumentLength = null)
        {
            var productTransaction = dbContext.ProductTransactions.Where(x => x.Machine.Code == machineCode && x.Deposit.Code == depositCode && x.TransactionType.Code == transactionTypeCode && x.DocumentNumber.Contains(documentNumber) && !x.IsDeleted).OrderByDescending(x => x.Id).FirstOrDefault();

            // With a limit set, a document that already has at least that many non-deleted rows is
            // dropped, so a new one is created below. For example, a limit of 50 with 50 rows
            // forces a new document.
            if (productTransaction != null && !maxDocumentLength.IsNullOrZero())
            {
                if (dbContext.ProductTransactionRows.Where(x => x.ProductTransactionId == productTransaction.Id && !x.IsDeleted).Count() >= maxDocumentLength.Value)
                {
                    productTransaction = null;
                }
            }

            if (productTransaction == null)
            {
                // Each First throws if its code is missing or deleted, which aborts before
                // anything is saved.
                var transactionTypeId = dbContext.TransactionTypes.Where(x => x.Code == transactionTypeCode && !x.IsDeleted).Select(x => x.Id).First();
                var depositId = dbContext.Deposits.Where(x => x.Code == depositCode && !x.IsDeleted).Select(x => x.Id).First();
                var machineId = dbContext.Machines.Where(x => x.Code == machineCode && !x.IsDeleted).Select(x => x.Id).First();
                var productTransactionPrintedStateId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.ProductTransactionStates:Printed");


                productTransaction = new ProductTransaction()
                {
                    TransactionTypeId = transactionTypeId,
                    DocumentNumber = documentNumber,
                    DocumentDate = DateTime.Today,
                    MachineId = machineId,
                    DepositId = depositId,
                    TransportDateTime = DateTime.Now,
                    StateId = productTransactionPrintedStateId
                };

                if (!maxDocumentLength.IsNullOrZero())
                {
                    // The suffix counts the non-deleted documents whose number contains the base,
                    // plus one, padded to three digits. For example, base "TR" with two existing
                    // documents becomes "TR_003".
                    productTransaction.DocumentNumber += string.Format("_{0:000}", dbContext.ProductTransactions.Where(x => x.DocumentNumber.Contains(documentNumber) && !x.IsDeleted).Count() + 1);
                }

                dbContext.ProductTransactions.Add(productTransaction);
                dbContext.SaveChanges();
            }

            return productTransaction;
        }

        /// <summary>
        /// Splits each listed pallet, found by its Sscc, into a taken part and a remainder. The
        /// original is marked downloaded, and the remainders form the row with a negative total
        /// quantity.
        /// </summary>
        private static ProductTransactionRow _createTransformationProductTransactionRow(int productTransactionId, int productId, int depositLocationId, IEnumerable<RollsWind> pallets, ErpDatabaseContainer dbContext)
        {
            var product = dbContext.Products.AsNoTracking().Where(x => x.Id == productId).First();
            // Same rule as the inbound rows: the highest non-deleted row number plus one.
            var rowNumber = dbContext.ProductTransactionRows.Where(x => x.ProductTransactionId == productTransactionId && !x.IsDeleted).Select(x => x.RowNumber).DefaultIfEmpty(0).Max() + 1;

            // The quantities start at zero and are set after the pallets are processed.
            var productTransactionRow = new ProductTransactionRow()
            {
                ProductTransactionId = productTransactionId,
                RowNumber = rowNumber,
                ProductId = product.Id,
                ProductCategoryId = product.ProductCategoryId,
                Grammage = product.Grammage.GetValueOrDefault(),
                IsClosed = false,
                Description1 = product.Description1,
                Description2 = product.Description2,
                Description3 = product.Description3,
                Dimension1 = product.Dimension1.GetValueOrDefault(),
                Dimension2 = product.Dimension2.GetValueOrDefault(),
                Dimension3 = product.Dimension3.GetValueOrDefault(),
                MainMeasureUnitId = product.MainMeasureUnitId,
                AlternativeMeasureUnitId = product.AlternativeMeasureUnitId,
            MainQuantity = 0,
                AlternativeQuantity = 0,
                VatId = product.VatId,
                ConaiId = product.ConaiId,
                ConaiWeight = product.ConaiWeight
            };

            foreach (var pallet in pallets)
            {
                var sscc = pallet.Sscc;



                // First throws if no non-deleted pallet has this Sscc. The original stays tracked,
                // so the changes below are saved with the row.
                var originalPallet = dbContext.Pallets.Where(x => x.Sscc == sscc && !x.IsDeleted).First(); 
                // The original pallet is marked downloaded and gets this row as its outbound row.
                originalPallet.HasBeenDownloaded = true;
                originalPallet.OutboundProductTransactionRow = productTransactionRow;
                decimal selectQuantity = (decimal)pallet.Quantity;

                // The taken part keeps the original's Sscc, which is also used as its barcode, and
                // has the original as its father. Its quantity is the roll quantity, and this row
                // is its inbound row.
                var selectedPallet = new Pallet()
                {
                    Sscc = originalPallet.Sscc,
                    Barcode = originalPallet.Sscc,
                    ProductId = originalPallet.ProductId,
                    ProductionOrderRowId = originalPallet.ProductionOrderRowId,
                    DepositLocationId = originalPallet.DepositLocationId,
                    FatherPalletId = originalPallet.Id,
                    Quantity = selectQuantity,
                    HasBeenPrinted = false,
                    HasBeenDownloaded = false,
                    ExternalReference = originalPallet.ExternalReference,
                    CertificationId = originalPallet.CertificationId,
                    InboundProductTransactionRow = productTransactionRow,
                    OutboundProductTransactionRow = null
                };
                selectedPallet.IsDeleted = false;

                // The remainder holds what is left: an original of 500 with 120 taken leaves 380.
                // It is marked downloaded and has this row as both its inbound and its outbound
                // row.
                var remainderPallet = new Pallet()
                {
                    Sscc = originalPallet.Sscc,
                    Barcode = originalPallet.Sscc,
                    ProductId = originalPallet.ProductId,
                    ProductionOrderRowId = originalPallet.ProductionOrderRowId,
                    DepositLocationId = originalPallet.DepositLocationId,
                    FatherPalletId = originalPallet.Id,
                    Quantity = originalPallet.Quantity - selectQuantity,
                    HasBeenPrinted = false,
                    HasBeenDownloaded = true,
                    ExternalReference = originalPallet.ExternalReference,
                    CertificationId = originalPallet.CertificationId,
                    InboundProductTransactionRow = productTransactionRow,
                    OutboundProductTransactionRow = productTransactionRow
                };
                remainderPallet.IsDeleted = false;


                // Only the remainder is linked to the row. The taken pallet is tied to the row
                // just through its inbound reference.
                var productTransactionRowPallet = new ProductTransactionRowPallet()
                {
                    Pallet = remainderPallet,
                    Quantity = remainderPallet.Quantity
                };
                productTransactionRowPallet.IsDeleted = false;

                // Both new pallets are added to the context directly, so the taken one is saved
                // even though it has no link entry.
                dbContext.Pallets.Add(remainderPallet);
                dbContext.Pallets.Add(selectedPallet);
                productTransactionRow.ProductTransactionRowPallets.Add(productTransactionRowPallet);

            }

            productTransactionRow.UdcNumber = productTransactionRow.ProductTransactionRowPallets.Count;
            // MainQuantity is the negated sum of the linked remainder quantities: remainders of
            // 380 and 20 give -400, and no pallets give 0.
            productTransactionRow.MainQuantity = productTransactionRow.ProductTransactionRowPallets.Select(x => x.Quantity ).DefaultIfEmpty(decimal.Zero).Sum() * decimal.MinusOne;

            decimal converted;
            // Converts the main quantity to the alternative unit using the product's dimensions
            // and grammage. If the conversion fails, AlternativeQuantity stays 0.
            if (MeasureUnitsHelpers.TryConvert(productTransactionRow.ProductId, productTransactionRow.MainMeasureUnitId, productTransactionRow.AlternativeMeasureUnitId, productTransactionRow.Dimension1, productTransactionRow.Dimension2, productTransactionRow.Grammage.GetValueOrDefault(), productTransactionRow.MainQuantity, out converted))
            {
                productTransactionRow.AlternativeQuantity = converted;
            }

            dbContext.ProductTransactionRows.Add(productTransactionRow);
            // This save writes the row, the link entries, both new pallets per roll and the
            // changes to the original pallets.
            if (dbContext.SaveChanges() > 0)
            {
                return productTransactionRow;
            }
            else
            {
                return null;
            }
        }

    }
}
