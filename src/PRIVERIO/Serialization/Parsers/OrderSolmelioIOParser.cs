/*
 * Converts orders between the domain entity Order and the exchange model OrderObjectModel, and
 * writes received orders into the ERP database. Decode and Encode map the header fields themselves
 * and hand customers, combo items and rows to the sibling row parsers. EncodeForAssembly reshapes
 * an encoded order into a price-free copy with a single routing per production row. Store finds or
 * creates the order by document number inside one database context and merges production rows and
 * then sales rows through two private helpers. It ends with a single SaveChanges, so nothing is
 * written unless every step before it completes.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    /// <summary>
    /// Stateless set of static mappers. Every member takes what it needs as arguments, and Store
    /// opens and disposes its own database context on each call.
    /// </summary>
    public class OrderSolmelioIOParser : BaseSolmelioIOParser
    {
        #region DECODING

        /// <summary>
        /// Builds a detached Order from the exchange model. When populateRows is false only the
        /// header, customers and type are mapped, which suits callers that need the order identity
        /// without its rows.
        /// </summary>
        public static Order Decode(OrderObjectModel OrderObjectModel, bool populateRows = true)
        {
            // A null model maps to a null order, so callers can pass optional nested models
            // straight through.
            if (OrderObjectModel == null)
            {
                return null;
            }

            var order = new Order()
            {
                IsLocked = OrderObjectModel.isLocked,
                Customer = CustomerSolmelioIOParser.Decode(OrderObjectModel.customer),
                InvoiceCustomer = CustomerSolmelioIOParser.Decode(OrderObjectModel.invoiceCustomer),
                DocumentNumber = OrderObjectModel.documentNumber,
                Date = OrderObjectModel.date,
                CustomerReference = OrderObjectModel.customerReference,
                CustomerReferenceRow = OrderObjectModel.customerReferenceRow,
                CustomerReferenceDate = OrderObjectModel.customerReferenceDate,
                TypeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(OrderObjectModel.type),
            };

            // Rows are copied in the order the model lists them. No deleted-row filtering or
            // sorting happens here, unlike in Encode.
            if (populateRows)
            {
                foreach (var productionOrderRow in OrderObjectModel.productionOrderRows)
                {
                    order.ProductionOrderRows.Add(ProductionOrderRowSolmelioIOParser.Decode(productionOrderRow));
                }
                foreach (var salesOrderRow in OrderObjectModel.salesOrderRows)
                {
                    order.SalesOrderRows.Add(SalesOrderRowSolmelioIOParser.Decode(salesOrderRow, true));
                }
            }
            return order;
        }

        #endregion DECODING

        #region ENCODING

        /// <summary>
        /// Mirror of Decode that produces the exchange model from a domain Order. Header fields and
        /// customers are mapped one to one, and row encoding can be skipped with populateRows.
        /// </summary>
        public static OrderObjectModel Encode(Order entity, bool populateRows = true)
        {
            if (entity == null)
            {
                return null;
            }

            var OrderObjectModel = new OrderObjectModel()
            {
                isLocked = entity.IsLocked,
                customer = CustomerSolmelioIOParser.Encode(entity.Customer),
                invoiceCustomer = CustomerSolmelioIOParser.Encode(entity.InvoiceCustomer),
                documentNumber = entity.DocumentNumber,
                date = entity.Date,
                customerReference = entity.CustomerReference,
                customerReferenceRow = entity.CustomerReferenceRow,
                customerReferenceDate = entity.CustomerReferenceDate,
                type = ComboBoxItemSolmelioIOParser.Encode(entity.TypeIdComboBoxItem)
            };

            // Only non-deleted rows are sent. Production rows are ordered by JobNumber and then
            // RowNumber, so job 2 row 1 comes after job 1 row 5, and sales rows are ordered by
            // RowNumber alone.
            if (populateRows)
            {
                foreach (var productionOrderRow in entity.ProductionOrderRows.Where(x => !x.IsDeleted).OrderBy(x => x.JobNumber).ThenBy(x => x.RowNumber))
                {
                    OrderObjectModel.productionOrderRows.Add(ProductionOrderRowSolmelioIOParser.Encode(productionOrderRow));
                }
                foreach (var salesOrderRow in entity.SalesOrderRows.Where(x => !x.IsDeleted).OrderBy(x => x.RowNumber))
                {
                    OrderObjectModel.salesOrderRows.Add(SalesOrderRowSolmelioIOParser.Encode(salesOrderRow, true));
                }
            }
            return OrderObjectModel;
        }

        /// <summary>
        /// Produces the variant of Encode used for assembly. All rows are encoded normally and then
        /// edited in place on the returned model, so the Order entity itself is not changed.
        /// </summary>
        public static OrderObjectModel EncodeForAssembly(Order entity)
        {
            var result = Encode(entity);

            // Price and all four discount fields are set to zero on every sales row, so the
            // assembly copy carries quantities but no commercial values.
            foreach (var orderRow in result.salesOrderRows)
            {
                orderRow.price = decimal.Zero;
                orderRow.discount1 = decimal.Zero;
                orderRow.discount2 = decimal.Zero;
                orderRow.rowDiscount1 = decimal.Zero;
                orderRow.rowDiscount2 = decimal.Zero;
            }
            // Each production row keeps exactly one routing. That routing is the last one, with a
            // fixed machine code and description, and its sequence and in/out counts are set to 1.
            foreach (var orderRow in result.productionOrderRows)
            {
                // The reference to the last routing is taken before Clear. Last throws
                // InvalidOperationException if a row has no routings.
                var routing = orderRow.routings.Last();
                routing.machine.code = "DYNACDM";
                routing.machine.description = "DYNACDM";
                routing.sequence = 1;
                routing.numberIn = 1;
                routing.numberOut = 1;
                // The list is cleared and the edited last routing is added back, so a row that had
                // routings A, B and C ends with only the edited C.
                orderRow.routings.Clear();
                orderRow.routings.Add(routing);
            }

            return result;
        }

        #endregion ENCODING

        #region STORING ON DATABASE

        /// <summary>
        /// Convenience overload that decodes the model with all rows before storing it. A null
        /// model decodes to null, and the other overload then returns null.
        /// </summary>
        public static Order Store(OrderObjectModel orderObjectModel, Customer invoiceCustomer = null)
        {
            return Store(Decode(orderObjectModel), invoiceCustomer);
        }

        /// <summary>
        /// Upserts an order matched by document number and returns the tracked entity after saving.
        /// The invoiceCustomer argument, not the received order's own InvoiceCustomer, decides the
        /// invoice customer and the commercial terms of the sales rows.
        /// </summary>
        public static Order Store(Order receivedOrder, Customer invoiceCustomer = null)
        {
            if (receivedOrder == null)
            {
                return null;
            }

            // One context covers all lookups and the final save, so new entities and looked-up ids
            // share a single unit of work.
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Lazy loading lets the row collections of a found order be loaded when the two
                // row helpers read them for matching.
                dbContext.Configuration.LazyLoadingEnabled = true;
                // Only non-deleted orders count. A soft-deleted order with the same number is
                // ignored, and a new order is created beside it.
                Order storedOrder = dbContext.Orders
                                      .Where(x => x.DocumentNumber == receivedOrder.DocumentNumber
                                              && !x.IsDeleted)
                                      .FirstOrDefault();
                // Date, lock flag, type and customer are set only when the order is created.
                // Sending the same document number again does not change them on an existing
                // order.
                if (storedOrder == null)
                {
                    storedOrder = new Order();
                    storedOrder.DocumentNumber = receivedOrder.DocumentNumber;
                    storedOrder.Date = receivedOrder.Date;
                    storedOrder.IsLocked = receivedOrder.IsLocked;
                    // The type is resolved by the item name together with the description of its
                    // owning combo box. This keeps items with the same name in different combo
                    // boxes apart, and the default id is used when nothing matches.
                    storedOrder.TypeId = dbContext.ComboBoxItems
                                         .Where(x => x.Name == receivedOrder.TypeIdComboBoxItem.Name
                                                 && !x.IsDeleted
                                                 && x.ComboBox.Description == receivedOrder.TypeIdComboBoxItem.ComboBox.Description)
                                         .Select(x => x.Id)
                                         .FirstOrDefault();
                    storedOrder.CustomerId = CustomerSolmelioIOParser.GetId(receivedOrder.Customer, dbContext, true);
                }
                // Customer reference fields are overwritten on every store, whether the order is
                // new or existing.
                storedOrder.CustomerReference = receivedOrder.CustomerReference;
                storedOrder.CustomerReferenceDate = receivedOrder.CustomerReferenceDate;
                storedOrder.CustomerReferenceRow = receivedOrder.CustomerReferenceRow;
                // When no invoice customer is passed, an existing order keeps its stored invoice
                // customer and a new order gets none.
                if (invoiceCustomer != null)
                {
                    storedOrder.InvoiceCustomerId = CustomerSolmelioIOParser.GetId(invoiceCustomer, dbContext, true);
                }

                // Production rows are merged before sales rows. The sales-row helper reads
                // storedOrder.CustomerId for destination fallbacks, and that id is already set at
                // this point for new orders.
                _setProductionOrderRows(storedOrder, receivedOrder, dbContext);
                _setSalesOrderRows(storedOrder, receivedOrder, dbContext, invoiceCustomer);

                // An order created above is not tracked yet, so it is added here and its new rows
                // are inserted with it. A found order is already tracked and only needs
                // SaveChanges.
                if (dbContext.Entry(storedOrder).State == System.Data.Entity.EntityState.Detached)
                {
                    dbContext.Orders.Add(storedOrder);
                }

                dbContext.SaveChanges();
                return storedOrder;
            }
        }

        /// <summary>
        /// Merges received production rows into the stored order. A row is matched on RowNumber,
        /// JobNumber and JobRowNumber among non-deleted rows. Unmatched rows are created with
        /// product, quality, certification, declaration and routings, matched rows only get their
        /// scheduling and reference fields updated, and stored rows absent from the payload are
        /// left as they are.
        /// </summary>
        private static void _setProductionOrderRows(Order storedOrder, Order receivedOrder, ErpDatabaseContainer dbContext)
        {
            foreach (ProductionOrderRow receivedProductionOrderRow in receivedOrder.ProductionOrderRows)
            {
                ProductionOrderRow storedProductionOrderRow = storedOrder.ProductionOrderRows.Where(x => x.RowNumber == receivedProductionOrderRow.RowNumber && x.JobNumber == receivedProductionOrderRow.JobNumber && x.JobRowNumber == receivedProductionOrderRow.JobRowNumber && !x.IsDeleted).FirstOrDefault();
                // Product, quality, sheet sizes and routings are fixed at creation. Sending a
                // changed product for an existing row key has no effect on that row.
                if (storedProductionOrderRow == null)
                {
                    storedProductionOrderRow = new ProductionOrderRow()
                    {
                        RowNumber = receivedProductionOrderRow.RowNumber,
                        JobNumber = receivedProductionOrderRow.JobNumber,
                        JobRowNumber = receivedProductionOrderRow.JobRowNumber,
                        ProductId = ProductSolmelioIOParser.GetId(receivedProductionOrderRow.Product, dbContext),
                        QualityId = QualitySolmelioIOParser.GetId(receivedProductionOrderRow.Quality, dbContext),
                        SheetLength = receivedProductionOrderRow.SheetLength,
                        CertificationId = CertificationSolmelioIOParser.TryGetId(receivedProductionOrderRow.Certification, dbContext),
                        SheetWidth = receivedProductionOrderRow.SheetWidth,
                        ShouldSync = receivedProductionOrderRow.ShouldSync,
                        OriginalQuantity = receivedProductionOrderRow.OriginalQuantity,
                        DeclarationId = DeclarationSolmelioIOParser.TryGetId(receivedProductionOrderRow.Declaration, dbContext),
                        ProductionOrderRowRoutingsModeId = dbContext.ComboBoxItems
                                                            .Where(x => x.Name == receivedProductionOrderRow.ProductionOrderRowRoutingsModeIdComboBoxItem.Name
                                                                     && !x.IsDeleted
                                                                     && x.ComboBox.Description == receivedProductionOrderRow.ProductionOrderRowRoutingsModeIdComboBoxItem.ComboBox.Description)
                                                            .Select(x => x.Id)
                                                            .FirstOrDefault(),
                    };

                    /// Applichiamo le impostazioni di DEFAULT qualora vi sia l'esigenza di non usare la logica di "Match" delle variabili che ci arrivano nel Json dal PRIVERIO
                    var defaultProductGroupIN = AppSettings.GetValue<string>("TrayAssembly.DefaultBomRoutingMachineProductGroupIN_Code");
                    var defaultProductGroupOUT = AppSettings.GetValue<string>("TrayAssembly.DefaultBomRoutingMachineProductGroupOUT_Code");
                    
                    // Zero means no default machine is configured or the configured code matches
                    // no active machine, and the routing loop then uses the machine from the
                    // payload.
                    var defaultMachineId = 0;
                    var defaultMachineCode = AppSettings.GetValue<string>("TrayAssembly.DefaultMachineCode");
                    if (!string.IsNullOrWhiteSpace(defaultMachineCode))
                    {
                        defaultMachineId = dbContext.Machines.Where(x => !x.IsDeleted && x.Code == defaultMachineCode).Select(x => x.Id).FirstOrDefault();
                    }

                    // Every received routing becomes a new routing on the new row. Each one keeps
                    // its own sequence and in/out counts and has its machine and groups resolved
                    // against the database.
                    foreach (ProductionOrderRowRouting receivedProductionOrderRowRouting in receivedProductionOrderRow.ProductionOrderRowRoutings)
                    {
                        var routingAdd = new ProductionOrderRowRouting()
                        {
                            MachineId = (!MathExtensions.IsNullOrZero(defaultMachineId)) ? defaultMachineId : MachineSolmelioIOParser.GetId(receivedProductionOrderRowRouting.Machine, dbContext),
                            NumberIn = receivedProductionOrderRowRouting.NumberIn,
                            NumberOut = receivedProductionOrderRowRouting.NumberOut,
                            Sequence = receivedProductionOrderRowRouting.Sequence,
                            ProductGroupIdIn = ProductGroupSolmelioIOParser.GetId(receivedProductionOrderRowRouting.ProductGroupIn, dbContext),
                            ProductGroupIdOut = ProductGroupSolmelioIOParser.GetId(receivedProductionOrderRowRouting.ProductGroupOut, dbContext)
                        };

                        // Either setting being present triggers both lookups. A code that finds no
                        // active product group yields id 0, and the group already resolved from
                        // the payload then stays in place for that side.
                        if (!string.IsNullOrWhiteSpace(defaultProductGroupOUT) || !string.IsNullOrWhiteSpace(defaultProductGroupIN))
                        {
                            var productGroupIdIN = dbContext.ProductGroups.Where(x => !x.IsDeleted && x.Code == defaultProductGroupIN).Select(x => x.Id).FirstOrDefault();
                            if (!MathExtensions.IsNullOrZero(productGroupIdIN))
                            {
                                routingAdd.ProductGroupIdIn = productGroupIdIN;
                            }

                            var productGroupIdOUT = dbContext.ProductGroups.Where(x => !x.IsDeleted && x.Code == defaultProductGroupOUT).Select(x => x.Id).FirstOrDefault();
                            if (!MathExtensions.IsNullOrZero(productGroupIdOUT))
                            {
                                routingAdd.ProductGroupIdOut = productGroupIdOUT;
                            }
                        }
                        
                        // Routings are attached only to newly created rows. Routings of an
                        // existing row are never replaced or extended here.
                        storedProductionOrderRow.ProductionOrderRowRoutings.Add(routingAdd);
                    }
                    storedOrder.ProductionOrderRows.Add(storedProductionOrderRow);
                }
                // These fields are refreshed on every store for both new and matched rows, so
                // quantity and production date follow the latest payload.
                storedProductionOrderRow.Quantity = receivedProductionOrderRow.Quantity;
                storedProductionOrderRow.ProductionDate = receivedProductionOrderRow.ProductionDate;
                storedProductionOrderRow.CustomerReference = receivedProductionOrderRow.CustomerReference;
                storedProductionOrderRow.CustomerReferenceDate = receivedProductionOrderRow.CustomerReferenceDate;
                storedProductionOrderRow.CustomerReferenceRow = receivedProductionOrderRow.CustomerReferenceRow;
                storedProductionOrderRow.ThirdPartyCustomerAddress = receivedProductionOrderRow.ThirdPartyCustomerAddress;
                storedProductionOrderRow.ThirdPartyCustomerLocation = receivedProductionOrderRow.ThirdPartyCustomerLocation;
                storedProductionOrderRow.ThirdPartyCustomerName = receivedProductionOrderRow.ThirdPartyCustomerName;
            }
        }

        /// <summary>
        /// Merges received sales rows into the stored order, matching on RowNumber among
        /// non-deleted rows. New rows receive product, original quantity and date, and their
        /// deliveries. Every row, new or matched, then has its prices, discounts, references and
        /// commercial terms overwritten from the payload or from invoiceCustomer.
        /// </summary>
        private static void _setSalesOrderRows(Order storedOrder, Order receivedOrder, ErpDatabaseContainer dbContext, Customer invoiceCustomer = null)
        {
            foreach (SalesOrderRow receivedSalesOrderRow in receivedOrder.SalesOrderRows)
            {
                SalesOrderRow storedSalesOrderRow = storedOrder.SalesOrderRows.Where(x => x.RowNumber == receivedSalesOrderRow.RowNumber && !x.IsDeleted).FirstOrDefault();
                if (storedSalesOrderRow == null)
                {
                    storedSalesOrderRow = new SalesOrderRow()
                    {
                        RowNumber = receivedSalesOrderRow.RowNumber,
                        ProductId = ProductSolmelioIOParser.GetId(receivedSalesOrderRow.Product, dbContext),
                        OriginalQuantity = receivedSalesOrderRow.OriginalQuantity,
                        OriginalDate = receivedSalesOrderRow.ShippingDate
                    };

                    // FirstOrDefault yields 0 when the code is missing or unmatched. The next line
                    // turns that 0 into null, so HasValue later means a configured delivery mode
                    // was actually found.
                    var defaultDeliveryMode = AppSettings.GetValue<string>("TrayAssembly.DefaultDeliveryModeCode");
                    int? defaultDeliveryModeId = dbContext.DeliveryModes.Where(x => !x.IsDeleted && x.Code== defaultDeliveryMode).Select(x => x.Id).FirstOrDefault();
                    if (defaultDeliveryModeId.IsNullOrZero()) { defaultDeliveryModeId = null; }

                    // Each received delivery becomes a new delivery on the new row. Its
                    // destination is resolved against the received order's customer, and the
                    // configured delivery mode, when found, takes precedence over the payload's
                    // mode.
                    foreach (Delivery receivedDelivery in receivedSalesOrderRow.Deliveries)
                    {
                        Delivery deliveryToRegister = storedSalesOrderRow.Deliveries.FirstOrDefault();
                        Delivery newDelivery = new Delivery()
                        {
                            CustomerReference = receivedDelivery.CustomerReference,
                            CustomerReferenceRow = receivedDelivery.CustomerReferenceRow,
                            CustomerReferenceDate = receivedDelivery.CustomerReferenceDate,
                            Price = receivedDelivery.Price,
                            ShippingQuantity = receivedDelivery.ShippingQuantity,
                            ShippingDate = receivedDelivery.ShippingDate,
                            OriginalDate = receivedDelivery.ShippingDate,
                            DestinationId = DestinationSolmelioIOParser.GetId(receivedOrder.Customer, receivedDelivery.Destination, dbContext),
                            DeliveryModeId = (defaultDeliveryModeId.HasValue) ? defaultDeliveryModeId.GetValueOrDefault() : DeliveryModeSolmelioIOParser.GetId(receivedDelivery.DeliveryMode, dbContext),
                        };
                        deliveryToRegister = newDelivery;
                        storedSalesOrderRow.Deliveries.Add(deliveryToRegister);
                    }

                    // A sales row sent without deliveries still gets one delivery. It covers the
                    // whole row quantity on the row's shipping date, using the row's customer
                    // references.
                    if (!receivedSalesOrderRow.Deliveries.Any())
                    {
                        // The destination comes from the customer's default destination, then any
                        // active destination of that customer, and null when the customer has
                        // none.
                        int? defaultDestinationId = dbContext.CustomersDestinations.Where(x => x.CustomerId == storedOrder.CustomerId && x.IsDefault && !x.IsDeleted).Select(x => x.DestinationId).FirstOrDefault();
                        if (defaultDestinationId.IsNullOrZero())
                        {
                            defaultDestinationId = dbContext.CustomersDestinations.Where(x => x.CustomerId == storedOrder.CustomerId && !x.IsDeleted).Select(x => x.DestinationId).FirstOrDefault();
                        }
                        if (defaultDestinationId == 0) { defaultDestinationId = null; }

                        // The fallback mode is the default delivery mode, then any active mode. It
                        // is used only when no configured default mode was found.
                        int? fallbackDeliveryModeId = dbContext.DeliveryModes.Where(x => x.IsDefault && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
                        if (fallbackDeliveryModeId.IsNullOrZero())
                        {
                            fallbackDeliveryModeId = dbContext.DeliveryModes.Where(x => !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
                        }

                        Delivery deliveryToRegister = new Delivery()
                        {
                            CustomerReference = receivedSalesOrderRow.CustomerReference,
                            CustomerReferenceRow = receivedSalesOrderRow.CustomerReferenceRow,
                            CustomerReferenceDate = receivedSalesOrderRow.CustomerReferenceDate,
                            ShippingQuantity = decimal.ToInt32(receivedSalesOrderRow.Quantity),
                            ShippingDate = receivedSalesOrderRow.ShippingDate,
                            OriginalDate = receivedSalesOrderRow.ShippingDate,
                            DestinationId = (defaultDestinationId == 0) ? null : defaultDestinationId,
                            DeliveryModeId = (defaultDeliveryModeId.HasValue) ? defaultDeliveryModeId.GetValueOrDefault() : fallbackDeliveryModeId.Value,
                        };
                        storedSalesOrderRow.Deliveries.Add(deliveryToRegister);
                    }
                    // New rows join the stored order's collection and are inserted on SaveChanges
                    // with their deliveries.
                    storedOrder.SalesOrderRows.Add(storedSalesOrderRow);
                }
                // Deliveries are not touched for matched rows. Only the row's own fields below are
                // refreshed on a repeated store.
                storedSalesOrderRow.Quantity = receivedSalesOrderRow.Quantity;
                storedSalesOrderRow.Price = receivedSalesOrderRow.Price;
                storedSalesOrderRow.ExchangedPrice = receivedSalesOrderRow.ExchangedPrice;
                storedSalesOrderRow.ExchangeRateValue = receivedSalesOrderRow.ExchangeRateValue;
                storedSalesOrderRow.CustomerReference = receivedSalesOrderRow.CustomerReference;
                storedSalesOrderRow.CustomerReferenceDate = receivedSalesOrderRow.CustomerReferenceDate;
                storedSalesOrderRow.CustomerReferenceRow = receivedSalesOrderRow.CustomerReferenceRow;
                // Certification and declaration use TryGetId, unlike the GetId lookups for measure
                // unit and commercial terms below.
                storedSalesOrderRow.CertificationId = CertificationSolmelioIOParser.TryGetId(receivedSalesOrderRow.Certification, dbContext);
                storedSalesOrderRow.DeclarationId = DeclarationSolmelioIOParser.TryGetId(receivedSalesOrderRow.Declaration, dbContext);
                storedSalesOrderRow.Discount1 = receivedSalesOrderRow.Discount1;
                storedSalesOrderRow.Discount2 = receivedSalesOrderRow.Discount2;
                storedSalesOrderRow.RowDiscount1 = receivedSalesOrderRow.RowDiscount1;
                storedSalesOrderRow.RowDiscount2 = receivedSalesOrderRow.RowDiscount2;
                storedSalesOrderRow.Cig = receivedSalesOrderRow.Cig;
                storedSalesOrderRow.Cup = receivedSalesOrderRow.Cup;
                storedSalesOrderRow.ShippingDate = receivedSalesOrderRow.ShippingDate;
                storedSalesOrderRow.MeasureUnitId = MeasureUnitSolmelioIOParser.GetId(receivedSalesOrderRow.MeasureUnit, dbContext);
                storedSalesOrderRow.AdvanceInvoiceTypeId = ComboBoxItemSolmelioIOParser.TryGetId(receivedSalesOrderRow.AdvanceInvoiceTypeIdComboBoxItem, dbContext);

                // With an invoice customer, currency, carriage, transport, deadline and payment
                // method are copied from that customer and the price is marked variable. Otherwise
                // each is resolved from the row's payload, and IsVariablePrice keeps its current
                // value.
                if (invoiceCustomer != null)
                {
                    storedSalesOrderRow.CurrencyId = invoiceCustomer.CurrencyId;
                    storedSalesOrderRow.CarriageTypeId = invoiceCustomer.CarriageTypeId;
                    storedSalesOrderRow.TransportTypeId = invoiceCustomer.TransportTypeId;
                    storedSalesOrderRow.DeadlineId = invoiceCustomer.DeadlineId;
                    storedSalesOrderRow.PaymentMethodId = invoiceCustomer.PaymentMethodId;
                    storedSalesOrderRow.IsVariablePrice = true;
                } else
                {
                    storedSalesOrderRow.CurrencyId = CurrencySolmelioIOParser.GetId(receivedSalesOrderRow.Currency, dbContext);
                    storedSalesOrderRow.CarriageTypeId = CarriageTypeSolmelioIOParser.GetId(receivedSalesOrderRow.CarriageType, dbContext);
                    storedSalesOrderRow.TransportTypeId = TransportTypeSolmelioIOParser.GetId(receivedSalesOrderRow.TransportType, dbContext);
                    storedSalesOrderRow.DeadlineId = DeadlineSolmelioIOParser.GetId(receivedSalesOrderRow.Deadline, dbContext);
                    storedSalesOrderRow.PaymentMethodId = PaymentMethodSolmelioIOParser.GetId(receivedSalesOrderRow.PaymentMethod, dbContext);
                }
            }
        }

        #endregion STORING ON DATABASE
    }
}
