/*
 * Handles BOM statuses. Decode and Encode copy only the code and description, and GetId resolves a
 * status to a stored row id, creating the row when no undeleted status has the same code.
 */
using System.Data.Entity;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class BomStatusSolmelioIOParser : BaseSolmelioIOParser
    {
        public static BomStatus Decode(BomStatusObjectModel BomStatusObjectModel)
        {
            if (BomStatusObjectModel == null)
            {
                return null;
            }
            return new BomStatus()
            {
                Code = BomStatusObjectModel.code,
                Description = BomStatusObjectModel.description,
            };
        }
        public static BomStatusObjectModel Encode(BomStatus entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new BomStatusObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
            };
        }

        /// <summary>
        /// Finds or creates a status by Code using the caller's context, and returns 0 for a null
        /// status. FirstOrDefault over int ids gives 0 when nothing matches, and IsNullOrZero
        /// treats that as not found. For example, code "A" stored with Id 7 returns 7.
        /// </summary>
        public static int GetId(BomStatus receivedBomStatus, ErpDatabaseContainer dbContext)
        {
            if (receivedBomStatus == null)
            {
                return 0;
            }

            var existingId = dbContext.BomStatus.Where(x => x.Code == receivedBomStatus.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            if (!MathExtensions.IsNullOrZero(existingId))
            {
                return existingId;
            }

            // A status produced by Decode has only Code and Description set, so the flags copied
            // here keep BomStatus defaults in that case.
            var newEntity = new BomStatus();
            newEntity.Code = receivedBomStatus.Code;
            newEntity.Description = receivedBomStatus.Description;
            newEntity.IsDefault = receivedBomStatus.IsDefault;
            newEntity.CanOpenEstimate = receivedBomStatus.CanOpenEstimate;
            newEntity.CanCreateQuote = receivedBomStatus.CanCreateQuote;
            newEntity.CanCreateProductionOrder = receivedBomStatus.CanCreateProductionOrder;
            dbContext.BomStatus.Add(newEntity);
            // SaveChanges commits every change pending in dbContext, not just this insert. Id is
            // read after the save so that the stored key is what gets returned.
            dbContext.SaveChanges();
            return newEntity.Id;
        }
    }
}
