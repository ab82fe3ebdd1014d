/*
 * Encodes a trip for serialization: it copies the document number and transport time and encodes
 * each trip row through TripRowSolmelioIOParser. Trips have no decoding or id lookup here.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class TripSolmelioIOParser : BaseSolmelioIOParser
    {
        public static TripObjectModel Encode(Trip entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new TripObjectModel
            {
                documentNumber = entity.DocumentNumber,
                transportDateTime = entity.TransportDateTime,
                tripRows = entity.TripRows.Select(x => TripRowSolmelioIOParser.Encode(x)).ToList()
            };
        }
    }
}
