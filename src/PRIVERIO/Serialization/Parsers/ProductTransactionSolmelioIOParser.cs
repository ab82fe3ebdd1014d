/*
 * Converts product transactions, a header plus rows, between the domain entity and the serialized
 * object model, and writes received transactions into the ERP database. Decode and Encode copy the
 * data field by field and pass each nested object to its own SolmelioIO parser. Encode leaves out
 * deleted rows and rows whose material is of the descriptive product type, and EncodeForAssembly
 * adds tray-assembly markers to what Encode returns. Store finds an existing transaction or
 * creates one, resolves foreign keys through the other parsers against a single database context,
 * merges rows in _setProductTransactionRows and saves once. TrayAssemblyHelper's static state
 * decides the assembly code on export, and on import it decides the product and descriptions of
 * stored rows.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.ComboBoxItems;
using ERP.Domain.Components;
using ERP.Domain.Utilities.String;
using System.Data.Entity;
using System.Linq;
using ERP.Domain.Helpers;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    /// <summary>
    /// Has only static members, so a caller needs no instance and none of these methods keeps state
    /// between calls.
    /// </summary>
    public class ProductTransactionSolmelioIOParser : BaseSolmelioIOParser
    {
        /// <summary>
        /// Returns null for a null model. Otherwise it builds a detached entity whose nested
        /// objects come from the other parsers' Decode methods, and this entity is what
        /// Store(ProductTransaction) later matches and merges.
        /// </summary>
        public static ProductTransaction Decode(ProductTransactionObjectModel ProductTransactionObjectModel)
        {
            if (ProductTransactionObjectModel == null)
                return null;

            var productTransaction = new ProductTransaction
                                         {
                                             TransactionType = TransactionTypeSolmelioIOParser.Decode(ProductTransactionObjectModel.transactionType),

                                             Supplier = SupplierSolmelioIOParser.Decode(ProductTransactionObjectModel.supplier),
                                             Customer = CustomerSolmelioIOParser.Decode(ProductTransactionObjectModel.customer),
                                         };

            // The destination parser returns a wrapper, and only its Destination is kept; the
            // null-conditional leaves Destination null when the decoded wrapper is null.
            productTransaction.Destination = DestinationSolmelioIOParser.Decode(ProductTransactionObjectModel.destination)?.Destination;
            productTransaction.Deposit = DepositSolmelioIOParser.Decode(ProductTransactionObjectModel.deposit);
            productTransaction.HolderDeposit = DepositSolmelioIOParser.Decode(ProductTransactionObjectModel.holderDeposit);
            productTransaction.Machine = MachineSolmelioIOParser.Decode(ProductTransactionObjectModel.machine);

            productTransaction.DocumentNumber = ProductTransactionObjectModel.documentNumber;
            productTransaction.DocumentDate = ProductTransactionObjectModel.documentDate;

            productTransaction.PaymentMethod = PaymentMethodSolmelioIOParser.Decode(ProductTransactionObjectModel.paymentMethod);
            productTransaction.Deadline = DeadlineSolmelioIOParser.Decode(ProductTransactionObjectModel.deadline);
            productTransaction.CarriageType = CarriageTypeSolmelioIOParser.Decode(ProductTransactionObjectModel.carriageType);
            productTransaction.TransportType = TransportTypeSolmelioIOParser.Decode(ProductTransactionObjectModel.transportType);

            productTransaction.Discount1 = ProductTransactionObjectModel.discount1;
            productTransaction.Discount2 = ProductTransactionObjectModel.discount2;

            productTransaction.InvoiceNumber = ProductTransactionObjectModel.invoiceNumber;
            productTransaction.InvoiceDate = ProductTransactionObjectModel.invoiceDate;
            // IssueDate keeps only the calendar day of issueDate, while IssueDateTime on the next
            // line keeps the full time, so 14:30 on a given day gives midnight of that day and
            // 14:30 of that day.
            productTransaction.IssueDate = ProductTransactionObjectModel.issueDate?.Date;
            productTransaction.IssueDateTime = ProductTransactionObjectModel.issueDate;
            productTransaction.Currency = CurrencySolmelioIOParser.Decode(ProductTransactionObjectModel.currency);
            productTransaction.ExchangeRateValue = ProductTransactionObjectModel.exchangeRateValue;
            productTransaction.StateIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(ProductTransactionObjectModel.state);
            productTransaction.Carrier = CarrierSolmelioIOParser.Decode(ProductTransactionObjectModel.carrier);
            // TransportDateTime is filled from documentDate, not from a transport field of the
            // model. Encode writes transportDateTime from DocumentDate in the same way, so the two
            // directions agree.
            productTransaction.TransportDateTime = ProductTransactionObjectModel.documentDate;
            productTransaction.PaymentDate = ProductTransactionObjectModel.paymentDate;
            productTransaction.InvoiceCustomer = CustomerSolmelioIOParser.Decode(ProductTransactionObjectModel.invoiceCustomer);

            productTransaction.SalesAgent = SalesAgentSolmelioIOParser.Decode(ProductTransactionObjectModel.salesAgent);
            productTransaction.SalesAgent2 = SalesAgentSolmelioIOParser.Decode(ProductTransactionObjectModel.salesAgent2);

            // Cuts a payment date to midnight, so a time sent with it is dropped. A null payment
            // date stays null.
            if(productTransaction.PaymentDate != null)
                productTransaction.PaymentDate = productTransaction.PaymentDate.Value.Date;

            // productTransactionRows is iterated with no null check, so the model must carry a
            // collection, which may be empty. Rows keep the order they have in the model.
            foreach (ProductTransactionRowObjectModel productTransactionRowObjectModel in ProductTransactionObjectModel.productTransactionRows)
                productTransaction.ProductTransactionRows.Add(ProductTransactionRowSolmelioIOParser.Decode(productTransactionRowObjectModel));

            return productTransaction;
        }

        /// <summary>
        /// Mirrors Decode in the opposite direction and returns null for a null entity. Header
        /// fields are copied as they are, apart from transportDateTime, which is written from
        /// DocumentDate.
        /// </summary>
        public static ProductTransactionObjectModel Encode(ProductTransaction entity)
        {
            if (entity == null)
                return null;

            ProductTransactionObjectModel result = new ProductTransactionObjectModel
                                                       {
                                                           transactionType = TransactionTypeSolmelioIOParser.Encode(entity.TransactionType),

                                                           supplier = SupplierSolmelioIOParser.Encode(entity.Supplier),
                                                           customer = CustomerSolmelioIOParser.Encode(entity.Customer),

                                                           destination = DestinationSolmelioIOParser.Encode(entity.Destination),
                                                           deposit = DepositSolmelioIOParser.Encode(entity.Deposit),
                                                           holderDeposit = DepositSolmelioIOParser.Encode(entity.HolderDeposit),
                                                           machine = MachineSolmelioIOParser.Encode(entity.Machine),

                                                           documentNumber = entity.DocumentNumber,
                                                           documentDate = entity.DocumentDate,

                                                           paymentMethod = PaymentMethodSolmelioIOParser.Encode(entity.PaymentMethod),
                                                           deadline = DeadlineSolmelioIOParser.Encode(entity.Deadline),
                                                           carriageType = CarriageTypeSolmelioIOParser.Encode(entity.CarriageType),
                                                           transportType = TransportTypeSolmelioIOParser.Encode(entity.TransportType),

                                                           discount1 = entity.Discount1,
                                                           discount2 = entity.Discount2,

                                                           invoiceNumber = entity.InvoiceNumber,
                                                           invoiceDate = entity.InvoiceDate,
                                                           issueDate = entity.IssueDate,
                                                           currency = CurrencySolmelioIOParser.Encode(entity.Currency),
                                                           exchangeRateValue = entity.ExchangeRateValue,
                                                           state = ComboBoxItemSolmelioIOParser.Encode(entity.StateIdComboBoxItem),
                                                           carrier = CarrierSolmelioIOParser.Encode(entity.Carrier),
                                                           transportDateTime = entity.DocumentDate,
                                                           paymentDate = entity.PaymentDate,
                                                           invoiceCustomer = CustomerSolmelioIOParser.Encode(entity.InvoiceCustomer),
                                                           salesAgent = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent),
                                                           salesAgent2 = SalesAgentSolmelioIOParser.Encode(entity.SalesAgent2)
                                                       };

            // Rows whose product material has this product type id are left out of the exported
            // model.
            int descriptiveProductTypeId = ProductGroupProductTypes.Descriptive;

            // The IsDeleted test comes first and short-circuits, so the Product, ProductGroup and
            // Material chain is read only for rows that are not deleted. That chain must be loaded
            // or loadable for each of them.
            foreach (var prodTransRow in entity.ProductTransactionRows.Where(x=> x.IsDeleted == false && x.Product.ProductGroup.Material.ProductTypeId != descriptiveProductTypeId))
                result.productTransactionRows.Add(ProductTransactionRowSolmelioIOParser.Encode(prodTransRow));

            return result;
        }

        /// <summary>
        /// Encodes and then marks the model for assembly. The entity must not be null, because a
        /// null result from Encode is dereferenced on the next lines.
        /// </summary>
        public static ProductTransactionObjectModel EncodeForAssembly(ProductTransaction entity)
        {
            ProductTransactionObjectModel result = Encode(entity);

            result.isFromTrayAssembly = TrayAssemblyHelper.IsTrayAssembly;

            // The state name is overwritten only when a state was encoded. The rest of the state
            // object stays as Encode produced it.
            if (result.state != null)
                result.state.name = "Emesso";

            // In tray-assembly mode the code comes from TrayAssemblyHelper. In any other mode the
            // supplier's code is used, so the transaction must then have a supplier.
            if (TrayAssemblyHelper.IsTrayAssembly)
                result.trayAssemblyCode = TrayAssemblyHelper.TrayAssemblyCode;
            else
                result.trayAssemblyCode = result.supplier.code;

            return result;
        }

        /// <summary>
        /// Decodes and stores in one call. A null model decodes to null, and the overload below
        /// then returns null without opening a database context.
        /// </summary>
        public static ProductTransaction Store(ProductTransactionObjectModel receivedProductTransactionObjectModel)
        {
            return ProductTransactionSolmelioIOParser.Store(Decode(receivedProductTransactionObjectModel));
        }

        /// <summary>
        /// Upserts one transaction together with its rows in a single context and a single
        /// SaveChanges, and returns the tracked entity after the context has been disposed.
        /// </summary>
        public static ProductTransaction Store(ProductTransaction receivedProductTransaction)
        {
            if (receivedProductTransaction == null)
                return null;

            // Each call opens its own context on the currently selected connection string. The
            // received entity is not attached to it, and only ids resolved through this context
            // are written.
            using (var dbContext = new ERP.Database.ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Lazy loading lets the query's TransactionType and the stored transaction's
                // ProductTransactionRows load on access when _setProductTransactionRows runs
                // later.
                dbContext.Configuration.LazyLoadingEnabled = true;

                // Select storedProductTransaction
                ProductTransaction storedProductTransaction = dbContext.ProductTransactions.Where(x => x.DocumentNumber == receivedProductTransaction.DocumentNumber && DbFunctions.TruncateTime(x.DocumentDate) == DbFunctions.TruncateTime(receivedProductTransaction.DocumentDate) && x.TransactionType.Code == receivedProductTransaction.TransactionType.Code && x.IsDeleted == false).FirstOrDefault();

                // Update storedProductTransaction (if record not to be found then create new)
                if (storedProductTransaction == null)
                {
                    // Fields set inside this block are written only when the transaction is first
                    // created. A later Store for the same document leaves them as they are, apart
                    // from the overrides that follow the block.
                    storedProductTransaction = new ProductTransaction();

                    storedProductTransaction.DocumentNumber = receivedProductTransaction.DocumentNumber;
                    // DocumentDate is stored as a date only, matching the day-level comparison in
                    // the lookup above, while TransportDateTime keeps the full received time.
                    storedProductTransaction.DocumentDate = receivedProductTransaction.DocumentDate.Date;
                    storedProductTransaction.TransportDateTime = receivedProductTransaction.DocumentDate;
                    storedProductTransaction.IssueDate = receivedProductTransaction.DocumentDate.Date;
                    // IssueDateTime takes the midnight value of IssueDate, not the received time.
                    storedProductTransaction.IssueDateTime = storedProductTransaction.IssueDate;

                    storedProductTransaction.CustomerId = CustomerSolmelioIOParser.TryGetId(receivedProductTransaction.Customer, dbContext);
                    storedProductTransaction.SupplierId = SupplierSolmelioIOParser.TryGetId(receivedProductTransaction.Supplier, dbContext);
                    // Resolves the state by item name and by its combo box description among items
                    // that are not deleted. StateIdComboBoxItem and its ComboBox must both be set,
                    // and the default id is used when nothing matches.
                    storedProductTransaction.StateId = dbContext.ComboBoxItems.Where(x => x.Name == receivedProductTransaction.StateIdComboBoxItem.Name && x.IsDeleted == false && x.ComboBox.Description == receivedProductTransaction.StateIdComboBoxItem.ComboBox.Description).Select(x => x.Id).FirstOrDefault();
                    storedProductTransaction.UserId = 1;
                    storedProductTransaction.DepositId = DepositSolmelioIOParser.GetId(receivedProductTransaction.Deposit, dbContext);
                    storedProductTransaction.HolderDepositId = DepositSolmelioIOParser.TryGetId(receivedProductTransaction.HolderDeposit, dbContext);
                    storedProductTransaction.TransactionTypeId = TransactionTypeSolmelioIOParser.GetId(receivedProductTransaction.TransactionType, dbContext);
                    // The destination lookup also takes the customer, so the same destination is
                    // resolved within that customer.
                    storedProductTransaction.DestinationId = DestinationSolmelioIOParser.TryGetId(receivedProductTransaction.Customer, receivedProductTransaction.Destination, dbContext);
                    storedProductTransaction.CarrierId = CarrierSolmelioIOParser.TryGetId(receivedProductTransaction.Carrier, dbContext);
                    storedProductTransaction.PaymentDate = receivedProductTransaction.PaymentDate;
                    storedProductTransaction.SalesAgentId = SalesAgentSolmelioIOParser.TryGetId(receivedProductTransaction.SalesAgent, dbContext);
                    storedProductTransaction.SalesAgent2Id = SalesAgentSolmelioIOParser.TryGetId(receivedProductTransaction.SalesAgent2, dbContext);
                }

                // Runs for new and existing records alike. When the received transaction names a
                // sales agent, both agent ids are replaced as a pair.
                if (receivedProductTransaction.SalesAgent != null)
                {
                    storedProductTransaction.SalesAgentId = SalesAgentSolmelioIOParser.GetId(receivedProductTransaction.SalesAgent, dbContext);
                    storedProductTransaction.SalesAgent2Id = SalesAgentSolmelioIOParser.TryGetId(receivedProductTransaction.SalesAgent2, dbContext);
                }

                // Additional details retrieved from Customer entity
                if (receivedProductTransaction.Customer != null)
                {
                    // Commercial terms come from the received customer's own PaymentMethod,
                    // CarriageType, TransportType, Currency and Deadline, not from the values
                    // Decode put on the transaction itself.
                    storedProductTransaction.PaymentMethodId = PaymentMethodSolmelioIOParser.GetId(receivedProductTransaction.Customer.PaymentMethod, dbContext);
                    storedProductTransaction.CarriageTypeId = CarriageTypeSolmelioIOParser.GetId(receivedProductTransaction.Customer.CarriageType, dbContext);
                    storedProductTransaction.TransportTypeId = TransportTypeSolmelioIOParser.GetId(receivedProductTransaction.Customer.TransportType, dbContext);
                    storedProductTransaction.CurrencyId = CurrencySolmelioIOParser.GetId(receivedProductTransaction.Customer.Currency, dbContext);
                    storedProductTransaction.DeadlineId = DeadlineSolmelioIOParser.GetId(receivedProductTransaction.Customer.Deadline, dbContext);
                    storedProductTransaction.InvoiceCustomerId = CustomerSolmelioIOParser.TryGetId(receivedProductTransaction.Customer.InvoiceCustomer, dbContext);

                    // Additional details retrieved from Customer entity
                    if (receivedProductTransaction.Customer.SalesAgent != null)
                    {
                        // A sales agent defined on the customer wins over one named on the
                        // transaction, because it is assigned after that one. Both agent ids are
                        // again replaced together.
                        storedProductTransaction.SalesAgentId = SalesAgentSolmelioIOParser.GetId(receivedProductTransaction.Customer.SalesAgent, dbContext);
                        storedProductTransaction.SalesAgent2Id = SalesAgentSolmelioIOParser.TryGetId(receivedProductTransaction.Customer.SalesAgent2, dbContext);
                    }
                }

                // Additional details retrieved from Supplier entity
                if (receivedProductTransaction.Supplier != null)
                {
                    // When both a customer and a supplier are present, the supplier's terms
                    // overwrite the customer's because they are assigned later. The invoice
                    // customer is taken from the customer only.
                    storedProductTransaction.PaymentMethodId = PaymentMethodSolmelioIOParser.GetId(receivedProductTransaction.Supplier.PaymentMethod, dbContext);
                    storedProductTransaction.CarriageTypeId = CarriageTypeSolmelioIOParser.GetId(receivedProductTransaction.Supplier.CarriageType, dbContext);
                    storedProductTransaction.TransportTypeId = TransportTypeSolmelioIOParser.GetId(receivedProductTransaction.Supplier.TransportType, dbContext);
                    storedProductTransaction.CurrencyId = CurrencySolmelioIOParser.GetId(receivedProductTransaction.Supplier.Currency, dbContext);
                    storedProductTransaction.DeadlineId = DeadlineSolmelioIOParser.GetId(receivedProductTransaction.Supplier.Deadline, dbContext);
                }

                // Discounts and exchange rate are overwritten on every Store, so an update always
                // replaces them with the received values.
                storedProductTransaction.Discount1 = receivedProductTransaction.Discount1;
                storedProductTransaction.Discount2 = receivedProductTransaction.Discount2;

                storedProductTransaction.ExchangeRateValue = receivedProductTransaction.ExchangeRateValue;

                // Edit/Add row Collection
                ProductTransactionSolmelioIOParser._setProductTransactionRows(storedProductTransaction, receivedProductTransaction, dbContext);

                // Only a newly created transaction is detached. Adding it here also adds the rows
                // attached to it in _setProductTransactionRows. A stored transaction is already
                // tracked, so SaveChanges picks up its changes without this step.
                if (dbContext.Entry(storedProductTransaction).State == System.Data.Entity.EntityState.Detached)
                    dbContext.ProductTransactions.Add(storedProductTransaction);

                dbContext.SaveChanges();

                return storedProductTransaction;
            }
        }

        /// <summary>
        /// Merges received rows into the stored transaction by RowNumber. Rows that match change in
        /// place, and received rows with no match are created and appended. Stored rows that are
        /// missing from the received set stay untouched.
        /// </summary>
        private static void _setProductTransactionRows(ProductTransaction storedProductTransaction, ProductTransaction receivedProductTransaction, ErpDatabaseContainer dbContext)
        {
            foreach (var receivedProductTransactionRow in receivedProductTransaction.ProductTransactionRows)
            {
                // Only stored rows that are not deleted can match. For a newly created transaction
                // the collection is empty, so every received row becomes a new row.
                var storedProductTransactionRow = storedProductTransaction.ProductTransactionRows.Where(x => x.RowNumber == receivedProductTransactionRow.RowNumber && x.IsDeleted == false).FirstOrDefault();

                // Product, category, delivery and production order row are resolved only when a
                // row is created. An existing row keeps these links, and the fields below are
                // overwritten on each call.
                if (storedProductTransactionRow == null)
                    storedProductTransactionRow = new ProductTransactionRow
                    {
                        RowNumber = receivedProductTransactionRow.RowNumber,
                        ProductId = ProductSolmelioIOParser.GetId(receivedProductTransactionRow.Product, dbContext),
                        ProductCategoryId = ProductCategorySolmelioIOParser.TryGetId(receivedProductTransactionRow.ProductCategory, dbContext),
                        DeliveryId = DeliverySolmelioIOParser.TryGetId(receivedProductTransactionRow.Delivery, storedProductTransaction.CustomerId, receivedProductTransactionRow.MainQuantity, receivedProductTransaction.TransportDateTime ?? receivedProductTransaction.DocumentDate, dbContext, receivedProductTransaction.Destination),
                        ProductionOrderRowId = ProductionOrderRowSolmelioIOParser.TryGetId(receivedProductTransactionRow.ProductionOrderRow, dbContext)
                    };

                // Substitute a component Product with its Semigood (e.g. TrayAssembly), on a new row
                // only: a stored row already holds the substituted product.
                if (TrayAssemblyHelper.IsTrayAssembly && storedProductTransactionRow.Id == 0)
                {
                    // Takes a non-deleted component with no routing from a BOM of the row's
                    // product. When several match, the query sets no order among them.
                    BomComponent bomComponent = dbContext.BomComponents.FirstOrDefault(x => x.IsDeleted == false && x.Bom.ProductId == storedProductTransactionRow.ProductId && x.BomRoutingId == null);


                    // For example, a new row for product 50 whose BOM has such a component for
                    // product 12 is stored with product 12. If the component has no product id,
                    // the row keeps 50.
                    if (bomComponent != null)
                        storedProductTransactionRow.ProductId = (int)(bomComponent?.ProductId ?? storedProductTransactionRow.ProductId);
                }

                storedProductTransactionRow.Description1 = receivedProductTransactionRow.Description1;
                storedProductTransactionRow.Description2 = receivedProductTransactionRow.Description2;

                storedProductTransactionRow.Description3 = receivedProductTransactionRow.Description3;

                if (TrayAssemblyHelper.IsTrayAssembly && AppSettings.GetValue<bool>("TrayAssembly.ShouldInheritProductDescription3") == false)
                {
                    // Loads the product the row now points to, which is the substituted component
                    // in tray-assembly mode. The product must exist, because its Description1 is
                    // read without a null check.
                    Product product = dbContext.Products.FirstOrDefault(x => x.Id == storedProductTransactionRow.ProductId);

                    // Product descriptions replace the received ones unless the product's
                    // Description1 is the literal placeholder tested here.
                    if (product.Description1 != "Da Completare")
                    {
                        storedProductTransactionRow.Description1 = product.Description1;
                        storedProductTransactionRow.Description2 = product.Description2;
                        // The received descriptions move into Description3, joined by one space
                        // and cut to 100 characters, so "Box" and "Red" become "Box Red".
                        storedProductTransactionRow.Description3 = (receivedProductTransactionRow.Description1 + " " + receivedProductTransactionRow.Description2).Left(100);
                    }
                }

                storedProductTransactionRow.Dimension1 = receivedProductTransactionRow.Dimension1;
                storedProductTransactionRow.Dimension2 = receivedProductTransactionRow.Dimension2;
                storedProductTransactionRow.Dimension3 = receivedProductTransactionRow.Dimension3;
                storedProductTransactionRow.Grammage = receivedProductTransactionRow.Grammage;
                storedProductTransactionRow.VatId = VatSolmelioIOParser.TryGetId(receivedProductTransactionRow.Vat, dbContext);
                storedProductTransactionRow.ConaiId = ConaiSolmelioIOParser.TryGetId(receivedProductTransactionRow.ConaiCodification, dbContext);
                storedProductTransactionRow.ConaiPriceDate = receivedProductTransactionRow.ConaiPriceDate;
                storedProductTransactionRow.ConaiWeight = receivedProductTransactionRow.ConaiWeight;
                storedProductTransactionRow.CertificationId = CertificationSolmelioIOParser.TryGetId(receivedProductTransactionRow.Certification, dbContext);
                storedProductTransactionRow.DeclarationId = DeclarationSolmelioIOParser.TryGetId(receivedProductTransactionRow.Declaration, dbContext);
                storedProductTransactionRow.CostPerUnit = receivedProductTransactionRow.CostPerUnit;
                // Main and alternative measure units use GetId and the invoice unit uses TryGetId,
                // so the two lookup kinds stay separate, as they do for the header's deposits.
                storedProductTransactionRow.MainMeasureUnitId = MeasureUnitSolmelioIOParser.GetId(receivedProductTransactionRow.MainMeasureUnit, dbContext);
                storedProductTransactionRow.AlternativeMeasureUnitId = MeasureUnitSolmelioIOParser.GetId(receivedProductTransactionRow.AlternativeMeasureUnit, dbContext);
                storedProductTransactionRow.InvoiceMeasureUnitId = MeasureUnitSolmelioIOParser.TryGetId(receivedProductTransactionRow.InvoiceMeasureUnit, dbContext);
                storedProductTransactionRow.MainQuantity = receivedProductTransactionRow.MainQuantity;
                storedProductTransactionRow.AlternativeQuantity = receivedProductTransactionRow.AlternativeQuantity;
                storedProductTransactionRow.InvoiceQuantity = receivedProductTransactionRow.InvoiceQuantity;
                storedProductTransactionRow.UdcNumber = receivedProductTransactionRow.UdcNumber;
                storedProductTransactionRow.ValuePerUnit = receivedProductTransactionRow.ValuePerUnit;
                storedProductTransactionRow.InvoiceValuePerUnit = receivedProductTransactionRow.InvoiceValuePerUnit;
                storedProductTransactionRow.Discount1 = receivedProductTransactionRow.Discount1;
                storedProductTransactionRow.Discount2 = receivedProductTransactionRow.Discount2;
                storedProductTransactionRow.DiscountAmount = receivedProductTransactionRow.DiscountAmount;
                storedProductTransactionRow.ExchangedInvoiceValuePerUnit = receivedProductTransactionRow.ExchangedInvoiceValuePerUnit;
                storedProductTransactionRow.ExchangeRateValue = receivedProductTransactionRow.ExchangeRateValue;
                storedProductTransactionRow.ExpensePerUnit = receivedProductTransactionRow.ExpensePerUnit;
                storedProductTransactionRow.ExpirationDate = receivedProductTransactionRow.ExpirationDate;
                storedProductTransactionRow.PreExpensePerUnit = receivedProductTransactionRow.PreExpensePerUnit;
                storedProductTransactionRow.SupplierLot = receivedProductTransactionRow.SupplierLot;
                storedProductTransactionRow.IsClosed = receivedProductTransactionRow.IsClosed;
                storedProductTransactionRow.IsSuspended = receivedProductTransactionRow.IsSuspended;
                storedProductTransactionRow.IsAssembled = receivedProductTransactionRow.IsAssembled;

                // Only rows that IsNew reports as new are appended. A matched row is already in
                // the collection and is tracked by the context.
                if (storedProductTransactionRow.IsNew)
                    storedProductTransaction.ProductTransactionRows.Add(storedProductTransactionRow);
            }
        }
    }
}
