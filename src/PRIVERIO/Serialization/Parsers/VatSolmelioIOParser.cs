/*
 * Maps VAT rates between VatObjectModel and the Vat entity, and finds or creates stored rates.
 * Decode and Encode copy code, external code, description, percentage and default flag field by
 * field. Store decodes a model first, then looks up a non-deleted rate by code in a fresh database
 * context; GetId and TryGetId turn Store's result into an id, 0 or null.
 */
using System.Linq;
using ERP.Domain;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class VatSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Decode

        /// <summary>
        /// Builds a new Vat from the model's fields without touching the database; a null model
        /// yields null.
        /// </summary>
        public static Vat Decode(VatObjectModel vatObjectModel)
        {
            if (vatObjectModel == null)
            {
                return null;
            }

            var retval = new Vat
            {
                Code = vatObjectModel.code,
                ExternalCode = vatObjectModel.externalCode,
                Description = vatObjectModel.description,
                Percentage = vatObjectModel.percentage,
                IsDefault = vatObjectModel.isDefault
            };

            return retval;
        }

        #endregion //Decode

        #region Encode

        /// <summary>
        /// The inverse of Decode over the same five fields; the entity's Id is not carried into the
        /// model.
        /// </summary>
        public static VatObjectModel Encode(Vat entity)
        {
            if (entity == null)
            {
                return null;
            }

            var retval = new VatObjectModel
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description,
                percentage = entity.Percentage,
                isDefault = entity.IsDefault
            };

            return retval;
        }

        #endregion //Encode

        #region Store

        public static Vat Store(VatObjectModel vatObjectModel)
        {
            return Store(Decode(vatObjectModel));
        }

        public static Vat Store(Vat receivedVat)
        {
            if (receivedVat == null)
            {
                return null;
            }

            // Each call opens and disposes its own context on the currently selected connection
            // string.
            using (var dbContext = new ErpDatabaseContainer(ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // The lookup is by Code alone among non-deleted rows; FirstOrDefault takes one
                // match if several share a code.
                var result = dbContext.Vats
                    .Where(x => x.Code == receivedVat.Code &&
                        !x.IsDeleted)
                    .FirstOrDefault();

                // An existing rate is returned as stored, so the received description, percentage
                // and flags are not applied to it.
                if (result != null)
                {
                    return result;
                }

                if (result == null)
                {
                    result = new Vat
                    {
                        Code = receivedVat.Code
                    };

                    dbContext.Vats.Add(result);
                }
                // Reached only when no rate matched: for example, an unknown code is saved as a
                // new rate carrying the received percentage and description.
                result.ExternalCode = receivedVat.ExternalCode;
                result.Description = receivedVat.Description;
                result.Percentage = receivedVat.Percentage;
                result.IsDefault = receivedVat.IsDefault;

                dbContext.SaveChanges();

                return result;
            }
        }

        public static int GetId(Vat receivedVat, ErpDatabaseContainer dbContext)
        {
            if (receivedVat == null)
            {
                return 0;
            }

            // Store supplies the id, so a code with no match creates a rate and its id after
            // saving is returned.
            return Store(receivedVat)?.Id ?? 0;
        }

        public static int? TryGetId(Vat receivedVat, ErpDatabaseContainer dbContext)
        {
            if (receivedVat == null)
            {
                return null;
            }

            var retval = GetId(receivedVat, dbContext);
            // Turns GetId's int into int? so the IsNullOrZero check decides between returning it
            // and returning null.
            if (((int?)retval).IsNullOrZero())
            {
                return null;
            }
            else
            {
                return retval;
            }
        }

        #endregion //Store
    }
}
