/*
 * Converts FefcoBox entities to and from FefcoBoxObjectModel and resolves a received box to a
 * database id. Decode and Encode carry only Code and Description. GetId looks the box up by Code
 * among undeleted rows. If none exists, it inserts one with Base64, Flap, IsGlued,
 * FormatChangeOption and a product category resolved through ProductCategorySolmelioIOParser, then
 * saves so the new id can be returned.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class FefcoBoxSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        public static FefcoBox Decode(FefcoBoxObjectModel FefcoBoxObjectModel)
        {
            if (FefcoBoxObjectModel == null)
            {
                return null;
            }

            var entity = new FefcoBox()
            {
                Code = FefcoBoxObjectModel.code,
                Description = FefcoBoxObjectModel.description
            };

            return entity;
        }

        public static FefcoBoxObjectModel Encode(FefcoBox entity)
        {
            if (entity == null)
            {
                return null;
            }

            var objectModel = new FefcoBoxObjectModel()
            {
                code = entity.Code,
                description = entity.Description
            };

            return objectModel;
        }

        public static int GetId(FefcoBox receivedFefcoBox, ErpDatabaseContainer dbContext)
        {
            if (receivedFefcoBox == null)
            {
                return default;
            }

            // Gives 0 when no undeleted box has this Code, which leads to the insert branch.
            var fefcoBoxId = (from x in dbContext.FefcoBoxes
                              where x.Code == receivedFefcoBox.Code
                              && !x.IsDeleted
                              select x.Id
                              ).FirstOrDefault();

            if (fefcoBoxId.IsNotNullNotZero())
            {
                return fefcoBoxId;
            } else
            {
                // A null Base64 is stored as an empty string, so the new row never gets null
                // there. Decode sets neither Base64 nor Flap, IsGlued or FormatChangeOption, so a
                // box built by Decode is inserted with an empty Base64 and those fields as the
                // entity leaves them.
                var fefcoBox = new FefcoBox()
                {
                    Code = receivedFefcoBox.Code,
                    Description = receivedFefcoBox.Description,
                    Base64 = (receivedFefcoBox.Base64 != null ? receivedFefcoBox.Base64 : string.Empty),
                    Flap = receivedFefcoBox.Flap,
                    IsGlued = receivedFefcoBox.IsGlued,
                    FormatChangeOption = receivedFefcoBox.FormatChangeOption,
                    ProductCategoryId = _getProductCategoryId(receivedFefcoBox.ProductCategory, dbContext)
                };

                dbContext.FefcoBoxes.Add(fefcoBox);
                dbContext.SaveChanges();

                return fefcoBox.Id;
            }
        }

        /// <summary>
        /// Keeps ProductCategoryId null when the box has no category. Otherwise the category is
        /// resolved through its parser on the same dbContext, before the box is added.
        /// </summary>
        static int? _getProductCategoryId(ProductCategory productCategory, ErpDatabaseContainer dbContext)
        {
            if (productCategory == null)
            {
                return null;
            }

            return ProductCategorySolmelioIOParser.GetId(productCategory, dbContext);
        }

        #endregion
    }
}
