/*
 * Builds stock transaction rows for production order-status events and reads bill-of-materials
 * data by routing sequence. A new row takes its product's descriptive fields, gets a quantity
 * converted to the alternative unit and is appended to the given transaction. BOM lookups share
 * one rule: sequence 0 is the component without a routing, and any other sequence is the live
 * component whose routing has that sequence. The scale helper walks routings from the highest
 * sequence down, multiplying out/in ratios. The stock check applies only to products whose
 * material type is the configured corrugated-sheet type.
 */
using CyroNor.VelbeNor.Out.Classes;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Exceptions;
using ERP.Domain.Helpers;
using ERP.Domain.Managers;
using ERP.Domain.Managers.Enums;
using ERP.Domain.MongoModels;
using ERP.Domain.MongoModels.Enums;
using ERP.Domain.Utilities.MathExtensions;
using Infralution.Localization.Wpf;
using MongoDB.Bson;
using MongoDB.Driver;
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
        /// Creates a row for the given quantity and supplier lot, links it to the routing status's
        /// production order row and the event id, and appends it to the transaction's rows, so
        /// later calls number after it.
        /// </summary>
        private static async Task<ProductTransactionRow> _getProductTransactionRow(ProductTransaction productTransaction,Product product, ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, decimal quantity, string supplierLot, DRDataTransferOutOrderStatus orderStatus, ErpDatabaseContainer dbContext)
        {
            var orderStatusEventId = Convert.ToInt32(orderStatus.ProductionData.EventID);
            // Pallet-movement rows are left out of the count, so with two regular rows and one
            // pallet row the new row gets number 3.
            var productTransactionRow = new ProductTransactionRow()
            {
                ProductTransaction = productTransaction,
                RowNumber = productTransaction.ProductTransactionRows.Where(x => !x.IsPalletMovement).Count() + 1,
                ProductId = product.Id,
                Description1 = product.Description1,
                Description2 = product.Description2,
                Description3 = product.Description3,
                Dimension1 = product.Dimension1.GetValueOrDefault(),
                Dimension2 = product.Dimension2.GetValueOrDefault(),
                Dimension3 = product.Dimension3.GetValueOrDefault(),
                MainMeasureUnitId = product.MainMeasureUnitId,
                AlternativeMeasureUnitId = product.AlternativeMeasureUnitId,
                MainQuantity = quantity,
                Grammage = product.Grammage,
            };

            MeasureUnitsHelpers.TryConvert(productTransactionRow.ProductId, productTransactionRow.MainMeasureUnitId, productTransactionRow.AlternativeMeasureUnitId, productTransactionRow.Dimension1, productTransactionRow.Dimension2, productTransactionRow.Grammage ?? 0, productTransactionRow.MainQuantity, out decimal alternativeQuantity);
            // The alternative quantity comes from the main quantity through the product's
            // dimensions and grammage (null counts as 0). It is then rounded to the product
            // group's decimals, for example 12.3456 with 2 decimals gives 12.35.
            productTransactionRow.AlternativeQuantity = Math.Round(alternativeQuantity, product.ProductGroup.DecimalsNumber);
            productTransactionRow.ProductCategoryId = product.ProductCategoryId;
            productTransactionRow.ConaiId = product.ConaiId;
            productTransactionRow.ProductionOrderRowId = productionOrderRowRoutingStatus.ProductionOrderRowId;
            productTransactionRow.ExternalEventId = orderStatusEventId;
            productTransactionRow.CreationDate = DateTime.Now;
            productTransactionRow.SupplierLot = supplierLot;
            await StocksHelpers.DustCleanerAsync(productTransactionRow, dbContext);
            productTransaction.ProductTransactionRows.Add(productTransactionRow);
            return productTransactionRow;
        }

        /// <summary>
        /// Sequence 0 uses First, which throws when every component has a routing. Other sequences
        /// return null when no live component matches.
        /// </summary>
        public static BomComponent _getBomComponent(List<BomComponent> bomComponents, int sequence)
        {
            return sequence == 0 ? bomComponents.First(x => !x.BomRoutingId.HasValue) : bomComponents.Where(x => x.BomRoutingId.HasValue && x.BomRouting.Sequence == sequence && !x.IsDeleted).FirstOrDefault();

        }
        private static async Task<int> _getBomProductBySequence(int productionOrderRowRoutingStatusId, int sequence, ErpDatabaseContainer dbContext)
        {
            // FirstAsync throws when no routing status has this id. The includes load the
            // product's boms, components and routings that are read below.
            var productionOrderRowRoutingStatus = await dbContext.ProductionOrderRowRoutingStatus
                .Include(x => x.Machine)
                .Include(x => x.ProductionOrderRow.Product.Boms.Select(y => y.BomComponents.Select(z => z.BomRouting.Machine)))
                .Where(x => x.Id == productionOrderRowRoutingStatusId)
                .FirstAsync();
            var bom = productionOrderRowRoutingStatus.ProductionOrderRow.Product.Boms.Where(x => !x.IsDeleted).FirstOrDefault();
            // A product with no live bom, or a missing component for the sequence, gives product
            // id 0.
            if (bom == null)
            {
                return 0;
            }
            var bomComponents = bom.BomComponents.Where(x => !x.IsDeleted).ToList();
            // For a non-zero sequence with no match, the null-conditional yields 0. Sequence 0
            // with no unrouted component throws inside _getBomComponent.
            return _getBomComponent(bomComponents, sequence)?.ProductId ?? 0;
        }
        /// <summary>
        /// Returns the ratio from the last routing down to the sequence's component. Example:
        /// routings 3 (in 1, out 2) and 2 (in 1, out 4) with sequence 2 give 2 for output and 8 for
        /// input material.
        /// </summary>
        private static decimal _getScale(DRDataTransferOutOrderStatus orderStatus, List<BomComponent> bomComponents, int sequence, bool isInputMaterial)
        {
            decimal scale = 1;
            var currentBomComponent = _getBomComponent(bomComponents, sequence);
            foreach (var bomComponent in bomComponents.OrderByDescending(x => x.BomRouting?.Sequence ?? 0))
            {
                // Unrouted components sort with key 0, and reaching one ends the walk with the
                // ratio gathered so far.
                if (bomComponent.BomRoutingId.IsNullOrZero())
                {
                    return scale;
                }
                // For output material the current component's own ratio is not applied. Input
                // material also includes that step.
                if (bomComponent == currentBomComponent && !isInputMaterial)
                {
                    return scale;
                }
                var numberOut = bomComponent.BomRouting.NumberOut;
                var numberIn = bomComponent.BomRouting.NumberIn;
                // A NumberIn of zero makes this decimal division throw DivideByZeroException.
                scale = scale / numberIn * numberOut;
                if (bomComponent == currentBomComponent)
                {
                    return scale;
                }
            }
            return scale;
        }

        private static async Task<bool> _shouldConsiderToStockQuantity(ErpDatabaseContainer dbContext, Product product, int inputSequence, ProductionOrderRowRoutingStatus productionOrderRowRoutingStatus, int depositId)
        {
            // The product type id for corrugated sheets is read from application settings, not
            // fixed in code.
            var corrugatedSheetId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.ProductGroupProductTypes:CorrugatedSheet");
            var isToBeConsidered = product.ProductGroup.Material.ProductTypeId == corrugatedSheetId;
            if (!isToBeConsidered)
            {
                return false;
            }

            var validProducts = await _getValidProductsINProductTransaction(dbContext, product, inputSequence, productionOrderRowRoutingStatus, depositId);
            // True only when at least one valid product has a production order row and none has a
            // reservation row. An empty list gives false.
            var shouldConsider = validProducts.Any(x => x.ProductionOrderRowId != null) && validProducts.All(x => x.ReservationRowId == null);
            return shouldConsider;
        }
	}
}
