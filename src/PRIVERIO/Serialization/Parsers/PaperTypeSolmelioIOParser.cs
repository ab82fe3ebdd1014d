/*
 * Maps paper types between the domain entity and its object model, passing the color through the
 * combo box item parser in both directions. It also resolves a received paper type to a database
 * id. GetId looks up a non-deleted row by code; otherwise it inserts one and saves it immediately
 * through the caller's context.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class PaperTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        /***************
        * !NOTE: it does not care about matching database entities: only object model property to C# entity property
        ***************/
        public static PaperType Decode(PaperTypeObjectModel paperTypeObjectModel)
        {
            if (paperTypeObjectModel == null)
                return null;

            return new PaperType()
            {
                Code = paperTypeObjectModel.code,
                ExternalCode = paperTypeObjectModel.externalCode,
                Description = paperTypeObjectModel.description,
                Grammage = paperTypeObjectModel.grammage,
                ActualGrammage = paperTypeObjectModel.actualGrammage,
                Sct = paperTypeObjectModel.sct,
                ColorIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(paperTypeObjectModel.color)
            };
        }

        public static PaperTypeObjectModel Encode(PaperType entity)
        {
            if (entity == null)
                return null;

            return new PaperTypeObjectModel()
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description,
                grammage = entity.Grammage,
                actualGrammage = entity.ActualGrammage,
                sct = entity.Sct,
                color = ComboBoxItemSolmelioIOParser.Encode(entity.ColorIdComboBoxItem)
            };
        }

        /// <summary>
        /// Returns 0 for null input. When a live row with the same code exists, its id is returned
        /// and nothing is written, whatever the other received fields hold.
        /// </summary>
        public static int GetId(PaperType receivedPaperType, ErpDatabaseContainer dbContext)
        {
            if (receivedPaperType == null)
                return 0;

            int paperTypeId = dbContext.PaperTypes.Where(x => x.Code == receivedPaperType.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            // The lookup gives 0 when no row matches, which sends control on to the insert below.
            if (!paperTypeId.IsNullOrZero())
                return paperTypeId;

            // create then the paper type
            PaperType paperType = new PaperType();
            paperType.Code = receivedPaperType.Code;
            // A missing external code takes the code, so a received code "A1" with no external
            // code stores "A1" in both fields.
            paperType.ExternalCode = receivedPaperType.ExternalCode != null ? receivedPaperType.ExternalCode : receivedPaperType.Code;
            paperType.Description = receivedPaperType.Description;
            // The color is looked up only when its combo box item is given, matched on item name
            // and combo box description. When no live item matches, ColorId gets 0.
            if (receivedPaperType.ColorIdComboBoxItem != null)
                paperType.ColorId = dbContext.ComboBoxItems.Where(x => x.Name == receivedPaperType.ColorIdComboBoxItem.Name && !x.IsDeleted && x.ComboBox.Description == receivedPaperType.ColorIdComboBoxItem.ComboBox.Description).Select(x => x.Id).FirstOrDefault();
            paperType.Grammage = receivedPaperType.Grammage;
            paperType.ActualGrammage = receivedPaperType.ActualGrammage;
            paperType.Sct = receivedPaperType.Sct;

            // SaveChanges commits all pending changes on the shared context and sets paperType.Id
            // from the inserted row before it is returned.
            dbContext.PaperTypes.Add(paperType);
            dbContext.SaveChanges();
            return paperType.Id;
        }
    }
}
