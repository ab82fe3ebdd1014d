/*
 * Converts production order row routing steps between the ERP entity and
 * ProductionOrderRowRoutingObjectModel, copying sequence and in/out counts and passing the machine
 * and the incoming and outgoing product groups to their parsers.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class ProductionOrderRowRoutingSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model. The product groups are decoded as plain entities, not
        /// looked up, so the result holds no ids and is attached to no context.
        /// </summary>
        public static ProductionOrderRowRouting Decode(ProductionOrderRowRoutingObjectModel ProductionOrderRowRoutingObjectModel)
        {
            if (ProductionOrderRowRoutingObjectModel == null)
                return null;

            var productionOrderRowRouting = new ProductionOrderRowRouting()
            {
                Sequence = ProductionOrderRowRoutingObjectModel.sequence,
                NumberIn = ProductionOrderRowRoutingObjectModel.numberIn,
                NumberOut = ProductionOrderRowRoutingObjectModel.numberOut,
                Machine = MachineSolmelioIOParser.Decode(ProductionOrderRowRoutingObjectModel.machine),
                ProductGroupIn = ProductGroupSolmelioIOParser.Decode(ProductionOrderRowRoutingObjectModel.productGroupIn),
                ProductGroupOut = ProductGroupSolmelioIOParser.Decode(ProductionOrderRowRoutingObjectModel.productGroupOut)

            };
            return productionOrderRowRouting;
        }

        /// <summary>
        /// Returns null for a null entity. Machine and both groups go through their Encode methods,
        /// so those navigations must be loaded or loadable.
        /// </summary>
        public static ProductionOrderRowRoutingObjectModel Encode(ProductionOrderRowRouting entity)
        {
            if (entity == null)
                return null;

            var productionOrderRowRouting = new ProductionOrderRowRoutingObjectModel()
            {
                sequence = entity.Sequence,
                numberIn = entity.NumberIn,
                numberOut = entity.NumberOut,
                machine = MachineSolmelioIOParser.Encode(entity.Machine),
                productGroupIn = ProductGroupSolmelioIOParser.Encode(entity.ProductGroupIn),
                productGroupOut = ProductGroupSolmelioIOParser.Encode(entity.ProductGroupOut)
            };

            return productionOrderRowRouting;

        }

    }
}
