/*
 * Turns product transaction rows into flat PlainProductTransactionRowObjectModel records, pulling
 * document, invoice, unit and customer data from the parent transaction. Encode handles one row
 * and adds a square-metre figure that GetM2UnitFromProduct reads from the product's first bill of
 * materials through a context of its own. GetM2UnitFromBom picks that figure from the BOM detail
 * according to the BOM type and two application settings. EncodeMany works from invoice items
 * instead, sharing one context to look up each item's currency and customer, and leaves m2Unit
 * unset.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.MathExtensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ERP.Database.Views;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class PlainProductTransactionRowSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null row. Otherwise it reads through ProductTransaction, its
        /// TransactionType and both measure units, so these navigations must be loaded or loadable
        /// when it runs.
        /// </summary>
        public static PlainProductTransactionRowObjectModel Encode(ERP.Database.ProductTransactionRow entity)
        {
            if (entity == null)
                return null;

            // A transaction with no destination gets an empty code rather than null.
            var destinationCode = entity.ProductTransaction.Destination != null ? entity.ProductTransaction.Destination.Code : "";

            var plainProductTransactionRow = new PlainProductTransactionRowObjectModel()
            {
                documentNumber = entity.ProductTransaction.DocumentNumber,
                documentDate = entity.ProductTransaction.DocumentDate,
                transactionTypeCode = entity.ProductTransaction.TransactionType.Code,
                transactionTypeDescription = entity.ProductTransaction.TransactionType.Description,
                destinationCode = destinationCode,
                mainQuantity = entity.MainQuantity,
                invoiceQuantity = entity.InvoiceQuantity,
                mainMeasureUnit = entity.MainMeasureUnit.Code,
                alternativeMeasureUnit = entity.AlternativeMeasureUnit.Code,
                valuePerUnit = entity.ValuePerUnit,
                invoiceNumber = entity.ProductTransaction.InvoiceNumber,
                invoiceDate = entity.ProductTransaction.InvoiceDate,
                isClosed = entity.IsClosed,
                customer = CustomerSolmelioIOParser.Encode(entity.ProductTransaction.Customer),
                m2Unit = GetM2UnitFromProduct(entity.ProductId),
                udcNumber = entity.UdcNumber,
                currency = CurrencySolmelioIOParser.Encode(entity.ProductTransaction.Currency),
            };
            return plainProductTransactionRow;
        }




        /// <summary>
        /// Opens and disposes a context of its own on each call, so each encoded row costs its own
        /// queries and does not depend on any context the caller holds.
        /// </summary>
        public static decimal GetM2UnitFromProduct(int productId)
        {
            using var dbContext = new ERP.Database.ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString);
            dbContext.Configuration.LazyLoadingEnabled = true;

            var boms = dbContext.Boms.Where(x => x.ProductId == productId).AsNoTracking();

            // bomId is 0 when the product has no BOM, and the lookup below then returns 0 unless a
            // BOM has Id 0.
            var bomId = boms.Select(x => x.Id).FirstOrDefault();

            return GetM2UnitFromBom(bomId, dbContext);
        }
        public static decimal GetM2UnitFromBom(int bomId, ERP.Database.ErpDatabaseContainer dbContext)
        {
            // BomDetail is eagerly loaded because every branch below reads from it.
            var bom = dbContext.Boms.Include("BomDetail")
                .Include("BomComponents.BomRouting")
                .Where(x => x.Id == bomId).AsNoTracking().FirstOrDefault();
            if (bom != null)
            {
                if (bom.Type == 1)
                {

                    // The nullable cast lets IsNullOrZero treat a missing and a zero PieceLength
                    // alike, both sending a type 1 BOM to the SheetLength branch.
                    if (!((int?)bom.BomDetail.PieceLength).IsNullOrZero())
                    {
                        if (AppSettings.GetValue<bool>("ManufacturingInformations.ShouldUseSalesRollSize"))
                        {

                            // Both values are divided by 1000 before multiplying: SalesRollSize
                            // 1200 and PieceLength 500 give 1.2 * 0.5 = 0.6. A null SalesRollSize
                            // counts as 0, which makes the result 0.
                            return Convert.ToDecimal(bom.BomDetail.SalesRollSize ?? 0) / 1000m * (Convert.ToDecimal(bom.BomDetail.PieceLength) / 1000m);
                        }
                        else
                        {
                            // Without the setting the stored M2Unit is returned unchanged.
                            return bom.BomDetail.M2Unit;
                        }


                    }
                    else
                    {
                        if (AppSettings.GetValue<bool>("ManufacturingInformations.ShouldUseSalesRollSize"))
                        {

                            // Same formula as the roll case but with SheetLength: 1000 and 700
                            // give 1.0 * 0.7 = 0.7.
                            return Convert.ToDecimal(bom.BomDetail.SalesRollSize ?? 0) / 1000m * (Convert.ToDecimal(bom.BomDetail.SheetLength) / 1000m);
                        }
                        else
                        {

                            return bom.BomDetail.M2Sheet;
                        }


                    }




                }
                else
                {
                    // BOMs of any other type ignore the roll-size setting and choose only between
                    // the stored GrossM2Unit and M2Unit.
                    if (AppSettings.GetValue<bool>("ManufacturingInformations.ShouldUseGrossM2Unit"))
                    {
                        return bom.BomDetail.GrossM2Unit;
                    }
                    else
                    {
                        return bom.BomDetail.M2Unit;
                    }


                }
            }
            else
            {
                return 0;
            }
        }



        /// <summary>
        /// Returns null, not an empty list, for both null and empty input. Each item costs two
        /// queries on the shared context, one for its currency and one for its customer.
        /// </summary>
        public static List<PlainProductTransactionRowObjectModel> EncodeMany(List<InvoiceProductTransactionItem> entities)
        {
            if (entities == null || (entities != null && !entities.Any()))
                return null;

            using ERP.Database.ErpDatabaseContainer dbContext = new ERP.Database.ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString);
            {
                var plainProductTransactionRows = new List<PlainProductTransactionRowObjectModel>();
                entities.ToList().ForEach(entity =>
                {
                    // A deleted or missing currency or customer comes back as null and is handed
                    // to the encoder that way.
                    var currency = dbContext.Currencies.Where(x => x.Id == entity.CurrencyId && !x.IsDeleted).FirstOrDefault();

                    var customer = dbContext.Customers.Where(x => x.Id == entity.CustomerId && !x.IsDeleted).FirstOrDefault();



                    // DocumentDate must have a value, since .Value throws
                    // InvalidOperationException when it is null. netAmount is filled only on this
                    // path, while m2Unit, quantities and units keep the model's defaults.
                    plainProductTransactionRows.Add(new PlainProductTransactionRowObjectModel()
                    {
                        customer = CustomerSolmelioIOParser.Encode(customer),
                        documentNumber = entity.DocumentNumber,
                        documentDate = entity.DocumentDate.Value,
                        invoiceNumber = entity.InvoiceNumber,
                        invoiceDate = entity.InvoiceDate,
                        currency = CurrencySolmelioIOParser.Encode(currency),
                        netAmount = entity.NetAmount,
                        transactionTypeCode = entity.TransactionTypeCode,
                        transactionTypeDescription = entity.TransactionTypeDescription,


                    });


                });


                return plainProductTransactionRows;


            }
        }



    }

}
