/*
 * Handles carriage types. Decode and Encode copy the code and description, and GetId finds an
 * undeleted carriage type by code or inserts a new one, saving it through the caller's context.
 * TryGetId differs from GetId only for null input, where it returns null instead of 0.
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
    public class CarriageTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        public static CarriageType Decode(CarriageTypeObjectModel CarriageTypeObjectModel)
        {
            if (CarriageTypeObjectModel == null)
            {
                return null;
            }
            return new CarriageType()
            {
                Code = CarriageTypeObjectModel.code,
                Description = CarriageTypeObjectModel.description,
            };
        }
        public static CarriageTypeObjectModel Encode(CarriageType entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new CarriageTypeObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
            };
        }

        /// <summary>
        /// Null input gives null; anything else goes to GetId. A non-null type with an unknown code
        /// therefore still causes an insert and a save.
        /// </summary>
        public static int? TryGetId(CarriageType receivedCarriageType, ErpDatabaseContainer dbContext)
        {
            if (receivedCarriageType == null)
            {
                return null;
            }
            return GetId(receivedCarriageType, dbContext);
        }
        public static int GetId(CarriageType receivedCarriageType, ErpDatabaseContainer dbContext)
        {
            if (receivedCarriageType == null)
            {
                return 0;
            }

            // No match gives 0 from FirstOrDefault, so a row is reused only when its IsDeleted is
            // false. If the only row with this code is soft-deleted, a second row with the same
            // code is added.
            var existingId = dbContext.CarriageTypes.Where(x => x.Code == receivedCarriageType.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            if (!MathExtensions.IsNullOrZero(existingId))
            {
                return existingId;
            }

            // Only Code, Description and IsDefault are copied onto the new row. Once SaveChanges
            // has run, the caller receives the Id the save wrote back.
            var newEntity = new CarriageType();
            newEntity.Code = receivedCarriageType.Code;
            newEntity.Description = receivedCarriageType.Description;
            newEntity.IsDefault = receivedCarriageType.IsDefault;
            dbContext.CarriageTypes.Add(newEntity);
            dbContext.SaveChanges();
            return newEntity.Id;
        }
    }
}
