/*
 * Maps product statuses between the object model and the database entity, and upserts them by
 * code. Decode and Encode copy code, description and default flag one-to-one and turn null into
 * null. Store decodes an object model if given one, then finds the non-deleted row with the same
 * code in its own short-lived context, creates it if absent, and saves. GetId and TryGetId get an
 * Id by going through Store, so asking for an Id also writes to the database.
 */
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
	public class ProductStatusSolmelioIOParser : ERP.Domain.BaseSolmelioIOParser
	{
		public static ERP.Database.ProductStatus Decode(CyroNor.PRIVERIO.Serialization.ObjectModels.ProductStatusObjectModel ProductStatusObjectModel)
		{
			if (ProductStatusObjectModel == null)
				return null;

			// The new entity is not attached to any context; Store is what persists it.
			var entity = new ERP.Database.ProductStatus();

			entity.Code = ProductStatusObjectModel.code;
			entity.Description = ProductStatusObjectModel.description;
			entity.IsDefault = ProductStatusObjectModel.isDefault;

			return entity;
		}
		public static CyroNor.PRIVERIO.Serialization.ObjectModels.ProductStatusObjectModel Encode(ERP.Database.ProductStatus entity)
		{
			if (entity == null)
				return null;

			var objectModel = new PRIVERIO.Serialization.ObjectModels.ProductStatusObjectModel();

			objectModel.code = entity.Code;
			objectModel.description = entity.Description;
			objectModel.isDefault = entity.IsDefault;

			return objectModel;
		}
		public static ERP.Database.ProductStatus Store(CyroNor.PRIVERIO.Serialization.ObjectModels.ProductStatusObjectModel productStatusObjectModel)
		{
            var receivedProductStatus = Decode(productStatusObjectModel);
            return Store(receivedProductStatus);
		}
		public static ERP.Database.ProductStatus Store(ERP.Database.ProductStatus receivedProductStatus)
		{
			if (receivedProductStatus == null)
				return null;

            using (var dbContext = new ERP.Database.ErpDatabaseContainer(ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Soft-deleted rows are skipped, so a code whose only row is deleted gets a new
                // row rather than reviving the old one.
                var productStatus = dbContext.ProductStatus.Where(x => x.Code == receivedProductStatus.Code && !x.IsDeleted).FirstOrDefault();

                if (productStatus == null)
                {
                    // Code is set only on insert, since it is the lookup key.
                    productStatus = new ERP.Database.ProductStatus();
                    productStatus.Code = receivedProductStatus.Code;

                    dbContext.ProductStatus.Add(productStatus);
                }

                productStatus.Description = receivedProductStatus.Description;
                productStatus.IsDefault = receivedProductStatus.IsDefault;

                dbContext.SaveChanges();

                // The context is disposed on return, so the returned entity is no longer tracked
                // by it.
                return productStatus;
            }
        }

		public static int GetId(ERP.Database.ProductStatus receivedProductStatus, ERP.Database.ErpDatabaseContainer dbContext)
		{
            if (receivedProductStatus == null)
                return 0;

            // Store upserts and saves first, so a status seen for the first time is inserted
            // before its Id is returned.
            return Store(receivedProductStatus)?.Id ?? 0;
        }

		public static int? TryGetId(ERP.Database.ProductStatus receivedProductStatus, ERP.Database.ErpDatabaseContainer dbContext)
		{
            if (receivedProductStatus == null)
                return null;

            var id = GetId(receivedProductStatus, dbContext);

			// An Id of 0 means no Id was obtained and is reported as null.
			if (ERP.Domain.Utilities.MathExtensions.MathExtensions.IsNullOrZero(id))
				return null;

			return id;
        }
	}
}
