/*
 * Converts customers between the domain Customer entity and the CustomerObjectModel and
 * CustomerAppObjectModel transfer shapes, and writes received customers into the ERP database.
 * Decode and Encode map field by field and hand each related entity to its own Solmelio parser,
 * recursing into the invoice customer. DecodeForAssembly runs Decode and then swaps in distances
 * tied to the tray assembly supplier. GetId looks a customer up by code and, unless only the id is
 * wanted, creates or updates the row, fills defaults from combo box items and app settings, syncs
 * destinations and saves through the passed context. TryGetId wraps GetId and turns a zero id into
 * null.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.BL;
using ERP.Domain.Components;
using ERP.Domain.Helpers;
using ERP.Domain.Utilities.MathExtensions;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    /// <summary>
    /// Stateless set of static mappers; every method works only on its arguments and the database
    /// context it is given.
    /// </summary>
    public class CustomerSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Builds a Customer from the object model, returning null for null input so nested parsers
        /// and the recursive invoice customer can pass absent values straight through.
        /// </summary>
        public static Customer Decode(CustomerObjectModel customerObjectModel)
        {
            // This null check also ends the recursion through invoiceCustomer: a chain A to B to
            // null decodes A, then B, then stops.
            if (customerObjectModel == null)
                return null;

            // Missing discounts become 0 on the entity, so a model with discount1 null yields
            // Discount1 0 rather than null.
            var retCustomer = new Customer
            {
                Code = customerObjectModel.code,
                ExternalCode = customerObjectModel.externalCode,
                Name1 = customerObjectModel.name1,
                Name2 = customerObjectModel.name2,
                Name3 = customerObjectModel.name3,
                Cap = customerObjectModel.cap,
                Address = customerObjectModel.address,
                VatNumber = customerObjectModel.vatNumber,
                FiscalCode = customerObjectModel.fiscalCode,
                PhoneNumber = customerObjectModel.phoneNumber,
                FaxNumber = customerObjectModel.faxNumber,
                Email = customerObjectModel.email,
                Discount1 = customerObjectModel.discount1 ?? 0,
                Discount2 = customerObjectModel.discount2 ?? 0,
                Distance = customerObjectModel.distance,
                TransportArea = TransportAreaSolmelioIOParser.Decode(customerObjectModel.transportArea),
                Vat = VatSolmelioIOParser.Decode(customerObjectModel.vat),
                PaymentMethod = PaymentMethodSolmelioIOParser.Decode(customerObjectModel.paymentMethod),
                CarriageType = CarriageTypeSolmelioIOParser.Decode(customerObjectModel.carriageType),
                TransportType = TransportTypeSolmelioIOParser.Decode(customerObjectModel.transportType),
                Currency = CurrencySolmelioIOParser.Decode(customerObjectModel.currency),
                Deadline = DeadlineSolmelioIOParser.Decode(customerObjectModel.deadline),
                City = CitySolmelioIOParser.Decode(customerObjectModel.city),
                CustomerTypeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(customerObjectModel.customerType),
                OrderConfirmationRuleIdComboBoxItem =
                    ComboBoxItemSolmelioIOParser.Decode(customerObjectModel.orderConfirmationRule),
                IsExonerated = customerObjectModel.isExonerated,
                ShouldIgnoreOnStatistics = customerObjectModel.shouldIgnoreOnStatistics,
                PriceInDocuments = customerObjectModel.priceInDocuments,
                HasEnvironmentCost = customerObjectModel.hasEnvironmentCost,
                ShouldPrintConaiDetail = customerObjectModel.shouldPrintConaiDetail,
                ShouldPrintQualityOnQuotes = customerObjectModel.shouldPrintQualityOnQuotes,
                MustShipSameProduct = customerObjectModel.mustShipSameProduct,
                SalesAgent = SalesAgentSolmelioIOParser.Decode(customerObjectModel.salesAgent),
                SalesAgent2 = SalesAgentSolmelioIOParser.Decode(customerObjectModel.salesAgent2),
                InvoiceCustomer = Decode(customerObjectModel.invoiceCustomer),
                Commercial = CommercialSolmelioIOParser.Decode(customerObjectModel.commercial),
                BlockIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(customerObjectModel.block)
            };

            // Iterates the model's destinations without a null check, so the model must supply a
            // list, possibly empty; each entry is added to the entity's own CustomerDestinations
            // collection.
            foreach (var destination in customerObjectModel.destinations)
                retCustomer.CustomerDestinations.Add(DestinationSolmelioIOParser.Decode(destination));

            // Distance here is the plain distance field; DecodeForAssembly replaces it afterwards.
            return retCustomer;
        }


        /// <summary>
        /// Decodes the customer and then overwrites its distance and each destination's distance
        /// with the values recorded for the tray assembly supplier in the distances list.
        /// </summary>
        public static Customer DecodeForAssembly(CustomerObjectModel customerObjectModel)
        {
            // Decode returns null for null input, and the next lines then dereference the result,
            // so this method expects a non-null model with a non-null distances list.
            var customer = Decode(customerObjectModel);
            // Rows with no destination and a supplier whose code equals TrayAssemblyCode give the
            // customer's own distance. Example: rows {no destination, tray supplier, 12} and {D1,
            // tray supplier, 30} set Distance to 12; with no such row the type's default is used.
            customer.Distance = customerObjectModel.distances
                .Where(x => x.destination == null && x.supplier.code == TrayAssemblyHelper.TrayAssemblyCode)
                .Select(x => x.distance).FirstOrDefault();

            // Each destination looks for a row with the same destination code and the tray
            // supplier; with the rows above, destination D1 gets 30, and a destination with no
            // matching row gets the default value.
            foreach (var customerDestination in customer.CustomerDestinations)
            {
                // Each row's destination and supplier are read by code, so a row with a null
                // supplier would throw here.
                customerDestination.Destination.Distance = customerObjectModel.distances
                    .Where(x => x.destination != null && x.destination.code == customerDestination.Destination.Code &&
                                x.supplier.code == TrayAssemblyHelper.TrayAssemblyCode)
                    .Select(x => x.distance).FirstOrDefault();
            }

            return customer;
        }


        /// <summary>
        ///     Encodes the many.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns></returns>
        public static List<CustomerAppObjectModel> AppEncodeMany(List<Customer> entities)
        {
            // Returns null, not an empty list, for a null or empty input, so callers must handle
            // null.
            if (entities == null || !entities.Any())
                return null;

            // The app model is a slim projection: code, first name line, both sales agents and
            // three commercial slots, each encoded by its own parser.
            var customers = new List<CustomerAppObjectModel>();
            // ToList copies the input before iterating, so the result keeps the input order with
            // one model per entity.
            entities.ToList().ForEach(entity =>
            {
                customers.Add(new CustomerAppObjectModel
                {
                    code = entity.Code,
                    name1 = entity.Name1,
                    salesAgent = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent),
                    salesAgent2 = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent2),
                    commercial1 = CommercialSolmelioIOParser.Encode(entity.Commercial),
                    commercial2 = CommercialSolmelioIOParser.Encode(entity.Commercial2),
                    commercial3 = CommercialSolmelioIOParser.Encode(entity.Commercial3)
                });
            });
            return customers;
        }

        /// <summary>
        ///     Encodes the many.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns></returns>
        public static List<CustomerObjectModel> EncodeMany(List<Customer> entities)
        {
            // Same contract as AppEncodeMany: null for null or empty input.
            if (entities == null || !entities.Any())
                return null;

            // Builds each full model inline with the same field mapping as Encode, so a field
            // added to one method has to be added to the other to keep both outputs matching.
            var customers = new List<CustomerObjectModel>();
            // Destinations and distances marked IsDeleted are dropped, and the invoice customer
            // goes through Encode, so its own destinations and distances are filtered the same
            // way.
            entities.ToList().ForEach(entity =>
            {
                customers.Add(new CustomerObjectModel
                {
                    code = entity.Code,
                    externalCode = entity.ExternalCode,
                    name1 = entity.Name1,
                    name2 = entity.Name2,
                    name3 = entity.Name3,
                    cap = entity.Cap,
                    address = entity.Address,
                    vatNumber = entity.VatNumber,
                    fiscalCode = entity.FiscalCode,
                    phoneNumber = entity.PhoneNumber,
                    faxNumber = entity.FaxNumber,
                    email = entity.Email,
                    discount1 = entity.Discount1 ?? 0,
                    discount2 = entity.Discount2 ?? 0,
                    distance = entity.Distance,
                    transportArea = TransportAreaSolmelioIOParser.Encode(entity.TransportArea),
                    city = CitySolmelioIOParser.Encode(entity.City),
                    paymentMethod = PaymentMethodSolmelioIOParser.Encode(entity.PaymentMethod),
                    carriageType = CarriageTypeSolmelioIOParser.Encode(entity.CarriageType),
                    transportType = TransportTypeSolmelioIOParser.Encode(entity.TransportType),
                    currency = CurrencySolmelioIOParser.Encode(entity.Currency),
                    deadline = DeadlineSolmelioIOParser.Encode(entity.Deadline),
                    vat = VatSolmelioIOParser.Encode(entity.Vat),
                    customerType = ComboBoxItemSolmelioIOParser.Encode(entity.CustomerTypeIdComboBoxItem),
                    orderConfirmationRule =
                        ComboBoxItemSolmelioIOParser.Encode(entity.OrderConfirmationRuleIdComboBoxItem),
                    isExonerated = entity.IsExonerated,
                    shouldIgnoreOnStatistics = entity.ShouldIgnoreOnStatistics,
                    priceInDocuments = entity.PriceInDocuments,
                    hasEnvironmentCost = entity.HasEnvironmentCost,
                    shouldPrintConaiDetail = entity.ShouldPrintConaiDetail,
                    shouldPrintQualityOnQuotes = entity.ShouldPrintQualityOnQuotes,
                    mustShipSameProduct = entity.MustShipSameProduct,
                    salesAgent = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent),
                    salesAgent2 = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent2),
                    commercial = CommercialSolmelioIOParser.Encode(entity.Commercial),
                    destinations =
                        entity.CustomerDestinations.Where(x => !x.IsDeleted)
                            .ToList()
                            .Select(x => DestinationSolmelioIOParser.Encode(x))
                            .ToList(),
                    distances = entity.Distances.Where(x => !x.IsDeleted).ToList().Select(x => DistanceSolmelioIOParser.Encode(x)).ToList(),
                    invoiceCustomer = Encode(entity.InvoiceCustomer),
                    block = ComboBoxItemSolmelioIOParser.Encode(entity.BlockIdComboBoxItem)
                });
            });
            return customers;
        }

        /// <summary>
        ///     Encodes the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public static CustomerObjectModel Encode(Customer entity)
        {
            // Null in gives null out, which also stops the recursion through InvoiceCustomer.
            if (entity == null)
                return null;

            // Null discounts are written as 0, matching Decode, so a decode then encode round trip
            // turns a missing discount into 0.
            CustomerObjectModel retCustomerObjectModel = new CustomerObjectModel
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                name1 = entity.Name1,
                name2 = entity.Name2,
                name3 = entity.Name3,
                cap = entity.Cap,
                address = entity.Address,
                vatNumber = entity.VatNumber,
                fiscalCode = entity.FiscalCode,
                phoneNumber = entity.PhoneNumber,
                faxNumber = entity.FaxNumber,
                email = entity.Email,
                discount1 = entity.Discount1 ?? 0,
                discount2 = entity.Discount2 ?? 0,
                distance = entity.Distance,
                transportArea = TransportAreaSolmelioIOParser.Encode(entity.TransportArea),
                city = CitySolmelioIOParser.Encode(entity.City),
                paymentMethod = PaymentMethodSolmelioIOParser.Encode(entity.PaymentMethod),
                carriageType = CarriageTypeSolmelioIOParser.Encode(entity.CarriageType),
                transportType = TransportTypeSolmelioIOParser.Encode(entity.TransportType),
                currency = CurrencySolmelioIOParser.Encode(entity.Currency),
                deadline = DeadlineSolmelioIOParser.Encode(entity.Deadline),
                vat = VatSolmelioIOParser.Encode(entity.Vat),
                customerType = ComboBoxItemSolmelioIOParser.Encode(entity.CustomerTypeIdComboBoxItem),
                orderConfirmationRule =
                    ComboBoxItemSolmelioIOParser.Encode(entity.OrderConfirmationRuleIdComboBoxItem),
                isExonerated = entity.IsExonerated,
                shouldIgnoreOnStatistics = entity.ShouldIgnoreOnStatistics,
                priceInDocuments = entity.PriceInDocuments,
                hasEnvironmentCost = entity.HasEnvironmentCost,
                shouldPrintConaiDetail = entity.ShouldPrintConaiDetail,
                shouldPrintQualityOnQuotes = entity.ShouldPrintQualityOnQuotes,
                mustShipSameProduct = entity.MustShipSameProduct,
                salesAgent = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent),
                salesAgent2 = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent2),
                commercial = CommercialSolmelioIOParser.Encode(entity.Commercial),
                invoiceCustomer = Encode(entity.InvoiceCustomer),
                block = ComboBoxItemSolmelioIOParser.Encode(entity.BlockIdComboBoxItem)
            };

            // Adds to the destinations list created by the object model itself, so that model must
            // start with a non-null list; soft-deleted links are skipped.
            foreach (var customerDestination in entity.CustomerDestinations.Where(x => !x.IsDeleted))
                retCustomerObjectModel.destinations.Add(DestinationSolmelioIOParser.Encode(customerDestination));

            // Distances follow the same rule: only entries not marked IsDeleted are encoded.
            foreach (var customerDistance in entity.Distances.Where(x => !x.IsDeleted))
                retCustomerObjectModel.distances.Add(DistanceSolmelioIOParser.Encode(customerDistance));

            return retCustomerObjectModel;
        }

        /// <summary>
        /// Returns the database id of the customer with the same code. With onlyGetId true, an
        /// existing customer's id comes back untouched; otherwise the customer is created or
        /// updated from the received values and saved through dbContext. Null input returns 0
        /// without touching the database.
        /// </summary>
        public static int GetId(Customer receivedCustomer, ErpDatabaseContainer dbContext,
            bool onlyGetId = true)
        {
            if (receivedCustomer == null)
                return 0;

            // Looks up by Code among rows not marked deleted; FirstOrDefault on the projected int
            // gives 0 when nothing matches, and 0 is what marks a new customer below.
            int customerId = dbContext.Customers.Where(x => x.Code == receivedCustomer.Code && !x.IsDeleted)
                .Select(x => x.Id).FirstOrDefault();

            // Early exit that skips every update and the SaveChanges call; TryGetId relies on this
            // default.
            if (!MathExtensions.IsNullOrZero(customerId) && onlyGetId)
                return customerId;

            // A new Customer is used when the code was not found; otherwise the tracked row is
            // loaded, so the assignments below become updates that SaveChanges persists.
            Customer customer = new Customer();
            if (!MathExtensions.IsNullOrZero(customerId))
                customer = dbContext.Customers.Where(x => x.Id == customerId).First();

            customer.Code = receivedCustomer.Code;
            customer.ExternalCode = receivedCustomer.ExternalCode;
            customer.Name1 = receivedCustomer.Name1;
            customer.Name2 = receivedCustomer.Name2;
            customer.Name3 = receivedCustomer.Name3;
            customer.Cap = receivedCustomer.Cap;
            customer.Address = receivedCustomer.Address;
            customer.Distance = receivedCustomer.Distance;
            // City and currency are resolved to ids through their own parsers on the same context,
            // not linked as objects.
            customer.CityId = CitySolmelioIOParser.GetId(receivedCustomer.City, dbContext);
            customer.CurrencyId = CurrencySolmelioIOParser.GetId(receivedCustomer.Currency, dbContext);
            customer.VatNumber = receivedCustomer.VatNumber;
            customer.FiscalCode = receivedCustomer.FiscalCode;
            customer.PhoneNumber = receivedCustomer.PhoneNumber;
            customer.FaxNumber = receivedCustomer.FaxNumber;
            customer.Email = receivedCustomer.Email;
            customer.CustomerTypeId = ComboBoxItemSolmelioIOParser.GetId(receivedCustomer.CustomerTypeIdComboBoxItem,
                dbContext);
            customer.OrderConfirmationRuleId =
                ComboBoxItemSolmelioIOParser.GetId(receivedCustomer.OrderConfirmationRuleIdComboBoxItem, dbContext);
            customer.IsExonerated = receivedCustomer.IsExonerated;
            customer.ShouldIgnoreOnStatistics = receivedCustomer.ShouldIgnoreOnStatistics;
            customer.PriceInDocuments = receivedCustomer.PriceInDocuments;
            customer.HasEnvironmentCost = receivedCustomer.HasEnvironmentCost;
            customer.ShouldPrintConaiDetail = receivedCustomer.ShouldPrintConaiDetail;
            customer.ShouldPrintQualityOnQuotes = receivedCustomer.ShouldPrintQualityOnQuotes;
            customer.MustShipSameProduct = receivedCustomer.MustShipSameProduct;
            customer.MaxOutboundAmount = receivedCustomer.MaxOutboundAmount;
            customer.IsExonerated = receivedCustomer.IsExonerated;
            customer.PriceInDocuments = receivedCustomer.PriceInDocuments;
            customer.HasEnvironmentCost = receivedCustomer.HasEnvironmentCost;
            customer.ShouldPrintConaiDetail = receivedCustomer.ShouldPrintConaiDetail;
            customer.ShouldPrintQualityOnQuotes = receivedCustomer.ShouldPrintQualityOnQuotes;
            customer.MustShipSameProduct = receivedCustomer.MustShipSameProduct;

            // Null discounts are stored as 0, as in Decode and Encode.
            customer.Discount1 = receivedCustomer.Discount1 ?? 0;
            customer.Discount2 = receivedCustomer.Discount2 ?? 0;
            
            // TryGetId can return null, so the default sheets measure unit may stay unset.
            customer.DefaultSheetsOrderMeasureUnitId = MeasureUnitSolmelioIOParser.TryGetId(receivedCustomer.DefaultSheetsOrderMeasureUnit, dbContext);
            
            // Block priority: a block sent with the customer wins; otherwise an existing non-zero
            // BlockId is kept; only when both are missing is the not-blocked default looked up.
            var blockId = ComboBoxItemSolmelioIOParser.TryGetId(receivedCustomer.BlockIdComboBoxItem, dbContext);
            if (blockId != null)
            {
                customer.BlockId = blockId;
            }
            else if (customer.BlockId.IsNullOrZero())
            {
                // Looks first for the CustomerBlocks item with the not-blocked resource key, then
                // for one matched by name; the second query uses First, which throws
                // InvalidOperationException if neither item exists.
                customer.BlockId =
                    dbContext.ComboBoxItems.Where(x =>
                            x.NameResourceKey == "ComboBoxes.CustomerBlocks.Items.NotBlocked" &&
                            x.ComboBox.Description == "CustomerBlocks")
                        .Select(x => (int?)x.Id).FirstOrDefault() ?? dbContext.ComboBoxItems.Where(x =>
                        x.Name == "Cliente Non Bloccato" &&
                        x.ComboBox.Description == "CustomerBlocks").First().Id;
            }

            // A received template id wins; otherwise the item with this name in the
            // DefaultOrderTemplates combo box is used, and First throws if it is missing.
            customer.DefaultOrderTemplateId = receivedCustomer.DefaultOrderTemplateId ??
                                              dbContext.ComboBoxItems.Where(x =>
                                                  x.Name == "Produzione e Spedizione" &&
                                                  x.ComboBox.Description == "DefaultOrderTemplates").First().Id;

            // Falls back to an id stored in app settings under the given key instead of a database
            // lookup.
            customer.OrderAdmissionId = receivedCustomer.OrderAdmissionId ?? AppSettings.GetValue<int>(
                "Advanced.ComboBoxItemsIds.OrderAdmissionRules:NoRules");

            // Falls back to the non-deleted Vat marked IsDefault, and to 0 when no such Vat
            // exists.
            customer.VatId = receivedCustomer.VatId ??
                             dbContext.Vats.Where(x => x.IsDefault && !x.IsDeleted).FirstOrDefault()?.Id ?? 0;

            #region - Set Tray specific default values -

            // Links the customer for invoicing to the non-deleted customer whose PrivateCode
            // equals the tray supplier code; when none is found the current InvoiceCustomerId is
            // left as it was.
            var code = TrayAssemblyHelper.SupplierCode;
            var invoiceCustomer =
                dbContext.Customers.Where(x => x.PrivateCode == code && !x.IsDeleted)
                    .FirstOrDefault();

            if (invoiceCustomer != null)
            {
                customer.InvoiceCustomerId = invoiceCustomer.Id;
            }

            // Each of the four blocks below follows one pattern: a non-blank setting selects the
            // non-deleted row with that code, keeping the current id when no row matches; a blank
            // setting resolves the id from the received value instead.
            var setting = AppSettings.GetValue<string>("TrayAssembly.DefaultPaymentMethodCode");

            if (!string.IsNullOrWhiteSpace(setting))
            {
                // For an existing customer the current id is the stored one, so an unknown code
                // leaves it unchanged.
                customer.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Code == setting)
                                               .FirstOrDefault()?.Id ?? customer.PaymentMethodId;
            }
            else
            {
                customer.PaymentMethodId = PaymentMethodSolmelioIOParser.GetId(receivedCustomer.PaymentMethod, dbContext);
            }

            // The same setting variable is reused for each lookup, so each block reads only the
            // value assigned just above it.
            setting = AppSettings.GetValue<string>("TrayAssembly.DefaultDeadlineCode");

            if (!string.IsNullOrWhiteSpace(setting))
            {
                customer.DeadlineId = dbContext.Deadlines.Where(x => !x.IsDeleted && x.Code == setting)
                                          .FirstOrDefault()?.Id ?? customer.DeadlineId;
            }
            else
            {
                customer.DeadlineId = DeadlineSolmelioIOParser.GetId(receivedCustomer.Deadline, dbContext);
            }

            setting = AppSettings.GetValue<string>("TrayAssembly.DefaultTransportTypeCode");

            if (!string.IsNullOrWhiteSpace(setting))
            {
                customer.TransportTypeId = dbContext.TransportTypes.Where(x => !x.IsDeleted && x.Code == setting)
                                               .FirstOrDefault()?.Id ?? customer.TransportTypeId;
            }
            else
            {
                customer.TransportTypeId = TransportTypeSolmelioIOParser.GetId(receivedCustomer.TransportType, dbContext);
            }

            setting = AppSettings.GetValue<string>("TrayAssembly.DefaultCarriageTypeCode");

            if (!string.IsNullOrWhiteSpace(setting))
            {
                customer.CarriageTypeId = dbContext.CarriageTypes.Where(x => !x.IsDeleted && x.Code == setting)
                                              .FirstOrDefault()?.Id ?? customer.CarriageTypeId;
            }
            else
            {
                customer.CarriageTypeId = CarriageTypeSolmelioIOParser.GetId(receivedCustomer.CarriageType, dbContext);
            }

            #endregion

            // Destinations are matched by code within this customer's active links; matched
            // destinations are updated in place through tracking, and unmatched ones are added as
            // new links.
            foreach (CustomerDestination receivedCustomerDestination in receivedCustomer.CustomerDestinations)
            {
                Destination destination = new Destination();
                // A new customer has no stored destinations, so the lookup is skipped; customerId
                // is the id found at the start of the method.
                if (!customer.IsNew)
                {
                    destination = dbContext.Destinations
                        .Where(x => x.Code == receivedCustomerDestination.Destination.Code &&
                                    x.CustomerDestinations.Any(y => y.IsDeleted == false && y.CustomerId == customerId) &&
                                    !x.IsDeleted)
                        .FirstOrDefault();
                }

                // se è nuovo allora crea una nuova destination
                if (destination == null)
                    destination = new Destination();

                // These assignments reach the database only when destination is a tracked row
                // loaded above; for a brand-new instance they do not.
                destination.Code = receivedCustomerDestination.Destination.Code;
                destination.ExternalCode = receivedCustomerDestination.Destination.ExternalCode;
                destination.Address = receivedCustomerDestination.Destination.Address;
                destination.CityId = CitySolmelioIOParser.GetId(receivedCustomerDestination.Destination.City, dbContext);
                destination.Cap = receivedCustomerDestination.Destination.Cap;
                destination.Distance = receivedCustomerDestination.Destination.Distance;
                destination.Name1 = receivedCustomerDestination.Destination.Name1;
                destination.Name2 = receivedCustomerDestination.Destination.Name2;
                destination.Name3 = receivedCustomerDestination.Destination.Name3;
                // For a new destination a separate Destination with the same received values is
                // built and attached through a new CustomerDestination, and that is what gets
                // saved.
                if (destination.IsNew)
                {
                    customer.CustomerDestinations.Add(new CustomerDestination()
                    {
                        Destination = new Destination
                        {
                            Code = receivedCustomerDestination.Destination.Code,
                            ExternalCode = receivedCustomerDestination.Destination.ExternalCode,
                            Address = receivedCustomerDestination.Destination.Address,
                            CityId = CitySolmelioIOParser.GetId(receivedCustomerDestination.Destination.City, dbContext),
                            Cap = receivedCustomerDestination.Destination.Cap,
                            Distance = receivedCustomerDestination.Destination.Distance,
                            Name1 = receivedCustomerDestination.Destination.Name1,
                            Name2 = receivedCustomerDestination.Destination.Name2,
                            Name3 = receivedCustomerDestination.Destination.Name3
                        }
                    });
                }
            }

            // Distances are copied only when the customer is new; updating an existing customer
            // leaves its stored distances as they are.
            if (customer.IsNew)
            {
                foreach (var distance in receivedCustomer.Distances)
                {
                    // Supplier and destination are resolved to ids; the destination is searched in
                    // the context of the customer being built, and TryGetId may leave
                    // DestinationId null.
                    customer.Distances.Add(new Distance()
                    {
                        SupplierId = SupplierSolmelioIOParser.GetId(distance.Supplier, dbContext),
                        DestinationId = DestinationSolmelioIOParser.TryGetId(customer,
                            distance.Destination, dbContext),
                        DistanceKm = distance.DistanceKm
                    });
                }
            }

            // Only a new customer needs adding; an existing one is already tracked by the context.
            if (customer.IsNew)
            {
                dbContext.Customers.Add(customer);
            }

            // One SaveChanges writes the customer, its new destinations, distances and every
            // in-place update together.
            dbContext.SaveChanges();

            // The id is read after saving, so for a new customer it is the key set during
            // SaveChanges.
            return customer.Id;
        }

        /// <summary>
        /// Returns null for a null customer or a zero id, otherwise the id. It calls GetId with
        /// onlyGetId left true, so a known code returns its id unchanged, while an unknown code
        /// still creates and saves a new customer.
        /// </summary>
        public static int? TryGetId(Customer receivedCustomer, ErpDatabaseContainer dbContext)
        {
            if (receivedCustomer == null)
                return null;

            int id = GetId(receivedCustomer, dbContext);
            if (MathExtensions.IsNullOrZero(id))
                return null;

            return id;
        }
    }
}
