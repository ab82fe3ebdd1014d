/*
 * Converts tray assembly costs between the domain entity and the serialized object model and
 * stores received costs. A cost ties a supplier, product, customer and tool family to assembly and
 * transport costs over a validity period. Decode and Encode pass each related entity to its own
 * parser. GetId first resolves the related entities to ids, which can insert them, then searches
 * for an undeleted cost with those ids and dates. A match has its two costs overwritten; otherwise
 * a new row is added, and in both cases the change is saved before the id is returned.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class TrayAssemblyCostSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Related entities are decoded by their own parsers; a null model gives null.
        /// </summary>
        public static TrayAssemblyCost Decode(TrayAssemblyCostObjectModel trayAssemblyCostObjectModel)
        {
            if (trayAssemblyCostObjectModel == null)
                return null;

            return new TrayAssemblyCost()
            {
                Supplier = SupplierSolmelioIOParser.Decode(trayAssemblyCostObjectModel.supplier),
                Product = ProductSolmelioIOParser.Decode(trayAssemblyCostObjectModel.product),
                AssemblyCost = trayAssemblyCostObjectModel.assemblyCost,
                TransportCost = trayAssemblyCostObjectModel.transportCost,
                IsDeleted = trayAssemblyCostObjectModel.isDeleted,
                EffectiveDate = trayAssemblyCostObjectModel.effectiveDate,
                ExpirationDate = trayAssemblyCostObjectModel.expirationDate,
                Customer = CustomerSolmelioIOParser.Decode(trayAssemblyCostObjectModel.customer),
                ToolFamily = ToolFamilySolmelioIOParser.Decode(trayAssemblyCostObjectModel.toolFamily)
            };
        }

        /// <summary>
        /// Returns null rather than an empty list for a null or empty query. ToList loads the rows
        /// before projecting, so the nested Encode calls run in memory rather than inside the
        /// query.
        /// </summary>
        public static List<TrayAssemblyCostObjectModel> EncodeMany(IQueryable<TrayAssemblyCost> entities)
        {
            if (entities == null || !entities.Any()) return null;

            try
            {
                return entities.ToList().Select(x => new TrayAssemblyCostObjectModel
                {
                    supplier = SupplierSolmelioIOParser.Encode(x.Supplier),
                    product = ProductSolmelioIOParser.Encode(x.Product),
                    assemblyCost = x.AssemblyCost,
                    transportCost = x.TransportCost,
                    isDeleted = x.IsDeleted,
                    customer = CustomerSolmelioIOParser.Encode(x.Customer),
                    toolFamily = ToolFamilySolmelioIOParser.Encode(x.ToolFamily),
                    effectiveDate = x.EffectiveDate,
                    expirationDate = x.ExpirationDate
                }).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Single-entity form of the mapping EncodeMany applies to each row.
        /// </summary>
        public static TrayAssemblyCostObjectModel Encode(TrayAssemblyCost entity)
        {
            if (entity == null)
                return null;

            return new TrayAssemblyCostObjectModel
            {
                supplier = SupplierSolmelioIOParser.Encode(entity.Supplier),
                product = ProductSolmelioIOParser.Encode(entity.Product),
                assemblyCost = entity.AssemblyCost,
                transportCost = entity.TransportCost,
                isDeleted = entity.IsDeleted,
                customer = CustomerSolmelioIOParser.Encode(entity.Customer),
                toolFamily = ToolFamilySolmelioIOParser.Encode(entity.ToolFamily),
                effectiveDate = entity.EffectiveDate,
                expirationDate = entity.ExpirationDate
            };
        }

        /// <summary>
        /// Same result as Decode.
        /// </summary>
        public static TrayAssemblyCost DecodeForAssembly(TrayAssemblyCostObjectModel trayAssemblyCostObjectModel)
        {
            return Decode(trayAssemblyCostObjectModel);
        }

        /// <summary>
        /// Stores a received cost and returns its row id: the matching row is updated, or a new row
        /// is inserted. A null input gives 0.
        /// </summary>
        public static int GetId(TrayAssemblyCost receivedTrayAssemblyCost, ErpDatabaseContainer dbContext)
        {
            if (receivedTrayAssemblyCost is null)
            {
                return 0;
            }

            // These lookups may insert products, customers, suppliers or tool families before the
            // cost row itself is looked for.
            // Product and customer are nullable, as they are stored, so that a cost with neither
            // matches rows whose ids are null.
            int? productId = ProductSolmelioIOParser.TryGetId(receivedTrayAssemblyCost.Product, dbContext);
            int? customerId = CustomerSolmelioIOParser.TryGetId(receivedTrayAssemblyCost.Customer, dbContext);
            // Supplier goes through GetId, not TryGetId, so its id is a plain int and is never
            // compared as null.
            int supplierId = SupplierSolmelioIOParser.GetId(receivedTrayAssemblyCost.Supplier, dbContext);
            int? toolFamilyId = ToolFamilySolmelioIOParser.TryGetId(receivedTrayAssemblyCost.ToolFamily, dbContext);
            // A missing effective date (MinValue) matches any stored one; a missing expiration date
            // is compared as the default it is stored with.
            bool anyEffectiveDate = receivedTrayAssemblyCost.EffectiveDate == DateTime.MinValue;
            DateTime expirationDate = receivedTrayAssemblyCost.ExpirationDate == DateTime.MinValue ? new DateTime(2099, 12, 31) : receivedTrayAssemblyCost.ExpirationDate;
            // When anyEffectiveDate is true, several rows can match. FirstOrDefault has no
            // ordering, so this query does not fix which row gets updated.
            var trayAssemblyCost = dbContext.TrayAssemblyCosts.Where(x => x.ProductId == productId && x.SupplierId == supplierId && x.CustomerId == customerId && x.ToolFamilyId == toolFamilyId && (anyEffectiveDate || x.EffectiveDate == receivedTrayAssemblyCost.EffectiveDate) && x.ExpirationDate == expirationDate && !x.IsDeleted).FirstOrDefault();

            if (trayAssemblyCost != null)
            {
                // Only the two costs are overwritten. The matched row's dates, deleted flag and
                // related ids stay as stored.
                trayAssemblyCost.AssemblyCost = receivedTrayAssemblyCost.AssemblyCost;
                trayAssemblyCost.TransportCost = receivedTrayAssemblyCost.TransportCost;

                dbContext.SaveChanges();

                return trayAssemblyCost.Id;
            }
            else
            {
                var entity = new TrayAssemblyCost();
                // The lookups made before the search run again here instead of reusing productId,
                // customerId, supplierId and toolFamilyId; keep both sets in step when changing
                // either.
                entity.SupplierId = SupplierSolmelioIOParser.GetId(receivedTrayAssemblyCost.Supplier, dbContext);
                entity.ProductId = ProductSolmelioIOParser.TryGetId(receivedTrayAssemblyCost.Product, dbContext);
                entity.AssemblyCost = receivedTrayAssemblyCost.AssemblyCost;
                entity.TransportCost = receivedTrayAssemblyCost.TransportCost;
                // A cost received as deleted is stored as deleted, and the !IsDeleted filter above
                // will not match it on a later call.
                entity.IsDeleted = receivedTrayAssemblyCost.IsDeleted;
                // Example: a cost is sent twice with the same related entities and expiration but
                // no effective date. The first call stores it with today's date. On the second
                // call, anyEffectiveDate lets the search match that row, so its costs are updated
                // instead of a second row being added.
                entity.EffectiveDate = receivedTrayAssemblyCost.EffectiveDate == DateTime.MinValue ? DateTime.Today : receivedTrayAssemblyCost.EffectiveDate;
                entity.ExpirationDate = expirationDate;
                entity.CustomerId = CustomerSolmelioIOParser.TryGetId(receivedTrayAssemblyCost.Customer, dbContext);
                entity.ToolFamilyId = ToolFamilySolmelioIOParser.TryGetId(receivedTrayAssemblyCost.ToolFamily, dbContext);

                dbContext.TrayAssemblyCosts.Add(entity);
                // SaveChanges assigns the key returned below.
                dbContext.SaveChanges();

                return entity.Id;
            }
        }

        /// <summary>
        /// Nullable wrapper that gives null for null input or a zero id. It stores the cost through
        /// GetId, just as a direct call does.
        /// </summary>
        public static int? TryGetId(TrayAssemblyCost trayAssemblyCost, ErpDatabaseContainer dbContext)
        {
            if (trayAssemblyCost is null)
                return null;

            var id = GetId(trayAssemblyCost, dbContext);

            return ((int?)id).IsNullOrZero() ? null : (int?)id;
        }
    }
}
