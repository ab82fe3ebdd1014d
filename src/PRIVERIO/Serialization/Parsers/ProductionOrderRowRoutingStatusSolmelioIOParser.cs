/*
 * Converts production order row routing statuses between the database entity and the object model.
 * Decode fills only the sequence and the two times from the model. Encode also reads the entity's
 * quantity and its non-deleted child statuses to report what was produced.
 */
using System;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
	public class ProductionOrderRowRoutingStatusSolmelioIOParser : ERP.Domain.BaseSolmelioIOParser
	{
		public static ERP.Database.ProductionOrderRowRoutingStatus Decode(CyroNor.PRIVERIO.Serialization.ObjectModels.ProductionOrderRowRoutingStatusObjectModel ProductionOrderRowRoutingStatusObjectModel)
		{
			if (ProductionOrderRowRoutingStatusObjectModel == null)
				return null;

			var entity = new ERP.Database.ProductionOrderRowRoutingStatus();

			entity.Sequence = ProductionOrderRowRoutingStatusObjectModel.sequence;
			// A missing planned or production time is replaced by the current local time, so the
			// decoded entity always has both times set.
			entity.StartTime = ProductionOrderRowRoutingStatusObjectModel.plannedTime != null ? (DateTime)ProductionOrderRowRoutingStatusObjectModel.plannedTime : DateTime.Now;
			entity.EndTime = ProductionOrderRowRoutingStatusObjectModel.productionTime != null ? (DateTime)ProductionOrderRowRoutingStatusObjectModel.productionTime : DateTime.Now;

			return entity;
		}
		public static CyroNor.PRIVERIO.Serialization.ObjectModels.ProductionOrderRowRoutingStatusObjectModel Encode(ERP.Database.ProductionOrderRowRoutingStatus entity)
		{
			if (entity == null)
				return null;

			var objectModel = new PRIVERIO.Serialization.ObjectModels.ProductionOrderRowRoutingStatusObjectModel();

			objectModel.sequence = entity.Sequence;
			objectModel.plannedTime = entity.EndTime;
			// Production time and produced quantity both come from the first non-deleted child
			// status in the collection's order; with no such child they default to null and 0.
			objectModel.productionTime = entity.ChildrenProductionOrderRowRoutingStatus
				.Where(x => !x.IsDeleted)
				.Any() == false ? (DateTime?)null : entity.ChildrenProductionOrderRowRoutingStatus
				.Where(x => !x.IsDeleted)
				.First()
				.EndTime;
			objectModel.plannedQuantity = entity.Quantity;
			objectModel.producedQuantity = entity.ChildrenProductionOrderRowRoutingStatus
				.Where(x => !x.IsDeleted)
				.Any() == false ? 0 : entity.ChildrenProductionOrderRowRoutingStatus
				.Where(x => !x.IsDeleted)
				.First()
				.Quantity;

			return objectModel;
		}
	}
}
