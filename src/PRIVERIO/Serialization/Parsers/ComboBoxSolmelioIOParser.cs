/*
 * Converts between the ComboBox entity and ComboBoxObjectModel by copying only Description, the
 * field ComboBoxItemSolmelioIOParser.GetId uses to tell combo boxes apart; both directions return
 * null for a null input.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ComboBoxSolmelioIOParser : BaseSolmelioIOParser
    {
        public static ComboBox Decode(ComboBoxObjectModel ComboBoxObjectModel)
        {
            if (ComboBoxObjectModel == null)
                return null;

            return new ComboBox
            {
                Description = ComboBoxObjectModel.description
            };
        }

        public static ComboBoxObjectModel Encode(ComboBox entity)
        {
            if (entity == null)
                return null;

            return new ComboBoxObjectModel
            {
                description = entity.Description
            };
        }
    }
}
