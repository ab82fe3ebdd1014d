/*
 * Converts transport types, with their default and free flags, copy count and copy descriptions,
 * between the domain entity and the serialized object model, and resolves one to a database id.
 * SupplierSolmelioIOParser.GetId calls this GetId for a supplier's transport type. Unlike the
 * other parsers here, it has no TryGetId wrapper.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class TransportTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        public static TransportType Decode(TransportTypeObjectModel TransportTypeObjectModel)
        {
            if (TransportTypeObjectModel == null)
            {
                return null;
            }

            return new TransportType
            {
                Code = TransportTypeObjectModel.code,
                Description = TransportTypeObjectModel.description,
                IsDefault = TransportTypeObjectModel.isDefault,
                IsFree = TransportTypeObjectModel.isFree,
                CopiesNumber = TransportTypeObjectModel.copiesNumber,
                CopiesDescriptions = TransportTypeObjectModel.copiesDescriptions
            };
        }

        public static TransportTypeObjectModel Encode(TransportType entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new TransportTypeObjectModel
            {
                code = entity.Code,
                description = entity.Description,
                isDefault = entity.IsDefault,
                isFree = entity.IsFree,
                copiesNumber = entity.CopiesNumber,
                copiesDescriptions = entity.CopiesDescriptions
            };
        }

        /// <summary>
        /// Returns the id of the undeleted transport type with the same Code. If none exists, it
        /// inserts one carrying the received description, flags, copy count and copy descriptions,
        /// and returns its new id. A null input gives 0 without touching the database.
        /// </summary>
        public static int GetId(TransportType receivedTransportType, ErpDatabaseContainer dbContext)
        {
            if (receivedTransportType is null)
            {
                return 0;
            }

            int id = dbContext.TransportTypes.Where(x => x.Code == receivedTransportType.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

            if (!((int?)id).IsNullOrZero())
            {
                return id;
            }

            var transportType = new TransportType();
            transportType.Code = receivedTransportType.Code;
            transportType.Description = receivedTransportType.Description;
            transportType.IsDefault = receivedTransportType.IsDefault;
            transportType.IsFree = receivedTransportType.IsFree;
            transportType.CopiesDescriptions = receivedTransportType.CopiesDescriptions;
            transportType.CopiesNumber = receivedTransportType.CopiesNumber;

            // Saving here, not in the caller, gives the row its Id before a supplier being built
            // refers to it.
            dbContext.TransportTypes.Add(transportType);
            dbContext.SaveChanges();

            return transportType.Id;
        }
    }
}
