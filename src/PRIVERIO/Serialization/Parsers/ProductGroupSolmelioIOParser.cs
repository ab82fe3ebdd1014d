/*
 * Maps product groups between the ERP entity and ProductGroupObjectModel by code, external code
 * and description, and resolves a group's id by code among groups that are not deleted. Unlike the
 * category parser, neither lookup here creates a group.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ProductGroupSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model; the new entity has no Id and is attached to no context.
        /// </summary>
        public static ProductGroup Decode(ProductGroupObjectModel ProductGroupObjectModel)
        {
            if (ProductGroupObjectModel == null)
                return null;

            var productGroup = new ProductGroup()
            {
                Code = ProductGroupObjectModel.code,
                ExternalCode = ProductGroupObjectModel.externalCode,
                Description = ProductGroupObjectModel.description
            };

            return productGroup;
        }

        public static ProductGroupObjectModel Encode(ProductGroup entity)
        {
            if (entity == null)
                return null;

            var productGroup = new ProductGroupObjectModel()
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description
            };
            return productGroup;
        }

        /// <summary>
        /// Uses the caller's context and only reads; an unknown code yields 0 because
        /// FirstOrDefault over int returns its default.
        /// </summary>
        public static int GetId(ProductGroup receivedProductGroup, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProductGroup == null)
                return 0;


            int productGroupId = dbContext.ProductGroups
                .Where(x => x.Code == receivedProductGroup.Code && !x.IsDeleted)
                .Select(x => x.Id).FirstOrDefault();


            return productGroupId;
        }

        /// <summary>
        /// Returns null when no group that is not deleted has the code.
        /// </summary>
        public static int? TryGetId(ProductGroup receivedProductGroup, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProductGroup == null)
                return null;


            // Casting Id to int? before FirstOrDefault is what makes a missing group come back as
            // null instead of 0.
            int? productGroupId = (dbContext.ProductGroups.Where(x => x.Code == receivedProductGroup.Code && !x.IsDeleted).Select(x => (int?)x.Id).FirstOrDefault());

            return productGroupId;

        }
    }

}
