/*
 * Converts customer destinations between the domain entities and DestinationObjectModel, and
 * resolves a received destination to a database id, creating it when needed. The object model
 * holds both the destination fields and the customer-level isDefault flag, so Decode produces a
 * CustomerDestination wrapping a new Destination. Encode accepts either a bare Destination, which
 * it wraps, or a CustomerDestination. City, pallet service and transport area are handed to their
 * own parsers in both directions. GetId and TryGetId take the owning customer, so that a newly
 * inserted destination is linked to it through a CustomersDestinations row.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DestinationSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        /// <summary>
        /// Returns a CustomerDestination, not a Destination. Callers that need only the destination
        /// read its Destination property, as DistanceSolmelioIOParser does.
        /// </summary>
        public static CustomerDestination Decode(DestinationObjectModel DestinationObjectModel)
        {
            if (DestinationObjectModel == null)
            {
                return null;
            }

            var destinationEntity = new Destination()
            {
                Code = DestinationObjectModel.code,
                ExternalCode = DestinationObjectModel.externalCode,
                Name1 = DestinationObjectModel.name1,
                Name2 = DestinationObjectModel.name2,
                Name3 = DestinationObjectModel.name3,
                Cap = DestinationObjectModel.cap,
                Address = DestinationObjectModel.address,
                City = (CitySolmelioIOParser.Decode(DestinationObjectModel.city)),
                PalletServiceIdComboBoxItem = (ComboBoxItemSolmelioIOParser.Decode(DestinationObjectModel.palletService)),
                PalletServiceFallBacksToDefault = DestinationObjectModel.palletServiceFallBacksToDefault,
                TransportArea = (TransportAreaSolmelioIOParser.Decode(DestinationObjectModel.transportArea))
            };

            var customerDestination = new CustomerDestination()
            {
                Destination = destinationEntity,
                IsDefault = DestinationObjectModel.isDefault
            };

            return (customerDestination);
        }

        /// <summary>
        /// Wraps the entity in a new CustomerDestination so that both entity types share one
        /// mapping. isDefault in the result is whatever a newly constructed CustomerDestination
        /// holds.
        /// </summary>
        public static DestinationObjectModel Encode(Destination entity)
        {
            if (entity == null)
            {
                return null;
            }

            var customerDestination = new CustomerDestination()
            {
                Destination = entity
            };

            return Encode(customerDestination);
        }

        public static DestinationObjectModel Encode(CustomerDestination entity)
        {
            if (entity == null)
            {
                return null;
            }

            // A null PalletServiceFallBacksToDefault on the entity is sent as false. City, pallet
            // service and transport area are encoded by their own parsers.
            var objectModel = new DestinationObjectModel()
            {
                isDefault = entity.IsDefault,
                code = entity.Destination.Code,
                externalCode = entity.Destination.ExternalCode,
                name1 = entity.Destination.Name1,
                name2 = entity.Destination.Name2,
                name3 = entity.Destination.Name3,
                cap = entity.Destination.Cap,
                address = entity.Destination.Address,
                city = CitySolmelioIOParser.Encode(entity.Destination.City),
                palletService = ComboBoxItemSolmelioIOParser.Encode(entity.Destination.PalletServiceIdComboBoxItem),
                palletServiceFallBacksToDefault = (entity.Destination.PalletServiceFallBacksToDefault ?? false),
                transportArea = TransportAreaSolmelioIOParser.Encode(entity.Destination.TransportArea)
            };

            return objectModel;
        }

        /// <summary>
        /// Overload for a bare Destination. It wraps the destination so the lookup and creation
        /// below exist in one place, and returns 0 for null.
        /// </summary>
        public static int GetId(Customer customer, Destination receivedDestination, ErpDatabaseContainer dbContext)
        {
            if (receivedDestination == null)
            {
                return default;
            }

            var customerDestination = new CustomerDestination() { Destination = receivedDestination };

            return GetId(customer, customerDestination, dbContext);
        }

        public static int GetId(Customer customer, CustomerDestination receivedCustomerDestination, ErpDatabaseContainer dbContext)
        {
            if (receivedCustomerDestination == null)
            {
                return default;
            }

            // Only Destination.Code among undeleted rows is matched; the customer plays no part in
            // the lookup. When the code already exists, its id is returned and no
            // CustomersDestinations row is added for this customer.
            var destinationId = (from x in dbContext.Destinations
                                 where x.Code == receivedCustomerDestination.Destination.Code
                                 && !x.IsDeleted
                                 select x.Id
                                    ).FirstOrDefault();

            if (destinationId.IsNotNullNotZero())
            {
                return destinationId;
            } else
            {
                // City is resolved with GetId, which yields an int. Pallet service and transport
                // area use TryGetId, so a missing one leaves its nullable id null.
                var destinationEntity = new Destination()
                {
                    Code = receivedCustomerDestination.Destination.Code,
                    ExternalCode = receivedCustomerDestination.Destination.ExternalCode,
                    Name1 = receivedCustomerDestination.Destination.Name1,
                    Name2 = receivedCustomerDestination.Destination.Name2,
                    Name3 = receivedCustomerDestination.Destination.Name3,
                    Cap = receivedCustomerDestination.Destination.Cap,
                    Address = receivedCustomerDestination.Destination.Address,
                    CityId = CitySolmelioIOParser.GetId(receivedCustomerDestination.Destination.City, dbContext),
                    PalletServiceId = (ComboBoxItemSolmelioIOParser.TryGetId(receivedCustomerDestination.Destination.PalletServiceIdComboBoxItem, dbContext)),
                    PalletServiceFallBacksToDefault = receivedCustomerDestination.Destination.PalletServiceFallBacksToDefault,
                    TransportAreaId = (TransportAreaSolmelioIOParser.TryGetId(receivedCustomerDestination.Destination.TransportArea, dbContext))
                };

                // CustomerId comes from CustomerSolmelioIOParser.GetId on the same context. The
                // new Destination is reachable only through this navigation property, so adding
                // the link row lets Entity Framework insert the Destination as well.
                var customerDestinationEntity = new CustomerDestination()
                {
                    CustomerId = CustomerSolmelioIOParser.GetId(customer, dbContext, true),
                    Destination = destinationEntity,
                    IsDefault = receivedCustomerDestination.IsDefault
                };

                dbContext.CustomersDestinations.Add(customerDestinationEntity);
                // After SaveChanges the generated key is set on destinationEntity. That
                // destination id is returned, not the id of the link row.
                dbContext.SaveChanges();

                return destinationEntity.Id;
            }
        }

        /// <summary>
        /// Returns null when the customer or the destination is null, or when GetId yields 0.
        /// Unlike GetId, a null customer stops the call before any lookup or insert.
        /// </summary>
        public static int? TryGetId(Customer customer, CustomerDestination receivedCustomerDestination, ErpDatabaseContainer dbContext)
        {
            if (customer == null)
            {
                return null;
            }

            if (receivedCustomerDestination == null)
            {
                return null;
            }

            var id = GetId(customer, receivedCustomerDestination, dbContext);

            if (id.IsNullOrZero())
            {
                return null;
            }

            return id;
        }

        /// <summary>
        /// Same checks as the CustomerDestination overload, for a bare Destination that GetId wraps
        /// before resolving.
        /// </summary>
        public static int? TryGetId(Customer customer, Destination receivedDestination, ErpDatabaseContainer dbContext)
        {
            if (customer == null)
            {
                return null;
            }

            if (receivedDestination == null)
            {
                return null;
            }

            var id = GetId(customer, receivedDestination, dbContext);

            if (id.IsNullOrZero())
            {
                return null;
            }

            return id;
        }

        #endregion
    }
}
