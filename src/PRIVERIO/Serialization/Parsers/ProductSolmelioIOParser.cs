/*
 * Converts products between the ERP entity and ProductObjectModel, delegating nested parts such as
 * VAT, group, category, quality, units and status to their own parsers. Store finds a product that
 * is not deleted by code and group code and creates one only when none matches; other received
 * fields are not copied onto an existing product. When tray assembly mode is on and the inherit
 * setting is off, Store also rewrites Description3 on every call, for new and existing products
 * alike. GetId and TryGetId run through Store, so they can insert products.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Helpers;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Utilities.String;
using System.Data.Entity;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ProductSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model. The new product has no Id, and its nested values come
        /// from the other parsers' Decode methods.
        /// </summary>
        public static Product Decode(ProductObjectModel productObjectModel)
        {
            if (productObjectModel == null)
                return null;

            var product = new Product()
            {
                Code = productObjectModel.code,
                ExternalCode = productObjectModel.externalCode,
                Description1 = productObjectModel.description1,
                Description2 = productObjectModel.description2,
                Description3 = productObjectModel.description3,
                ConaiWeight = productObjectModel.conaiWeight,
                Dimension1 = productObjectModel.dimension1,
                Dimension2 = productObjectModel.dimension2,
                Dimension3 = productObjectModel.dimension3,
                Grammage = productObjectModel.grammage,
                Vat = VatSolmelioIOParser.Decode(productObjectModel.vat),
                ConaiCodification = ConaiSolmelioIOParser.Decode(productObjectModel.conai),
                ProductGroup = ProductGroupSolmelioIOParser.Decode(productObjectModel.productGroup),
                ProductCategory = ProductCategorySolmelioIOParser.Decode(productObjectModel.productCategory),
                Quality = QualitySolmelioIOParser.Decode(productObjectModel.quality),
                MainMeasureUnit = MeasureUnitSolmelioIOParser.Decode(productObjectModel.mainMeasureUnit),
                AlternativeMeasureUnit = MeasureUnitSolmelioIOParser.Decode(productObjectModel.alternativeMeasureUnit),
                ProductStatus = ProductStatusSolmelioIOParser.Decode(productObjectModel.status)



            };

            return product;
        }
        /// <summary>
        /// The entity Id is exported as dynaassemblyid; Decode does not read it back.
        /// </summary>
        public static ProductObjectModel Encode(Product entity)
        {
            if (entity == null)
                return null;

            var product = new ProductObjectModel()
            {
                dynaassemblyid = entity.Id,
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description1 = entity.Description1,
                description2 = entity.Description2,
                description3 = entity.Description3,
                mainMeasureUnit = MeasureUnitSolmelioIOParser.Encode(entity.MainMeasureUnit),
                alternativeMeasureUnit = MeasureUnitSolmelioIOParser.Encode(entity.AlternativeMeasureUnit),
                conaiWeight = entity.ConaiWeight,
                dimension1 = entity.Dimension1,
                dimension2 = entity.Dimension2,
                dimension3 = entity.Dimension3,
                grammage = entity.Grammage,
                vat = VatSolmelioIOParser.Encode(entity.Vat),
                conai = ConaiSolmelioIOParser.Encode(entity.ConaiCodification),
                productGroup = ProductGroupSolmelioIOParser.Encode(entity.ProductGroup),
                productCategory = ProductCategorySolmelioIOParser.Encode(entity.ProductCategory),
                quality = QualitySolmelioIOParser.Encode(entity.Quality),
                status = ProductStatusSolmelioIOParser.Encode(entity.ProductStatus)


            };
            return product;
        }
        public static Product Store(ProductObjectModel productObjectModel)
        {
            return Store(ProductSolmelioIOParser.Decode(productObjectModel));
        }
        public static Product Store(Product receivedProduct)
        {
            if (receivedProduct == null)
                return null;

            // One context serves the whole call, including the group, unit, VAT and status id
            // lookups below, rather than any context the caller holds.
            using var dbContext = new ERP.Database.ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString);

            dbContext.Configuration.LazyLoadingEnabled = true;

            // A product with no group matches stored products with no group code.
            string productGroupCode = receivedProduct.ProductGroup?.Code;
            // Code and group code together form the match key, so the same code under two groups
            // gives two separate products.
            System.Linq.Expressions.Expression<System.Func<Product, bool>> where =
                x => x.Code == receivedProduct.Code && x.ProductGroup.Code == productGroupCode && !x.IsDeleted;

            var product = dbContext.Products.Where(where).FirstOrDefault();




            if (product == null)
            {
                product = new Product();
                // ProductGroupSolmelioIOParser.GetId only reads, so an unknown group code stores
                // ProductGroupId 0 rather than creating a group.
                product.ProductGroupId = ProductGroupSolmelioIOParser.GetId(receivedProduct.ProductGroup, dbContext);
                product.Code = receivedProduct.Code;
                // ExternalCode is taken from the received Code, not from its ExternalCode.
                product.ExternalCode = receivedProduct.Code;
                product.Description1 = receivedProduct.Description1;
                product.Description2 = receivedProduct.Description2;
                product.Description3 = receivedProduct.Description3;
                product.Dimension1 = receivedProduct.Dimension1;
                product.Dimension2 = receivedProduct.Dimension2;
                product.Dimension3 = receivedProduct.Dimension3;
                product.MainMeasureUnitId = MeasureUnitSolmelioIOParser.GetId(receivedProduct.MainMeasureUnit, dbContext);
                product.AlternativeMeasureUnitId = MeasureUnitSolmelioIOParser.GetId(receivedProduct.AlternativeMeasureUnit, dbContext);
                product.VatId = VatSolmelioIOParser.GetId(receivedProduct.Vat, dbContext);
                product.StatusId = ProductStatusSolmelioIOParser.GetId(receivedProduct.ProductStatus, dbContext);
                // Grammage starts at 0 whatever value was received.
                product.Grammage = 0;




                // In tray assembly mode with the inherit setting off, the new product's first two
                // descriptions are replaced by a fixed placeholder and an empty string.
                if (TrayAssemblyHelper.IsTrayAssembly)
                {
                    if (!AppSettings.GetValue<bool>("TrayAssembly.ShouldInheritProductDescription3"))
                    {
                        product.Description1 = "Da Completare";
                        product.Description2 = string.Empty;
                    }
                }

                dbContext.Products.Add(product);
                // Saving here assigns the new Id before the tray step below, which saves a second
                // time.
                dbContext.SaveChanges();


            }

            if (TrayAssemblyHelper.IsTrayAssembly && !AppSettings.GetValue<bool>("TrayAssembly.ShouldInheritProductDescription3"))
            {
                // Built from the received descriptions, not the product's own, so the placeholder
                // set above never lands here: Description1 "Box" and Description2 "Large" give
                // "Box Large", then cut with Left(100).
                product.Description3 = (receivedProduct.Description1 + " " + receivedProduct.Description2).Left(100);
                dbContext.SaveChanges();
            }
            return product;


        }


        /// <summary>
        /// The dbContext argument is not handed to Store, which opens its own; an unmatched product
        /// is therefore created and its Id returned, while null input gives 0.
        /// </summary>
        public static int GetId(Product receivedProduct, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProduct == null)
                return 0;

            var productId = ProductSolmelioIOParser.Store(receivedProduct)?.Id;


            return productId ?? 0;
        }
        public static int? TryGetId(Product receivedProduct, ERP.Database.ErpDatabaseContainer dbContext)
        {
            if (receivedProduct == null)
                return null;

            int? productId = ProductSolmelioIOParser.GetId(receivedProduct, dbContext);

            // A 0 from GetId is reported as null.
            if (productId.IsNullOrZero())
            {
                return null;
            }
            else
            {
                return productId;
            }

        }

    }

}
