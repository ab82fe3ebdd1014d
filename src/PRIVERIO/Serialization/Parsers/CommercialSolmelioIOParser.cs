/*
 * Converts commercials between the serialized object model and the database entity, and resolves a
 * received commercial to a database id. Decode, Encode and EncodeMany copy only Code and
 * Description and never touch the database. GetId looks up a live row by Code through the caller's
 * context and, when none exists, inserts one and saves it at once. TryGetId puts a null guard in
 * front of GetId.
 */
namespace CyroNor.PRIVERIO.Serialization.Parsers{
    using ERP.Database;
    using ERP.Domain;
    using System.Collections.Generic;
    using System.Linq;
    using ERP.Domain.Utilities.MathExtensions;
    using CyroNor.PRIVERIO.Serialization.ObjectModels;
    public class CommercialSolmelioIOParser : BaseSolmelioIOParser{
        
        public static Commercial Decode(CommercialObjectModel commercialObjectModel)
        {
            if (commercialObjectModel == null)
            {
                return null;
            }

            return new Commercial()
            {
                Code = commercialObjectModel.code,
                Description = commercialObjectModel.description
            };
        }

        
        public static CommercialObjectModel Encode(Commercial entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new CommercialObjectModel()
            {
                code = entity.Code,
                description = entity.Description
            };
        }

        
        /// <summary>
        /// Returns null, not an empty list, for both a null input and an empty one, so callers must
        /// check for null.
        /// </summary>
        public static List<CommercialObjectModel> EncodeMany(List<Commercial> entities)
        {
            if (entities == null || (entities != null && !entities.Any()))
            {
                return null;
            }

            var commercialObjectModels = new List<CommercialObjectModel>();
            entities.ToList().ForEach(entity =>
            {
                commercialObjectModels.Add(new CommercialObjectModel()
                {
                    code = entity.Code,
                    description = entity.Description
                });
            });
            return commercialObjectModels;
        }
        
        /// <summary>
        /// GetId returns 0 for a null commercial, but this returns null, so callers can tell
        /// nothing received apart from an id.
        /// </summary>
        public static int? TryGetId(ERP.Database.Commercial receivedCommercial, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if(receivedCommercial == null)
            {
                return null;
            }
            return GetId(receivedCommercial, dbContext);
        }
        
        public static int GetId(ERP.Database.Commercial receivedCommercial, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedCommercial == null)
            {
                return 0;
            }
            // Soft-deleted rows are excluded, so a code that matches only deleted rows leads to a
            // new insert. Id is selected as an int, so no match gives 0, not null, and falls
            // through to the insert.
            int? id = dbContext.Commercials.Where(x => x.Code == receivedCommercial.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            if (!id.IsNullOrZero())
            {
                return id ?? 0;
            }
            // Only Code and Description are copied. A row found above is returned as is, and its
            // stored Description is not updated.
            var newCommercial = new Commercial();
            newCommercial.Code = receivedCommercial.Code;
            newCommercial.Description = receivedCommercial.Description;
            dbContext.Commercials.Add(newCommercial);
            // This commits everything pending in the caller's context, not just this commercial.
            // Id is read only after the save.
            dbContext.SaveChanges();
            return newCommercial.Id;
        }
    }
}
