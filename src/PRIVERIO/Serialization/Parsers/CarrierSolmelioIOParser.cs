/*
 * Maps carriers between the Carrier entity and CarrierObjectModel in both directions, copying the
 * same fields one to one and handing the nested vehicle type to VehicleTypeSolmelioIOParser.
 * Decode, Encode and EncodeMany do no database work. GetId and TryGetId resolve a decoded carrier
 * against the caller's ErpDatabaseContainer: they reuse a live row when one matches and otherwise
 * insert and save a new one. A null input stops at each entry point and returns null or 0, so a
 * missing carrier never reaches the database.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class CarrierSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Copies every model field into a new Carrier and decodes the nested vehicle type with its
        /// own parser; no database lookup happens here.
        /// </summary>
        public static Carrier Decode(CarrierObjectModel CarrierObjectModel)
        {
            if (CarrierObjectModel == null)
                return null;

            return new Carrier
            {
                Description = CarrierObjectModel.description,
                Register = CarrierObjectModel.register,
                LicensePlate = CarrierObjectModel.licensePlate,
                PhoneNumber = CarrierObjectModel.phoneNumber,
                VatNumber = CarrierObjectModel.vatNumber,
                Address = CarrierObjectModel.address,
                TrailerLicensePlate = CarrierObjectModel.trailerLicensePlate,
                OwnerName = CarrierObjectModel.ownerName,
                TrailerSize1 = CarrierObjectModel.trailerSize1,
                TrailerSize2 = CarrierObjectModel.trailerSize2,
                TrailerSize3 = CarrierObjectModel.trailerSize3,
                CabSize1 = CarrierObjectModel.cabSize1,
                CabSize2 = CarrierObjectModel.cabSize2,
                CabSize3 = CarrierObjectModel.cabSize3,
                IsDeleted = CarrierObjectModel.isDeleted,
                VehicleType = VehicleTypeSolmelioIOParser.Decode(CarrierObjectModel.vehicleType)
            };
        }

        /// <summary>
        /// Encodes each carrier in the query with the same field mapping as Encode, keeping the
        /// query's order.
        /// </summary>
        public static System.Collections.Generic.List<CarrierObjectModel> EncodeMany(IQueryable<Carrier> entities)
        {
            // A null query and an empty one both return null rather than an empty list, so callers
            // must check for null; Any() costs one extra query before the rows are read.
            if (entities == null || !entities.Any())
                return null;

            // The rows are read first, so the nested Encode call runs in memory.
            return entities.ToList().Select(x => new CarrierObjectModel
            {
                description = x.Description,
                register = x.Register,
                licensePlate = x.LicensePlate,
                phoneNumber = x.PhoneNumber,
                vatNumber = x.VatNumber,
                address = x.Address,
                trailerLicensePlate = x.TrailerLicensePlate,
                ownerName = x.OwnerName,
                trailerSize1 = x.TrailerSize1,
                trailerSize2 = x.TrailerSize2,
                trailerSize3 = x.TrailerSize3,
                cabSize1 = x.CabSize1,
                cabSize2 = x.CabSize2,
                cabSize3 = x.CabSize3,
                isDeleted = x.IsDeleted,
                vehicleType = VehicleTypeSolmelioIOParser.Encode(x.VehicleType)
            }).ToList();
        }

        /// <summary>
        /// Single-entity counterpart of EncodeMany; its field list and the one in EncodeMany must
        /// stay in step whenever Carrier gains or loses a field.
        /// </summary>
        public static CarrierObjectModel Encode(Carrier entity)
        {
            if (entity == null)
                return null;

            return new CarrierObjectModel
            {
                description = entity.Description,
                register = entity.Register,
                licensePlate = entity.LicensePlate,
                phoneNumber = entity.PhoneNumber,
                vatNumber = entity.VatNumber,
                address = entity.Address,
                trailerLicensePlate = entity.TrailerLicensePlate,
                ownerName = entity.OwnerName,
                trailerSize1 = entity.TrailerSize1,
                trailerSize2 = entity.TrailerSize2,
                trailerSize3 = entity.TrailerSize3,
                cabSize1 = entity.CabSize1,
                cabSize2 = entity.CabSize2,
                cabSize3 = entity.CabSize3,
                isDeleted = entity.IsDeleted,
                vehicleType = VehicleTypeSolmelioIOParser.Encode(entity.VehicleType)
            };
        }

        #region INTERNAL

        /// <summary>
        /// Pass-through to Decode under a separate name; it adds no behaviour of its own.
        /// </summary>
        public static Carrier DecodeForAssembly(CarrierObjectModel carrierObjectModel)
        {
            return Decode(carrierObjectModel);
        }

        /// <summary>
        /// Returns the Id of a non-deleted carrier with the same Id, or description and license
        /// plate, otherwise inserts a copy and returns the new Id; returns 0 for null.
        /// </summary>
        public static int GetId(
            Carrier receivedCarrier,
            ErpDatabaseContainer dbContext
        )
        {
            // 0 is the "no carrier" value here, and TryGetId turns it into null.
            if (receivedCarrier == null)
                return 0;

            // A decoded carrier has Id 0, so it is matched by its description and license plate.
            var dbCarrier = dbContext
                .Carriers
                .Where(x => (x.Id == receivedCarrier.Id || (x.Description == receivedCarrier.Description && x.LicensePlate == receivedCarrier.LicensePlate)) && !x.IsDeleted)
                .Select(x => x.Id)
                .FirstOrDefault();

            // FirstOrDefault yields 0 when no row matches; for example, a received carrier with
            // description "Van 1" and plate "AB123" returns the Id of the first live row holding
            // both values, or falls through to the insert when there is none.
            if (!MathExtensions.IsNullOrZero(dbCarrier))
                return dbCarrier;

            // Copies every field except Id, and resolves the vehicle type to an Id through
            // VehicleTypeSolmelioIOParser.GetId on the same context before the carrier is added.
            Carrier carrier = new Carrier
            {
                Description = receivedCarrier.Description,
                Register = receivedCarrier.Register,
                LicensePlate = receivedCarrier.LicensePlate,
                PhoneNumber = receivedCarrier.PhoneNumber,
                VatNumber = receivedCarrier.VatNumber,
                Address = receivedCarrier.Address,
                TrailerLicensePlate = receivedCarrier.TrailerLicensePlate,
                OwnerName = receivedCarrier.OwnerName,
                TrailerSize1 = receivedCarrier.TrailerSize1,
                TrailerSize2 = receivedCarrier.TrailerSize2,
                TrailerSize3 = receivedCarrier.TrailerSize3,
                CabSize1 = receivedCarrier.CabSize1,
                CabSize2 = receivedCarrier.CabSize2,
                CabSize3 = receivedCarrier.CabSize3,
                IsDeleted = receivedCarrier.IsDeleted,
                VehicleTypeId = VehicleTypeSolmelioIOParser.GetId(receivedCarrier.VehicleType, dbContext)
            };

            // Saving here makes the database assign carrier.Id, which is returned next; without
            // SaveChanges the returned Id would still be 0.
            dbContext.Carriers.Add(carrier);
            dbContext.SaveChanges();

            return carrier.Id;
        }

        /// <summary>
        /// Nullable form of GetId for optional foreign keys: a null input and a 0 result both
        /// become null, and because it calls GetId it can still insert a carrier.
        /// </summary>
        public static int? TryGetId(
            Carrier carrier,
            ErpDatabaseContainer dbContext
        )
        {
            if (carrier == null)
                return null;

            var count = GetId(carrier, dbContext);

            if (MathExtensions.IsNullOrZero(count))
                return null;

            return count;
        }

        #endregion
    }
}
