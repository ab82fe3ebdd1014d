/*
 * Turns a BomRoutingMaterial into its object model, carrying its id as a string, its quantity and
 * its product. The product is looked up by ProductId among undeleted rows in a context opened just
 * for this call. A null entity yields null.
 */
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class BomRoutingMaterialSolmelioIOParser : BaseSolmelioIOParser
    {
        public static BomRoutingMaterialObjectModel Encode(BomRoutingMaterial entity)
        {
            if (entity == null)
            {
                return null;
            }
            BomRoutingMaterialObjectModel bomRoutingMaterialObjectModel;
            // This context exists only for the single product lookup and is disposed before the
            // model is returned.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                bomRoutingMaterialObjectModel = new BomRoutingMaterialObjectModel()
                {
                    _id = entity.Id.ToString(CultureInfo.CurrentCulture),
                    product = ProductSolmelioIOParser.Encode(dbContext.Products.Where(x => x.Id == entity.ProductId && !x.IsDeleted).FirstOrDefault()),
                    quantity = entity.Quantity
                };
            }
            return bomRoutingMaterialObjectModel;
        }
    }
}
