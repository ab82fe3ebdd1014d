/*
 * Converts transport areas between the domain entity and the serialized object model, copying code
 * and description, and resolves a received area to a database id. GetId returns the undeleted row
 * with the same code, or inserts and saves a new one. TryGetId gives the same result as a nullable
 * value.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class TransportAreaSolmelioIOParser : BaseSolmelioIOParser
    {
        public static TransportArea Decode(TransportAreaObjectModel TransportAreaObjectModel)
        {
            if (TransportAreaObjectModel == null)
            {
                return null;
            }

            return new TransportArea
            {
                Code = TransportAreaObjectModel.code,
                Description = TransportAreaObjectModel.description
            };
        }

        public static TransportAreaObjectModel Encode(TransportArea entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new TransportAreaObjectModel
            {
                code = entity.Code,
                description = entity.Description
            };
        }

        /// <summary>
        /// Matching uses Code only, so an existing row keeps its stored description even when the
        /// received one differs. A null input returns 0 without a query.
        /// </summary>
        public static int GetId(TransportArea receivedTransportArea, ErpDatabaseContainer dbContext)
        {
            if (receivedTransportArea is null)
            {
                return 0;
            }

            int id = dbContext.TransportAreas.Where(x => x.Code == receivedTransportArea.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

            if (!((int?)id).IsNullOrZero())
            {
                return id;
            }

            var transportArea = new TransportArea();
            transportArea.Code = receivedTransportArea.Code;
            transportArea.Description = receivedTransportArea.Description;

            // SaveChanges makes the new row's Id available to return. It also saves any other
            // pending changes tracked by the same context.
            dbContext.TransportAreas.Add(transportArea);
            dbContext.SaveChanges();

            return transportArea.Id;
        }

        /// <summary>
        /// Gives null for null input or a zero id.
        /// </summary>
        public static int? TryGetId(TransportArea receivedTransportArea, ErpDatabaseContainer dbContext)
        {
            if (receivedTransportArea is null)
                return null;

            var id = GetId(receivedTransportArea, dbContext);

            return ((int?)id).IsNullOrZero() ? null : (int?)id;
        }
    }
}
