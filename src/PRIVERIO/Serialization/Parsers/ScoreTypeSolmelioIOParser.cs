/*
 * Maps score types between the ERP domain entity and its serialized object model in both
 * directions, copying code, description and default flag one to one. Neither direction touches the
 * database, and a null input gives a null result rather than an empty object.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ScoreTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        public static ScoreType Decode(ScoreTypeObjectModel scoreTypeObjectModel)
        {
            if (scoreTypeObjectModel == null)
            {
                return null;
            }

            return new ScoreType
            {
                Code = scoreTypeObjectModel.code,
                Description = scoreTypeObjectModel.description,
                IsDefault = scoreTypeObjectModel.isDefault
            };
        }

        public static ScoreTypeObjectModel Encode(ScoreType entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new ScoreTypeObjectModel
            {
                code = entity.Code,
                description = entity.Description,
                isDefault = entity.IsDefault
            };
        }
    }
}
