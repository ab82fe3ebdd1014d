/*
 * Converts a BomScoreType to and from its object model. Value is copied directly, while the score
 * type goes through ScoreTypeSolmelioIOParser and appears on the model under the name type. Both
 * directions return null for null input and touch no database.
 */
using System.Data.Entity;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class BomScoreTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        public static BomScoreType Decode(BomScoreTypeObjectModel bomScoreTypeObjectModel)
        {
            if (bomScoreTypeObjectModel == null)
            {
                return null;
            }

            return new BomScoreType()
            {
                Value = bomScoreTypeObjectModel.value,
                ScoreType = ScoreTypeSolmelioIOParser.Decode(bomScoreTypeObjectModel.type),
            };
        }

        public static BomScoreTypeObjectModel Encode(BomScoreType entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new BomScoreTypeObjectModel()
            {
                value = entity.Value,
                type = ScoreTypeSolmelioIOParser.Encode(entity.ScoreType),
            };
        }

    }
}
