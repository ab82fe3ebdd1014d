/*
 * Converts delivery modes between the DeliveryMode entity and DeliveryModeObjectModel, and
 * resolves a received delivery mode to a database id. Decode and Encode copy the fields one by one
 * and pass the priority combo box item to ComboBoxItemSolmelioIOParser. GetId looks the mode up by
 * Code among rows not marked deleted. When none matches it inserts a new row, so a call to GetId
 * can write to the database.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DeliveryModeSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        /// <summary>
        /// Returns null for a null model. Otherwise the priority is decoded into a ComboBoxItem
        /// object, not an id; ids are only resolved later by GetId.
        /// </summary>
        public static DeliveryMode Decode(DeliveryModeObjectModel DeliveryModeObjectModel)
        {
            if (DeliveryModeObjectModel == null)
            {
                return null;
            }

            var entity = new DeliveryMode()
            {
                Code = DeliveryModeObjectModel.code,
                Description = DeliveryModeObjectModel.description,
                IsDefault = DeliveryModeObjectModel.isDefault,
                IsBlocking = DeliveryModeObjectModel.isBlocking,
                PriorityIdComboBoxItem = (ComboBoxItemSolmelioIOParser.Decode(DeliveryModeObjectModel.priority))
            };

            return entity;
        }

        public static DeliveryModeObjectModel Encode(DeliveryMode entity)
        {
            if (entity == null)
            {
                return null;
            }

            var objectModel = new DeliveryModeObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
                isDefault = entity.IsDefault,
                isBlocking = entity.IsBlocking,
                priority = ComboBoxItemSolmelioIOParser.Encode(entity.PriorityIdComboBoxItem)
            };

            return objectModel;
        }

        public static int GetId(DeliveryMode receivedDeliveryMode, ErpDatabaseContainer dbContext)
        {
            if (receivedDeliveryMode == null)
            {
                return default;
            }

            // FirstOrDefault on the projected int gives 0 when no undeleted row has this Code. The
            // check below treats that 0 as not found.
            var deliveryModeId = (from x in dbContext.DeliveryModes
                                  where x.Code == receivedDeliveryMode.Code
                                  && !x.IsDeleted
                                  select x.Id
                                  ).FirstOrDefault();

            if (deliveryModeId.IsNotNullNotZero())
            {
                return deliveryModeId;
            } else
            {
                // PriorityId is resolved with ComboBoxItemSolmelioIOParser.GetId against the same
                // dbContext before this mode is added.
                var deliveryMode = new DeliveryMode()
                {
                    Code = receivedDeliveryMode.Code,
                    Description = receivedDeliveryMode.Description,
                    IsDefault = receivedDeliveryMode.IsDefault,
                    IsBlocking = receivedDeliveryMode.IsBlocking,
                    PriorityId = ComboBoxItemSolmelioIOParser.GetId(receivedDeliveryMode.PriorityIdComboBoxItem, dbContext)
                };

                dbContext.DeliveryModes.Add(deliveryMode);
                // SaveChanges runs at once so that the database-generated Id is set on
                // deliveryMode before it is returned.
                dbContext.SaveChanges();

                return deliveryMode.Id;
            }
        }

        #endregion
    }
}
