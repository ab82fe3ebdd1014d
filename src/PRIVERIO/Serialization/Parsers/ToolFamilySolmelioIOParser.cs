/*
 * Converts tool families between the domain entity and the serialized object model, either singly
 * or as a list from a query. It also resolves a received tool family to a database id, inserting a
 * row when no undeleted one has its code. TryGetId and DecodeForAssembly are thin wrappers over
 * GetId and Decode.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Collections.Generic;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ToolFamilySolmelioIOParser : BaseSolmelioIOParser
    {
        public static ToolFamily Decode(ToolFamilyObjectModel ToolFamilyObjectModel)
        {
            if (ToolFamilyObjectModel == null) return null;

            return new ToolFamily
            {
                Code = ToolFamilyObjectModel.code,
                Description = ToolFamilyObjectModel.description,
                IsDeleted = ToolFamilyObjectModel.isDeleted,
            };
        }

        /// <summary>
        /// Returns null, not an empty list, for a null or empty query. Any runs one query and the
        /// projection a second one; the projection runs as part of the query, so it can use only
        /// what the query provider can translate.
        /// </summary>
        public static List<ToolFamilyObjectModel> EncodeMany(IQueryable<ToolFamily> entities)
        {
            if (entities == null || !entities.Any()) return null;

            return entities.Select(x => new ToolFamilyObjectModel()
            {
                code = x.Code,
                description = x.Description,
                isDeleted = x.IsDeleted
            }).ToList();
        }

        public static ToolFamilyObjectModel Encode(ToolFamily entity)
        {
            if (entity == null) return null;

            return new ToolFamilyObjectModel
            {
                code = entity.Code,
                description = entity.Description,
                isDeleted = entity.IsDeleted,
            };
        }

        /// <summary>
        /// Same result as Decode, with no extra handling.
        /// </summary>
        public static ToolFamily DecodeForAssembly(ToolFamilyObjectModel carrierObjectModel)
        {
            return Decode(carrierObjectModel);
        }

        /// <summary>
        /// Looks up the undeleted tool family by Code and returns its id. If there is none, it
        /// inserts one built from the received code, description and deleted flag. A null input
        /// gives 0.
        /// </summary>
        public static int GetId(ToolFamily receivedToolFamily, ErpDatabaseContainer dbContext)
        {
            if (receivedToolFamily is null)
            {
                return 0;
            }

            int id = dbContext.ToolFamilies.Where(x => x.Code == receivedToolFamily.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

            if (!((int?)id).IsNullOrZero())
            {
                return id;
            }

            var toolFamily = new ToolFamily();
            toolFamily.Code = receivedToolFamily.Code;
            toolFamily.Description = receivedToolFamily.Description;
            // IsDeleted is copied as received. A family sent as deleted is therefore inserted
            // already deleted, and the lookup above, which skips deleted rows, will not find it on
            // a later call.
            toolFamily.IsDeleted = receivedToolFamily.IsDeleted;


            dbContext.ToolFamilies.Add(toolFamily);
            dbContext.SaveChanges();

            return toolFamily.Id;
        }

        /// <summary>
        /// Gives null for null input or a zero id; through GetId it may insert a row.
        /// </summary>
        public static int? TryGetId(ToolFamily toolFamily, ErpDatabaseContainer dbContext)
        {
            if (toolFamily == null)
                return null;

            var id = GetId(toolFamily, dbContext);

            return ((int?)id).IsNullOrZero() ? null : (int?)id;
        }
    }
}
