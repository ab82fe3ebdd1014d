/*
 * Maps declarations between entity and object model, handing the type to the combo box item
 * parser, and stores them by code. Store opens its own database context, updates the non-deleted
 * declaration with the received code or adds a new one, sets its description and type, and saves.
 * GetId and TryGetId go through Store, so resolving an id also writes the description and type.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DeclarationSolmelioIOParser : BaseSolmelioIOParser
    {
        public static Declaration Decode(DeclarationObjectModel DeclarationObjectModel)
        {
            if (DeclarationObjectModel == null)
                return null;

            return new Declaration()
            {
                Code = DeclarationObjectModel.code,
                Description = DeclarationObjectModel.description,
                TypeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(DeclarationObjectModel.type),
            };
        }
        public static DeclarationObjectModel Encode(Declaration entity)
        {
            if (entity == null)
                return null;

            return new DeclarationObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
                type = ComboBoxItemSolmelioIOParser.Encode(entity.TypeIdComboBoxItem),
            };
        }

        /// <summary>
        /// A null model decodes to null, which the other overload then returns as null.
        /// </summary>
        public static Declaration Store(DeclarationObjectModel declarationObjectModel)
        {
            return Store(Decode(declarationObjectModel));
        }

        public static Declaration Store(Declaration receivedDeclaration)
        {
            if (receivedDeclaration == null)
                return null;

            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Matching is on code among non-deleted rows; Code itself is never changed on an
                // existing row.
                var entity = dbContext.Declarations.Where(x => x.Code == receivedDeclaration.Code && !x.IsDeleted).FirstOrDefault();

                if (entity == null)
                {
                    entity = new Declaration()
                    {
                        Code = receivedDeclaration.Code,
                    };
                    dbContext.Declarations.Add(entity);
                }

                // An existing declaration's description and type are overwritten, so a null
                // description in the input clears the stored one.
                entity.Description = receivedDeclaration.Description;
                // The type is matched by item and combo box; an absent or unmatched type leaves no
                // TypeId.
                entity.TypeId = ComboBoxItemSolmelioIOParser.TryGetId(receivedDeclaration.TypeIdComboBoxItem, dbContext);

                dbContext.SaveChanges();
                // The returned entity comes from a context that is disposed as the using block
                // ends.
                return entity;
            }
        }

        /// <summary>
        /// The dbContext argument is not used: Store saves through its own context, so the caller's
        /// context does not track the entity.
        /// </summary>
        public static int GetId(Declaration receivedDeclaration, ErpDatabaseContainer dbContext)
        {
            if (receivedDeclaration == null)
                return 0;

            var entity = Store(receivedDeclaration);
            return entity?.Id ?? 0;
        }
        public static int? TryGetId(Declaration receivedDeclaration, ErpDatabaseContainer dbContext)
        {
            if (receivedDeclaration == null)
                return null;

            var id = GetId(receivedDeclaration, dbContext);
            if (MathExtensions.IsNullOrZero(id))
                return null;
            return id;
        }
    }
}
