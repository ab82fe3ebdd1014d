/*
 * Converts production order rows, with their routing steps, between the ERP entity and
 * ProductionOrderRowObjectModel, handing the order, product, certification, declaration, quality
 * and routing mode to their own parsers. Decode copies every received routing in the order given,
 * while Encode drops deleted routings and sorts the rest by Sequence. GetId finds an existing row
 * by row number, job number and order document number on the caller's context; unlike the product
 * parser it never stores anything, and TryGetId turns a missing row into null.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.MathExtensions;
using System.Data.Entity;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ProductionOrderRowSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model. The order is decoded with false as the second argument,
        /// matching the Encode call below.
        /// </summary>
        public static ProductionOrderRow Decode(ProductionOrderRowObjectModel ProductionOrderRowObjectModel)
        {
            if (ProductionOrderRowObjectModel == null)
                return null;

            var productionOrderRow = new ProductionOrderRow()
            {
                Order = OrderSolmelioIOParser.Decode(ProductionOrderRowObjectModel.order, false),
                Product = ProductSolmelioIOParser.Decode(ProductionOrderRowObjectModel.product),
                JobNumber = ProductionOrderRowObjectModel.jobNumber,
                RowNumber = ProductionOrderRowObjectModel.rowNumber,
                Quantity = ProductionOrderRowObjectModel.quantity,
                ProductionDate = ProductionOrderRowObjectModel.productionDate,
                CustomerReference = ProductionOrderRowObjectModel.customerReference,
                CustomerReferenceRow = ProductionOrderRowObjectModel.customerReferenceRow,
                CustomerReferenceDate = ProductionOrderRowObjectModel.customerReferenceDate,
                IsClosed = ProductionOrderRowObjectModel.isClosed,
                Certification = CertificationSolmelioIOParser.Decode(ProductionOrderRowObjectModel.certification),
                Declaration = DeclarationSolmelioIOParser.Decode(ProductionOrderRowObjectModel.declaration),
                Quality = QualitySolmelioIOParser.Decode(ProductionOrderRowObjectModel.quality),
                ProductionOrderRowRoutingsModeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(ProductionOrderRowObjectModel.productionOrderRowRoutingsMode),
                SheetWidth = ProductionOrderRowObjectModel.sheetWidth,
                SheetLength = ProductionOrderRowObjectModel.sheetLength,
                ThirdPartyCustomerName = ProductionOrderRowObjectModel.thirdPartyCustomerName,
                ThirdPartyCustomerAddress = ProductionOrderRowObjectModel.thirdPartyCustomerAddress,
                ThirdPartyCustomerLocation = ProductionOrderRowObjectModel.thirdPartyCustomerLocation
            };

            // routings must not be null, since iterating a null list throws
            // NullReferenceException. Entries keep their received order; nothing is sorted by
            // Sequence here.
            foreach (var pr in ProductionOrderRowObjectModel.routings)
            {
                productionOrderRow.ProductionOrderRowRoutings.Add(ProductionOrderRowRoutingSolmelioIOParser.Decode((pr)));
            }


            return productionOrderRow;
        }

        /// <summary>
        /// Returns null for a null entity. Order, Product and the other navigations are read
        /// through their Encode methods, so they must be loaded or loadable.
        /// </summary>
        public static ProductionOrderRowObjectModel Encode(ProductionOrderRow entity)
        {
            if (entity == null)
                return null;

            var productionOrderRow = new ProductionOrderRowObjectModel()
            {
                order = OrderSolmelioIOParser.Encode(entity.Order, false),
                product = ProductSolmelioIOParser.Encode(entity.Product),
                jobNumber = entity.JobNumber,
                rowNumber = entity.RowNumber,
                quantity = entity.Quantity,
                customerReference = entity.CustomerReference,
                customerReferenceRow = entity.CustomerReferenceRow,
                customerReferenceDate = entity.CustomerReferenceDate,
                productionDate = entity.ProductionDate,
                isClosed = entity.IsClosed,
                certification = CertificationSolmelioIOParser.Encode(entity.Certification),
                declaration = DeclarationSolmelioIOParser.Encode(entity.Declaration),
                quality = QualitySolmelioIOParser.Encode(entity.Quality),
                productionOrderRowRoutingsMode = ComboBoxItemSolmelioIOParser.Encode(entity.ProductionOrderRowRoutingsModeIdComboBoxItem),
                sheetWidth = entity.SheetWidth,
                sheetLength = entity.SheetLength,
                thirdPartyCustomerName = entity.ThirdPartyCustomerName,
                thirdPartyCustomerAddress = entity.ThirdPartyCustomerAddress,
                thirdPartyCustomerLocation = entity.ThirdPartyCustomerLocation
            };
            // Deleted routings are left out and the rest sorted by Sequence: steps with Sequence
            // 20, 10 and a deleted 15 are emitted as 10, then 20.
            foreach (var pr in entity.ProductionOrderRowRoutings.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence))
            {
                productionOrderRow.routings.Add(ProductionOrderRowRoutingSolmelioIOParser.Encode(pr));

            }
            return productionOrderRow;
        }


        /// <summary>
        /// All three keys must match together, so the same row and job numbers under another order
        /// document do not match. The received row's Order must be set, since its DocumentNumber is
        /// evaluated to form the query parameter. A missing row yields 0 and nothing is inserted.
        /// </summary>
        public static int GetId(ProductionOrderRow receivedProductionOrderRow, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProductionOrderRow == null)
                return 0;

            var productionOrderRowId = dbContext.ProductionOrderRows
                .Where(x => x.RowNumber == receivedProductionOrderRow.RowNumber && x.JobNumber == receivedProductionOrderRow.JobNumber &&
                x.Order.DocumentNumber == receivedProductionOrderRow.Order.DocumentNumber && !x.IsDeleted).FirstOrDefault()?.Id;


            return productionOrderRowId ?? 0;
        }


        public static int? TryGetId(ProductionOrderRow receivedProductionOrderRow, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProductionOrderRow == null)
                return null;

            int? productionOrderRowId = GetId(receivedProductionOrderRow, dbContext);

            // A 0 from GetId, meaning no matching row, becomes null.
            if (productionOrderRowId.IsNullOrZero())
            {
                return null;
            }
            else
            {
                return productionOrderRowId;
            }

        }

    }
}
