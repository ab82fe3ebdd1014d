/*
 * Converts flute definitions between FluteDefinition and FluteDefinitionObjectModel and resolves a
 * received definition to a database id. The object model carries only Code and TakeUpFactor, so
 * Decode and Encode map just those two. GetId finds an undeleted definition by Code. Otherwise it
 * inserts one from every field of the received entity and saves, so the generated id can be
 * returned.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class FluteDefinitionSolmelioIOParser : ERP.Domain.BaseSolmelioIOParser
    {
        #region Methods: Public

        /// <summary>
        /// Only Code and TakeUpFactor are read. Flute, Thickness, Position and the other settings
        /// stay at whatever a new FluteDefinition holds.
        /// </summary>
        public static FluteDefinition Decode(FluteDefinitionObjectModel fluteDefinitionObjectModel)
        {
            if (fluteDefinitionObjectModel == null)
            {
                return null;
            }

            var entity = new FluteDefinition()
            {
                Code = fluteDefinitionObjectModel.code,
                TakeUpFactor = fluteDefinitionObjectModel.takeUpFactor
            };

            return entity;
        }

        public static FluteDefinitionObjectModel Encode(FluteDefinition entity)
        {
            if (entity == null)
            {
                return null;
            }

            var objectModel = new FluteDefinitionObjectModel()
            {
                code = entity.Code,
                takeUpFactor = entity.TakeUpFactor
            };

            return objectModel;
        }

        public static int GetId(FluteDefinition receivedFluteDefinition, ErpDatabaseContainer dbContext)
        {
            if (receivedFluteDefinition == null)
            {
                return default;
            }


            // Resolves to 0 when no undeleted definition has this Code. Rows marked deleted are
            // ignored, so a code whose only row is deleted leads to a second row with the same
            // Code.
            var fluteDefinitionId = (from x in dbContext.FluteDefinitions
                                     where x.Code == receivedFluteDefinition.Code
                                     && !x.IsDeleted
                                     select x.Id
                                     ).FirstOrDefault();


            if (fluteDefinitionId.IsNotNullNotZero())
            {
                return fluteDefinitionId;
            } else
            {
                // Copies all ten fields from the received entity. For a definition built by
                // Decode, only Code and TakeUpFactor carry received values here.
                var fluteDefinition = new FluteDefinition()
                {
                    Code = receivedFluteDefinition.Code,
                    Flute = receivedFluteDefinition.Flute,
                    TakeUpFactor = receivedFluteDefinition.TakeUpFactor,
                    Thickness = receivedFluteDefinition.Thickness,
                    Position = receivedFluteDefinition.Position,
                    PapersNumber = receivedFluteDefinition.PapersNumber,
                    Dimension1Increase = receivedFluteDefinition.Dimension1Increase,
                    Dimension2Increase = receivedFluteDefinition.Dimension2Increase,
                    SheetsPerMeter = receivedFluteDefinition.SheetsPerMeter,
                    MaxSheetsPerStack = receivedFluteDefinition.MaxSheetsPerStack
                };

                dbContext.FluteDefinitions.Add(fluteDefinition);
                // Saves at once so that fluteDefinition.Id is populated before it is returned.
                dbContext.SaveChanges();

                return fluteDefinition.Id;
            }
        }

        #endregion
    }
}
