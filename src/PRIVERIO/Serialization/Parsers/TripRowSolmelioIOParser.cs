/*
 * Converts a domain TripRow into its serialized model: sequence and quantity are copied, with the
 * quantity cast to decimal, and the destination is encoded through DestinationSolmelioIOParser.
 */
using ERP.Domain;
using ERP.Database;
using CyroNor.PRIVERIO.Serialization.ObjectModels;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class TripRowSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Encode
        public static TripRowObjectModel Encode(TripRow entity)
        {
            // A null trip row gives a null model, so callers can pass unset rows straight through.
            if (entity == null)
            {
                return null;
            }

            var retval = new TripRowObjectModel
            {
                sequence = entity.Sequence,
                shippingQuantity = (decimal)entity.ShippingQuantity,
                destination = DestinationSolmelioIOParser.Encode(entity.Destination)
            };

            return retval;
        }
        #endregion // Encode
    }
}
