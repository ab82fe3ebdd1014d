/*
 * Maps product categories between the ERP entity and ProductCategoryObjectModel and persists
 * received categories by code. Decode and Encode copy the same five fields in each direction.
 * Store looks up a category that is not deleted by its code and returns it unchanged when found;
 * only when none exists does it copy the received fields onto a new entity and save it. GetId and
 * TryGetId go through Store, so asking for an id can insert a category.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using System.Linq;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Data.Entity;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ProductCategorySolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model; the resulting entity has no Id and is attached to no
        /// context.
        /// </summary>
        public static ProductCategory Decode(ProductCategoryObjectModel ProductCategoryObjectModel)
        {
            if (ProductCategoryObjectModel == null)
                return null;

            var productCategory = new ProductCategory()
            {
                Code = ProductCategoryObjectModel.code,
                ExternalCode = ProductCategoryObjectModel.externalCode,
                Description = ProductCategoryObjectModel.description,
                IsThirdParty = ProductCategoryObjectModel.isThirdParty,
                ExcludeFromInventory = ProductCategoryObjectModel.excludeFromInventory
            };

            return productCategory;
        }

        public static ProductCategoryObjectModel Encode(ProductCategory entity)
        {
            if (entity == null)
                return null;

            var productCategory = new ProductCategoryObjectModel()
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description,
                isThirdParty = entity.IsThirdParty,
                excludeFromInventory = entity.ExcludeFromInventory
            };
            return productCategory;
        }

        /// <summary>
        /// Decodes first, so a null model results in null.
        /// </summary>
        public static ProductCategory Store(ProductCategoryObjectModel productCategoryObjectModel)
        {
            return Store(ProductCategorySolmelioIOParser.Decode(productCategoryObjectModel));
        }
        public static ProductCategory Store(ProductCategory receivedProductCategory)
        {
            if (receivedProductCategory == null)
                return null;

            // The context is opened and disposed here, so the returned entity is detached from any
            // context the caller holds.
            using var dbContext = new ERP.Database.ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString);


            // Matching uses only Code, so differing descriptions or flags on the received category
            // do not affect which stored one is chosen.
            var productCategory = dbContext.ProductCategories.Where(x => x.Code == receivedProductCategory.Code && !x.IsDeleted).FirstOrDefault();
            if (productCategory != null)
            {
                // An existing category is returned without applying any received field.
                return productCategory;
            }
            else
            {
                if (productCategory == null)
                {
                    productCategory = new ProductCategory();
                    productCategory.Code = receivedProductCategory.Code;

                }


                productCategory.ExternalCode = receivedProductCategory.ExternalCode;
                productCategory.Description = receivedProductCategory.Description;
                productCategory.IsThirdParty = receivedProductCategory.IsThirdParty;
                productCategory.ExcludeFromInventory = receivedProductCategory.ExcludeFromInventory;


                // A freshly created entity is Detached, so it is added before SaveChanges, which
                // then assigns its Id.
                if (dbContext.Entry(productCategory).State == EntityState.Detached)
                {
                    dbContext.ProductCategories.Add(productCategory);
                }


                dbContext.SaveChanges();

                return productCategory;
            }
        }

        /// <summary>
        /// The dbContext argument is not passed on; Store uses its own context, so a category
        /// missing here is created and its new Id returned. Null input or a null Store result gives
        /// 0.
        /// </summary>
        public static int GetId(ProductCategory receivedProductCategory, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProductCategory == null)
                return 0;

            var productCategoryId = ProductCategorySolmelioIOParser.Store(receivedProductCategory)?.Id;


            return productCategoryId ?? 0;
        }
        public static int? TryGetId(ProductCategory receivedProductCategory, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProductCategory == null)
                return null;

            int? productCategoryId = ProductCategorySolmelioIOParser.GetId(receivedProductCategory, dbContext);

            // A 0 from GetId becomes null, so callers get null both for null input and for a
            // missing id.
            if (productCategoryId.IsNullOrZero())
            {
                return null;
            }
            else
            {
                return productCategoryId;
            }

        }
    }
}
