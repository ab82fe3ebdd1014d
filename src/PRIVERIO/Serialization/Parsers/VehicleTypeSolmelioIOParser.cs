/*
 * Maps vehicle types between VehicleTypeObjectModel and the VehicleType entity and resolves them
 * to database ids. Decode and Encode copy code, description, AvailableM3 and the deleted flag;
 * GetId looks a type up by code in the caller's context and inserts one when none is found.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class VehicleTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Decode
        /// <summary>
        /// Creates a detached entity from the model; a null model gives null.
        /// </summary>
        public static VehicleType Decode(VehicleTypeObjectModel VehicleTypeObjectModel)
        {
            if (VehicleTypeObjectModel == null)
            {
                return null;
            }

            var retval = new VehicleType
            {
                Code = VehicleTypeObjectModel.code,
                Description = VehicleTypeObjectModel.description,
                AvailableM3 = VehicleTypeObjectModel.availableM3,
                IsDeleted = VehicleTypeObjectModel.isDeleted
            };

            return retval;
        }
        #endregion // Decode

        #region Encode
        /// <summary>
        /// The entity's Id is not copied into the model.
        /// </summary>
        public static VehicleTypeObjectModel Encode(VehicleType entity)
        {
            if (entity == null)
            {
                return null;
            }

            var retval = new VehicleTypeObjectModel
            {
                code = entity.Code,
                description = entity.Description,
                availableM3 = entity.AvailableM3,
                isDeleted = entity.IsDeleted
            };

            return retval;
        }
        #endregion // Encode

        #region Store
        public static int GetId(VehicleType receivedVehicleType, ErpDatabaseContainer dbContext)
        {
            if (receivedVehicleType == null)
            {
                return 0;
            }

            // Selecting only Id makes FirstOrDefault return 0 when no non-deleted row has this
            // code.
            var retval = dbContext.VehicleTypes
                .Where(x => x.Code == receivedVehicleType.Code &&
                        !x.IsDeleted)
                .Select(x => x.Id)
                .FirstOrDefault();

            if (!((int?)retval).IsNullOrZero())
            {
                return retval;
            }

            // Insert path: for example, a code not yet in the table is added with the received
            // description, AvailableM3 and IsDeleted, saved at once on the caller's context, and
            // the new row's Id is returned.
            var storeVehicleType = new VehicleType();
            storeVehicleType.Code = receivedVehicleType.Code;
            storeVehicleType.Description = receivedVehicleType.Description;
            storeVehicleType.AvailableM3 = receivedVehicleType.AvailableM3;
            storeVehicleType.IsDeleted = receivedVehicleType.IsDeleted;

            dbContext.VehicleTypes.Add(storeVehicleType);
            dbContext.SaveChanges();

            return storeVehicleType.Id;
        }
        #endregion // Store

    }
}
