/*
 * Maps deadlines between the domain entity and the object model, and resolves a deadline to a
 * database id by its code. GetId finds a non-deleted deadline with the same code or, failing that,
 * inserts one and saves at once; TryGetId turns its 0 into null. Both work on a context the caller
 * supplies.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DeadlineSolmelioIOParser : BaseSolmelioIOParser
    {
        public static Deadline Decode(DeadlineObjectModel DeadlineObjectModel)
        {
            if (DeadlineObjectModel == null)
                return null;

            return new Deadline()
            {
                Code = DeadlineObjectModel.code,
                ExternalCode = DeadlineObjectModel.externalCode,
                Description = DeadlineObjectModel.description,
            };
        }
        public static DeadlineObjectModel Encode(Deadline entity)
        {
            if (entity == null)
                return null;

            return new DeadlineObjectModel()
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description,
            };
        }
        /// <summary>
        /// Null input returns 0 without touching the database. Only non-deleted rows are matched,
        /// so a deleted deadline with the same code is not reused and a new row is added instead.
        /// </summary>
        public static int GetId(Deadline receivedDeadline, ErpDatabaseContainer dbContext)
        {
            if (receivedDeadline == null)
                return 0;

            var id = dbContext.Deadlines.Where(x => x.Code == receivedDeadline.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            // FirstOrDefault on an int projection gives 0 when nothing matches, which is the case
            // this check catches.
            if (!MathExtensions.IsNullOrZero(id))
                return id;

            var entity = new Deadline();
            entity.Code = receivedDeadline.Code;
            entity.ExternalCode = receivedDeadline.ExternalCode;
            entity.Description = receivedDeadline.Description;
            // The default flags are copied only when a new row is created; an existing match keeps
            // its stored values.
            entity.IsSupplierDefault = receivedDeadline.IsSupplierDefault;
            entity.IsCustomerDefault = receivedDeadline.IsCustomerDefault;
            dbContext.Deadlines.Add(entity);
            // Saving here rather than at the caller is what fills in entity.Id before it is
            // returned.
            dbContext.SaveChanges();
            return entity.Id;
        }
        public static int? TryGetId(Deadline receivedDeadline, ErpDatabaseContainer dbContext)
        {
            var id = GetId(receivedDeadline, dbContext);
            if (id == 0)
                return null;
            return id;
        }
    }
}
