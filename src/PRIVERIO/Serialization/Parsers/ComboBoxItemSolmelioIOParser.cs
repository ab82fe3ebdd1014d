/*
 * Maps combo box items to and from ComboBoxItemObjectModel, handling the owning combo box through
 * ComboBoxSolmelioIOParser, and looks up existing items by Id. GetId only reads: an item that is
 * not found yields 0 and nothing is inserted.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ComboBoxItemSolmelioIOParser : BaseSolmelioIOParser
    {
        public static ComboBoxItem Decode(ComboBoxItemObjectModel ComboBoxItemObjectModel)
        {
            if (ComboBoxItemObjectModel == null)
                return null;

            return new ComboBoxItem
            {
                Name = ComboBoxItemObjectModel.name,
                NameResourceKey = ComboBoxItemObjectModel.nameResourceKey,
                ComboBox = ComboBoxSolmelioIOParser.Decode(ComboBoxItemObjectModel.comboBox)
            };
        }

        public static ComboBoxItemObjectModel Encode(ComboBoxItem entity)
        {
            if (entity == null)
                return null;

            return new ComboBoxItemObjectModel
            {
                name = entity.Name,
                nameResourceKey = entity.NameResourceKey,
                comboBox = ComboBoxSolmelioIOParser.Encode(entity.ComboBox)
            };
        }

        #region INTERNAL

        #endregion
        /// <summary>
        /// The lookup runs in two steps, both limited to live items of the combo box whose
        /// Description equals the received one: first by NameResourceKey, then by Name.
        /// </summary>
        public static int GetId(
            ComboBoxItem receivedComboBoxItem,
            ErpDatabaseContainer dbContext
        )
        {
            if (receivedComboBoxItem == null)
                return 0;

            var comboBoxDescription = receivedComboBoxItem.ComboBox?.Description;

            var nameResourceKey = receivedComboBoxItem.NameResourceKey;
            // A null, empty or whitespace key skips straight to the name lookup, and a key that
            // matches nothing also falls through to it; for example, key "K" with no match and
            // name "Red" returns the Id of a live "Red" item in the same combo box, or 0.
            if (!string.IsNullOrWhiteSpace(nameResourceKey))
            {
                var idByResourceKey = dbContext
                    .ComboBoxItems
                    .Where(x => x.NameResourceKey == nameResourceKey && !x.IsDeleted && x.ComboBox.Description == comboBoxDescription)
                    .Select(x => x.Id)
                    .FirstOrDefault();

                if (!MathExtensions.IsNullOrZero(idByResourceKey))
                    return idByResourceKey;

            }

            var idByName = dbContext
                .ComboBoxItems
                .Where(x => x.Name == receivedComboBoxItem.Name && !x.IsDeleted && x.ComboBox.Description == comboBoxDescription)
                .Select(x => x.Id)
                .FirstOrDefault();

            return idByName;
        }

        /// <summary>
        /// Turns a null input or a 0 lookup into null, for use as a nullable foreign key such as
        /// Certification.TypeId.
        /// </summary>
        public static int? TryGetId(
            ComboBoxItem receivedComboBoxItem,
            ErpDatabaseContainer dbContext
        )
        {
            if (receivedComboBoxItem == null)
                return null;

            var count = GetId(receivedComboBoxItem, dbContext);

            if (MathExtensions.IsNullOrZero(count))
                return null;

            return count;
        }
    }
}
