/*
 * Maps BomRouting entities to and from BomRoutingObjectModel field by field, without any database
 * access. Sequence, numberIn/numberOut, pallet sizes and bundle, layer and pallet quantities are
 * copied as they are. Machine, pallet type and the input and output product groups go through
 * their own parsers in both directions. Neither direction maps an Id, so a decoded BomRouting is a
 * new object whose Id keeps its default.
 */
using System.Data.Entity;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Extensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class BomRoutingSolmelioIOParser : BaseSolmelioIOParser
    {

        /// <summary>
        /// Null input gives null. The nested Decode calls receive the model's machine, pallet type
        /// and product group objects as they are. No lookup against stored rows happens in this
        /// method.
        /// </summary>
        public static BomRouting Decode(BomRoutingObjectModel bomRoutingObjectModel)
        {
            if (bomRoutingObjectModel == null)
            {
                return null;
            }

            return new BomRouting()
            {
                Sequence = bomRoutingObjectModel.sequence,
                NumberIn = bomRoutingObjectModel.numberIn,
                NumberOut = bomRoutingObjectModel.numberOut,
                IsPalletWrapped = bomRoutingObjectModel.isPalletWrapped,
                IsPalletStrapped = bomRoutingObjectModel.isPalletStrapped,
                PalletOverallWidth = bomRoutingObjectModel.palletOverallWidth,
                PalletOverallLength = bomRoutingObjectModel.palletOverallLength,
                PalletOverallHeight = bomRoutingObjectModel.palletOverallHeight,
                PalletSchema = bomRoutingObjectModel.palletSchema,
                QuantityPerBundle = bomRoutingObjectModel.quantityPerBundle,
                BundlesPerLayer = bomRoutingObjectModel.bundlesPerLayer,
                LayersPerPallet = bomRoutingObjectModel.layersPerPallet,
                QuantityPerPallet = bomRoutingObjectModel.quantityPerPallet,
                ProductGroupIn = ProductGroupSolmelioIOParser.Decode(bomRoutingObjectModel.productGroupIn),
                ProductGroupOut = ProductGroupSolmelioIOParser.Decode(bomRoutingObjectModel.productGroupOut),
                Machine = MachineSolmelioIOParser.Decode(bomRoutingObjectModel.machine),
                PalletType = PalletTypeSolmelioIOParser.Decode(bomRoutingObjectModel.palletType),
            };
        }

        /// <summary>
        /// Mirror of Decode for a non-null entity. It reads machine, pallet type and product groups
        /// from the entity's navigation properties instead of querying by id, so the result
        /// contains only what those properties hold when this runs.
        /// </summary>
        public static BomRoutingObjectModel Encode(BomRouting entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new BomRoutingObjectModel()
            {
                sequence = entity.Sequence,
                numberIn = entity.NumberIn,
                numberOut = entity.NumberOut,
                isPalletWrapped = entity.IsPalletWrapped,
                isPalletStrapped = entity.IsPalletStrapped,
                palletOverallWidth = entity.PalletOverallWidth,
                palletOverallLength = entity.PalletOverallLength,
                palletOverallHeight = entity.PalletOverallHeight,
                palletSchema = entity.PalletSchema,
                quantityPerBundle = entity.QuantityPerBundle,
                bundlesPerLayer = entity.BundlesPerLayer,
                layersPerPallet = entity.LayersPerPallet,
                quantityPerPallet = entity.QuantityPerPallet,
                machine = MachineSolmelioIOParser.Encode(entity.Machine),
                palletType = PalletTypeSolmelioIOParser.Encode(entity.PalletType),
                productGroupIn = ProductGroupSolmelioIOParser.Encode(entity.ProductGroupIn),
                productGroupOut = ProductGroupSolmelioIOParser.Encode(entity.ProductGroupOut),
            };
        }
    }
}
