/*
 * Converts measure units between MeasureUnit and MeasureUnitObjectModel and saves received units
 * to the database. Store inserts or updates by Code: it finds the undeleted unit with that code or
 * adds a new one, overwrites ExternalCode, Description and Type with the received values, and
 * saves. GetId and TryGetId resolve ids through Store, so looking up an id also updates an
 * existing unit's fields.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class MeasureUnitSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        public static MeasureUnit Decode(MeasureUnitObjectModel MeasureUnitObjectModel)
        {
            if (MeasureUnitObjectModel == null)
            {
                return null;
            }

            var entity = new MeasureUnit()
            {
                Code = MeasureUnitObjectModel.code,
                Description = MeasureUnitObjectModel.description,
                Type = MeasureUnitObjectModel.type,
                ExternalCode = MeasureUnitObjectModel.externalCode

            };

            return entity;
        }

        public static MeasureUnitObjectModel Encode(MeasureUnit entity)
        {
            if (entity == null)
            {
                return null;
            }

            var objectModel = new MeasureUnitObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
                type = entity.Type,
                externalCode = entity.ExternalCode
            };

            return objectModel;
        }

        /// <summary>
        /// A null model decodes to null, which the entity overload then returns as null.
        /// </summary>
        public static MeasureUnit Store(MeasureUnitObjectModel measureUnitObjectModel)
        {
            return Store(Decode(measureUnitObjectModel));
        }

        public static MeasureUnit Store(MeasureUnit receivedMeasureUnit)
        {
            if (receivedMeasureUnit == null)
            {
                return null;
            }

            // Opens its own context on the selected connection string and disposes it on exit. The
            // save is committed here, and the returned entity is no longer attached to a live
            // context.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                var measureUnit = (from x in dbContext.MeasureUnits
                                   where x.Code == receivedMeasureUnit.Code
                                   && !x.IsDeleted
                                   select x)
                                  .FirstOrDefault();

                // No undeleted unit has this Code, so a new one is created with only Code set; the
                // assignments below fill the rest.
                if (measureUnit == null)
                {
                    measureUnit = new MeasureUnit()
                    {
                        Code = receivedMeasureUnit.Code
                    };

                    dbContext.MeasureUnits.Add(measureUnit);
                }

                // These run for found and new units alike. An existing unit's ExternalCode,
                // Description and Type are replaced, with null wherever the received value is
                // null.
                measureUnit.ExternalCode = receivedMeasureUnit.ExternalCode;
                measureUnit.Description = receivedMeasureUnit.Description;
                measureUnit.Type = receivedMeasureUnit.Type;

                dbContext.SaveChanges();

                return measureUnit;

            }
        }

        public static int GetId(MeasureUnit receivedMeasureUnit, ErpDatabaseContainer dbContext)
        {
            if (receivedMeasureUnit == null)
            {
                return default;
            }

            // Goes through Store, which works on its own context and not on dbContext, so the unit
            // is saved before this returns. Returns 0 for a null unit or a null Store result.
            return Store(receivedMeasureUnit)?.Id ?? default;
        }

        /// <summary>
        /// Returns null for a null unit or when the resolved id is 0; otherwise returns the id from
        /// GetId.
        /// </summary>
        public static int? TryGetId(MeasureUnit receivedMeasureUnit, ErpDatabaseContainer dbContext)
        {
            if (receivedMeasureUnit == null)
            {
                return null;
            }

            var id = GetId(receivedMeasureUnit, dbContext);

            if (id.IsNullOrZero())
            {
                return null;
            }

            return id;
        }

        #endregion
    }
}
