/*
 * Maps the distance between a supplier and a destination to and from DistanceObjectModel. The
 * supplier and destination are handed to their own parsers, and the kilometre value is copied
 * directly. Nothing here touches the database.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DistanceSolmelioIOParser : ERP.Domain.BaseSolmelioIOParser
    {
        #region Methods: Public

        public static Distance Decode(DistanceObjectModel distanceObjectModel)
        {
            if (distanceObjectModel == null)
            {
                return null;
            }

            // DestinationSolmelioIOParser.Decode returns a CustomerDestination, so only its
            // Destination is kept and the customer-level isDefault is dropped.
            var entity = new Distance()
            {
                Supplier = SupplierSolmelioIOParser.Decode(distanceObjectModel.supplier),
                Destination = DestinationSolmelioIOParser.Decode(distanceObjectModel.destination).Destination,
                DistanceKm = distanceObjectModel.distance
            };

            return entity;
        }

        public static DistanceObjectModel Encode(Distance entity)
        {
            if (entity == null)
            {
                return null;
            }

            // Passing the bare Destination selects the overload that wraps it, so isDefault is not
            // taken from any customer link.
            var objectModel = new DistanceObjectModel()
            {
                supplier = SupplierSolmelioIOParser.Encode(entity.Supplier),
                destination = DestinationSolmelioIOParser.Encode(entity.Destination),
                distance = entity.DistanceKm
            };

            return objectModel;
        }

        #endregion
    }
}
